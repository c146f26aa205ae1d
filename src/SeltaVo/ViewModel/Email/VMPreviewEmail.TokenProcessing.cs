/*
 * Expands the {{...}} tokens of an email template body into final HTML, scanning left to right and
 * replacing one token at a time. If a saved configuration exists and the view is a preview not yet
 * saved after editing, values are replayed from that configuration. Otherwise they come from the
 * account, the signed-in user, the entry-point record, meeting details and stored custom inputs,
 * or become editable textarea and select controls that post changes through
 * window.external.notify. Nested template fragments go through a recursive call that shares the
 * customContent counters but skips the outermost call's reset and final processing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Windows.System;
using Microsoft.Windows.System.Power;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Tortenex.CrmDesktop.Common.UserControls.Email;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Error;
using Tortenex.CrmDesktop.Services.Navigation;
using Tortenex.CrmDesktop.ViewModels.CallReports;
using Tortenex.CrmDesktop.VqlAnalyzer;
using SeltaVo.Connectors.VaultDocs;
using SeltaVo.Const;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        /// <summary>
        /// Returns html with every recognised token rewritten. fragmentId picks the document id
        /// used by link tokens and the customContent config key. isTemplateFragment marks a
        /// recursive call on nested fragment content. allowProcessEmailFragments gates
        /// insertEmailFragments and dial-in expansion. customContentReplayIndices carries the
        /// per-key customContent counters across recursive and fragment calls.
        /// </summary>
        public async Task<string> getTokenProcessedHtml(string html, bool confirm = false, string fragmentId = "", bool isTemplateFragment = false, bool allowProcessEmailFragments=true, Dictionary<string,int> customContentReplayIndices=null)
        {
            // Null or empty input is handed straight back, so the per-render reset further down
            // does not run for it.
            if (string.IsNullOrEmpty(html))
                return html;

            // Callers may omit the counters. The one dictionary created here is then passed to
            // recursive fragment calls and to BuildSelectedFragmentsHTML, so every nested
            // customContent token advances the same shared count.
            if(customContentReplayIndices==null)
                customContentReplayIndices = new Dictionary<string, int>();

            // nStart holds the index of the current opening braces, and nOffSet is where the next
            // search begins. nEnd ends up just past the closing braces.
            int nStart = -1;
            int nOffSet = 0;
            int nEnd = 0;
            // nCustomTextIndex numbers custom inputs in document order: customText forms,
            // customRichText and picklists all share it outside replay. nCustomRichTextIndex
            // numbers bare customRichText tokens during replay only.
            int nCustomTextIndex = 0;
            int nCustomRichTextIndex = 0;
            // Only the outermost call resets the input tracking. Nested fragment calls pass
            // isTemplateFragment true, so the indices gathered by the enclosing render survive
            // them.
            if (!isTemplateFragment)
            {
                _customTextIndices.Clear();
                _customValidatendices.Clear();
                _addRichEdit.Clear(!IsPreviewMode);
            }
            // Matches a dollar sign followed by digits anywhere in a field, for example $1 or
            // link$2. Such fields are routed to the document-link branch near the end of the loop.
            Regex embeddedTokenRegex = new Regex("\\$\\d+");
            try
            {
                // Each pass finds the next opening braces at or after nOffSet, and the loop ends
                // when IndexOf finds none. A branch that sets nOffSet past the inserted text keeps
                // that text from being rescanned. A branch that sets nOffSet back to nStart lets
                // braces inside the inserted value be expanded on a later pass.
                while ((nStart = html.IndexOf("{{", nOffSet)) > 0)
                {
                    // nMax is the index of the first character inside the braces.
                    int nMax = nStart + "{{".Length;
                    string field = null, configKey = null;
                    nEnd = nStart;
                    // Thirteen is the length of CUSTOMCONTENT. The length check keeps Substring in
                    // range, and ToUpper makes the match case-insensitive. These tokens end at a
                    // ']' followed by closing braces, so the bracketed part may contain closing
                    // braces that are not preceded by ']'.
                    if (html.Length >= nMax + 13 && html.Substring(nMax, 13).ToUpper() == "CUSTOMCONTENT")
                    {
                        var value1 = html.IndexOf("]}}", nStart);
                        // A required customContent token ends with ]:Required}} instead. Whichever
                        // marker comes first after nStart bounds the token.
                        var value2 = html.IndexOf("]:Required}}", nStart);
                        if (value1 < 0 && value2 < 0)
                        {
                            // Neither bracketed ending exists, so the token falls back to the
                            // first closing braces after it.
                            nEnd = html.IndexOf("}}", nStart);
                        }
                        else if (value1 > 0 && value2 > 0)
                        {
                            // When both markers occur, the nearer one wins. Adding 1 skips the ']'
                            // and adding 10 skips ']:Required', leaving nEnd on the closing braces
                            // either way.
                            nEnd = value1 < value2 ? value1 + 1 : value2 + 10;
                        }
                        else if (value1 > 0)
                        {
                            nEnd = value1 + 1;
                        }
                        else
                        {
                            // For a{{customContent[k]:Required}}, nStart is 1 and only the
                            // required marker exists, at 18. nEnd becomes 28, the first closing
                            // brace, so the field read below is customContent[k]:Required.
                            nEnd = value2 + 10;
                        }
                    }
                    else
                    {
                        // Ordinary tokens end at the first closing braces after the opening pair.
                        // Nested braces are not recognised.
                        nEnd = html.IndexOf("}}", nStart);
                    }

                    // nEnd fails to pass nStart only when no closing braces were found and IndexOf
                    // gave -1. The scan then steps over the two opening braces and leaves the text
                    // unchanged.
                    if (nEnd > nStart)
                    {
                        // The field is the raw text between the braces with no trimming, so a
                        // token written with inner spaces does not equal userName.
                        field = html.Substring(nMax, nEnd - nMax);
                        // nOffSet now sits on the closing braces, so a branch that leaves the
                        // token untouched, for example through continue, makes the next search
                        // start after it. Adding the brace length turns nEnd into the exclusive
                        // end of the whole token.
                        nOffSet = nEnd;
                        nEnd += "}}".Length;

                        // Replay mode. A saved configuration, preview mode and no saved edit mean
                        // values come from ExistingConfig rather than live data or editable
                        // controls. Here newHtml staying null means nothing was found, and the
                        // token is then kept.
                        if (ExistingConfig != null && IsPreviewMode && !IsEditSaved)
                        {
                            string newHtml = null;
                            // configKey starts out as the field text. The customContent and
                            // customRichText branches overwrite it, so the IsConfigToken check
                            // below tests the key that was actually read.
                            configKey = field;

                            if (field.StartsWith("insertEmailFragments") && allowProcessEmailFragments)
                            {
                                // Fragment HTML built here is inserted and then skipped by the
                                // scan, because nOffSet is set past it further down.
                                newHtml = await BuildSelectedFragmentsHTML(customContentReplayIndices);
                            }
                            else if ("emailTemplateFragment".Equals(field))
                            {
                                // The nested fragment file is read as an attachment of the
                                // template and processed recursively with isTemplateFragment true.
                                // Because the shared counters are passed along, customContent
                                // tokens inside it use the template-fragment key and continue its
                                // count.
                                var fragmentFileContent = string.Empty;
                                if (_EmailTemplate != null && _EmailTemplate.email_template_fragment_html_file__v != null)
                                {
                                    fragmentFileContent = await GetAttachmentFieldValue("approved_document__v", _EmailTemplate.id,"email_template_fragment_html_file__v", _EmailTemplate.email_template_fragment_html_file__v);
                                    // nested fragments - recursively processing the template string
                                    if (!string.IsNullOrEmpty(fragmentFileContent))
                                    {
                                        fragmentFileContent = await getTokenProcessedHtml(fragmentFileContent, false, string.Empty, true, true, customContentReplayIndices);
                                    }
                                }
                                newHtml = fragmentFileContent;
                            }
                            else if (field.StartsWith("customText"))
                            {
                                // Every customText-prefixed token, including the customText(...)
                                // and customText[...] forms, takes the next position. With a
                                // stored customText of Hi|There, the first token gets Hi and the
                                // second gets There. A third finds no entry and leaves newHtml
                                // null.
                                JToken customText = null;
                                int nCustomTextReplyIndex = nCustomTextIndex;
                                nCustomTextIndex++;
                                if (ExistingConfig.TryGetValue("customText", out customText))
                                {
                                    // Any failure while reading the value is swallowed, leaving
                                    // newHtml null for this token.
                                    try
                                    {
                                        string[] allCustomTexts = customText.ToString().Split('|');
                                        if (allCustomTexts.Length > nCustomTextReplyIndex)
                                            newHtml = allCustomTexts[nCustomTextReplyIndex];
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else if (ExistingConfig.TryGetValue("customTextArray", out customText))
                                {
                                    try
                                    {
                                        // The array form is used as is rather than split, so its
                                        // stored values may themselves contain '|'.
                                        List<string> allCustomTexts = new List<string>(customText.Values<string>());
                                        if (allCustomTexts.Count > nCustomTextReplyIndex)
                                            newHtml = allCustomTexts[nCustomTextReplyIndex];
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            else if (field.StartsWith(ConfigKeyCustomContent))
                            {
                                // The key depends on where the token sits: nested
                                // template-fragment content, a selected email fragment (fragmentId
                                // set) or the main body. Each key keeps its own counter in
                                // customContentReplayIndices.
                                var customContentConfigKey = isTemplateFragment ? ConfigKeyCustomContentTemplateFragment : !string.IsNullOrEmpty(fragmentId) ? ConfigKeyCustomContentEmailFragments : ConfigKeyCustomContent;
                                configKey = customContentConfigKey;
                                // TryGetValue leaves the index at 0 for a key not seen yet. The
                                // counter is bumped whether or not a value is found later, so a
                                // missing or short stored value still uses up a position.
                                customContentReplayIndices.TryGetValue(configKey, out var customContentReplyIndex);
                                customContentReplayIndices[configKey] = customContentReplyIndex + 1;
                                try
                                {
                                    var allCustomContents = (string) ExistingConfig[customContentConfigKey];
                                    if (allCustomContents != null)
                                    {
                                        // Entries are separated by two semicolons. With A;;B, the
                                        // first token of this key gets A, the second gets B, and a
                                        // third gets nothing.
                                        var contents = allCustomContents.Split(new [] { ";;" }, StringSplitOptions.None);
                                        if(contents.Length> customContentReplyIndex)
                                            newHtml = contents[customContentReplyIndex];
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else if (field == "customRichText")
                            {
                                // customRichText starts from empty text, so even with no stored
                                // value the token is removed rather than kept.
                                newHtml = string.Empty;
                                JToken customRichText = null;
                                configKey = "customRichText";
                                // Rich-text tokens count positions separately from customText
                                // tokens, matching the separate stored lists.
                                int nCustomTextReplyIndex = nCustomRichTextIndex;
                                nCustomRichTextIndex++;
                                if (ExistingConfig.TryGetValue("customRichText", out customRichText))
                                {
                                    try
                                    {
                                        string[] allCustomRichTexts = customRichText.ToString().Split('|');
                                        if (allCustomRichTexts.Length > nCustomTextReplyIndex)
                                            newHtml = allCustomRichTexts[nCustomTextReplyIndex];
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else if (ExistingConfig.TryGetValue("customRichTextArray", out customRichText))
                                {
                                    try
                                    {
                                        List<string> allCustomRichTexts =
                                            new List<string>(customRichText.Values<string>());
                                        if (allCustomRichTexts.Count > nCustomTextReplyIndex)
                                            newHtml = allCustomRichTexts[nCustomTextReplyIndex];
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            else
                            {
                                try
                                {
                                    // Any other token looks up a stored value under its own text.
                                    // A failure to read or convert it leaves newHtml null.
                                    newHtml = (string) ExistingConfig[configKey];
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // For keys that IsConfigToken accepts, a missing stored value still
                            // blanks the token instead of leaving the raw braces visible.
                            if (IsConfigToken(configKey) && newHtml == null)
                            {
                                newHtml = string.Empty; // need to clear out other tokens
                            }

                            if (newHtml != null)
                            {
                                // nOffSet moves past the inserted value, so replayed text is never
                                // scanned for further tokens.
                                html = replaceToken(nStart, nEnd, newHtml, html);
                                nOffSet = nStart + newHtml.Length;
                            }
                            else
                            {
                                // With nothing to insert, the token stays in the html and the
                                // search resumes after its closing braces.
                                nOffSet = nEnd;
                            }
                        }
                        else if (!string.IsNullOrEmpty(field))
                        {
                            // This marker token is always removed. Resuming at nStart continues
                            // with whatever text followed it.
                            if (TOKEN_REQUIRES_REVIEW.Equals(field))
                            {
                                html = replaceToken(nStart, nEnd, string.Empty, html);
                                nOffSet = nStart;
                            }
                            else
                            {
                                if (Account != null && "accTitle".Equals(field) && Account.salutation__v != null)
                                {
                                    // The stored salutation is passed through CheckPickListVal for
                                    // the account's object before it is inserted.
                                    string title = CheckPickListVal(Account.SObjName, "salutation__v", this.Account.salutation__v);
                                    html = replaceToken(nStart, nEnd, title, html);
                                    nOffSet = nStart + title.Length;
                                }
                                else if (Account != null && "accFname".Equals(field) && Account.first_name_cda__v != null)
                                {
                                    html = replaceToken(nStart, nEnd, Account.first_name_cda__v, html);
                                    nOffSet = nStart + Account.first_name_cda__v.Length;
                                }
                                else if (Account != null && "accLname".Equals(field) && Account.last_name_cda__v != null)
                                {
                                    html = replaceToken(nStart, nEnd, Account.last_name_cda__v, html);
                                    nOffSet = nStart + Account.last_name_cda__v.Length;
                                }
                                else if (Account != null && "accCredentials".Equals(field))
                                {
                                    // Credentials are looked up even when credentials__v is null.
                                    // The other three account name tokens fall through to the
                                    // generic branches below when their field is null.
                                    string credentials = CheckPickListVal(Account.SObjName, "credentials__v",this.Account.credentials__v);
                                    html = replaceToken(nStart, nEnd, credentials, html);
                                    nOffSet = nStart + credentials.Length;
                                }
                                else if (Account == null && ("accTitle".Equals(field) || "accFname".Equals(field) || "accLname".Equals(field) || "accCredentials".Equals(field)))
                                {
                                    // Without an account, the four account name tokens are simply
                                    // erased.
                                    html = replaceToken(nStart, nEnd, string.Empty, html);
                                    nOffSet = nStart;
                                }
                                else
                                {
                                    // TranslateObjectToken maps the field to an object path, and
                                    // that result drives several branch choices below.
                                    var translatedField = TranslateObjectToken(field);
                                    // multiple fields to choose from (supports where clause, configurableText)
                                    if (translatedField != null && translatedField.Contains(";;"))
                                    {
                                        string textField = string.Empty;

                                        // Alternatives are taken from the raw field split on ';;'
                                        // and tried in order, and the first non-empty GetTokenText
                                        // result wins. With a;;b, where a resolves to empty text
                                        // and b to X, X is inserted. If all are empty, the token
                                        // becomes empty text.
                                        var fields = field.Split(new string[] { ";;" }, StringSplitOptions.None);
                                        for (int i = 0; i < fields.Length; i++)
                                        {
                                            var fld = fields[i];
                                            textField = GetTokenText(fld, Account);

                                            if (!string.IsNullOrEmpty(textField))
                                                break;

                                        }

                                        html = replaceToken(nStart, nEnd, textField, html);
                                        nOffSet = nStart + textField.Length;

                                    }
                                    else if ("userName".Equals(field))
                                    {
                                        // The full name comes from the metadata provider's user
                                        // info, and the scan resumes after it.
                                        html = replaceToken(nStart, nEnd,
                                            _metadataProvider.GetUserInfo().userFullName,
                                            html);
                                        nOffSet = nStart +
                                                  _metadataProvider.GetUserInfo().userFullName.Length;
                                    }
                                    else if (string.Compare(field, "timeZone", StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        // timeZone is compared case-insensitively under the
                                        // current culture, so TimeZone and TIMEZONE take this
                                        // branch too.
                                        html = replaceToken(nStart, nEnd, TimeZoneShortName, html);
                                        nOffSet = nStart + TimeZoneShortName.Length;
                                    }
                                    else if ("userEmailAddress".Equals(field))
                                    {
                                        html = replaceToken(nStart, nEnd,
                                            _metadataProvider.GetUserInfo().userEmail,
                                            html);
                                        nOffSet = nStart +
                                                  _metadataProvider.GetUserInfo().userEmail.Length;
                                    }
                                    else if (
                                        field.StartsWith("Account.")
                                        || translatedField.StartsWith("account__v")
                                        || field.StartsWith("User.")
                                        || translatedField.StartsWith("user__sys")
                                        || translatedField.StartsWith("medical_inquiry__v")
                                        || translatedField.StartsWith("call2__v")
                                        || translatedField.StartsWith("approved_document__v"))
                                    {
                                        // A trailing parenthesis separates the path from a
                                        // function body that is passed to WalkReferencePath. For
                                        // call2__v.x(fmt), path is call2__v.x and functionBody is
                                        // fmt. The Substring starts after the first '(' and its
                                        // length drops the path and both parentheses.
                                        var path = translatedField;
                                        string functionBody = null;
                                        if (translatedField.EndsWith(")"))
                                        {
                                            path = translatedField.Substring(0, translatedField.IndexOf("("));
                                            functionBody = translatedField.Substring(path.Length + 1,
                                                translatedField.Length - 2 - path.Length);
                                        }

                                        var pathElements = path.Split('.');

                                        // A path without a dot names no field, so the token is
                                        // left in place and the scan moves past it.
                                        if (pathElements == null || pathElements.Count() <= 1) continue;

                                        var objectName = pathElements[0];
                                        // The first element names the object to load, and the
                                        // remaining ones form the reference path. For example,
                                        // call2__v.x.y gives the object call2__v and the fields x
                                        // then y.
                                        string[] fields = new string[pathElements.Length - 1];
                                        Array.Copy(pathElements, 1, fields, 0, fields.Length);

                                        string tokenReferenceObjectId = string.Empty;
                                        // The record id depends on the object. Account tokens use
                                        // the current account, user tokens the signed-in user and
                                        // document tokens the template id. Call tokens from an
                                        // email entry point use the id ResolveEntryPointSobjId
                                        // picks from the listed object names. Anything else takes
                                        // the entry point's own object id.
                                        if (objectName == "account__v")
                                        {
                                            tokenReferenceObjectId = Account?.id ?? string.Empty;
                                        }
                                        else if (objectName == "user__sys")
                                        {
                                            tokenReferenceObjectId = _metadataProvider.GetUserInfo().userId;
                                        }
                                        else if (objectName == "approved_document__v")
                                        {
                                            tokenReferenceObjectId = _templateId;
                                        }
                                        else if (objectName == "call2__v" && _entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.Email)
                                        {
                                            tokenReferenceObjectId = ResolveEntryPointSobjId("call2__v", "call__v", "microsoft_teams_meeting_invite__v", "clm__v", "remote_meeting__v");
                                        }
                                        else
                                        {
                                            tokenReferenceObjectId = _entryPointModule?.SObjId;
                                        }

                                        // retValue stays empty when no id is known or the object
                                        // is not allowed for the entry point, and the token is
                                        // then erased.
                                        var retValue = string.Empty;
                                        if (!string.IsNullOrEmpty(tokenReferenceObjectId))
                                        {
                                            // Objects other than medical inquiries and calls are
                                            // always read. A medical inquiry is read only for a
                                            // medical inquiry entry point, and a call only for a
                                            // call or email entry point. Lookup or path errors are
                                            // swallowed and give empty text.
                                            if ((objectName != "medical_inquiry__v" && objectName != "call2__v") ||
                                                ("medical_inquiry__v".Equals(objectName) && _entryPointModule != null && _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.MedicalInquiry) ||
                                                    ("call2__v".Equals(objectName) && _entryPointModule != null && (_entryPointModule.EntryPoint == ApprovedEmailEntryPoint.CALL || _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Email)))
                                            {
                                                try
                                                {
                                                    var tokenReferenceObject = DataServiceUtils.GetObjectFromId(objectName, tokenReferenceObjectId);
                                                    retValue = WalkReferencePath(tokenReferenceObject, fields,functionBody);
                                                }
                                                catch { }
                                            }
                                            else if ("call2__v".Equals(objectName) && _entryPointModule != null)
                                            {
                                                // If this call is for a token that exists on the account (the recipient)
                                                // We cannot get the correct call value from the entry point param if this call is Microsoft Teams/Remote Meeting
                                                if (new List<ApprovedEmailEntryPoint> { ApprovedEmailEntryPoint.MSTeams, ApprovedEmailEntryPoint.RemoteMeeting, ApprovedEmailEntryPoint.CLM }.Contains(_entryPointModule.EntryPoint))
                                                {
                                                    try
                                                    {
                                                        // For a call report that is not a person call, the
                                                        // recipient's own attendee call is preferred. That
                                                        // is the attendee whose entity is an MAccount with
                                                        // the current Account's id. With no such attendee, a
                                                        // person call or no call report, the entry point's
                                                        // record is used.
                                                        if (_entryPointModule.Param1 != null && !(_entryPointModule.Param1 as VMCallReport).IsPersonCall())
                                                        {
                                                            var attendeeAccount = (_entryPointModule.Param1 as VMCallReport)?.Attendees.FirstOrDefault((VMCallEntity x) => x.IsAccount && Account != null && x.Entity as MAccount != null && (x.Entity as MAccount).id == Account.id);
                                                            if (attendeeAccount != null)
                                                            {
                                                                var foundCall = DataServiceUtils.GetObjectFromId("call2__v", attendeeAccount.AttendeeCall.Call.id);
                                                                retValue = WalkReferencePath(foundCall, fields, functionBody);
                                                            }
                                                            else
                                                            {
                                                                var tokenReferenceObject = DataServiceUtils.GetObjectFromId(objectName, tokenReferenceObjectId);
                                                                retValue = WalkReferencePath(tokenReferenceObject, fields, functionBody);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            var tokenReferenceObject = DataServiceUtils.GetObjectFromId(objectName, tokenReferenceObjectId);
                                                            retValue = WalkReferencePath(tokenReferenceObject, fields, functionBody);
                                                        }

                                                    }
                                                    catch
                                                    {
                                                    }
                                                }

                                            }
                                        }

                                        // Resuming at nStart rescans the inserted value, so braces
                                        // inside a field value are treated as tokens too.
                                        html = replaceToken(nStart, nEnd, retValue, html);
                                        nOffSet = nStart;
                                    }
                                    else if(
                                        translatedField.StartsWith("medical_event__v") 
                                            || translatedField.StartsWith("event_attendee__v"))
                                    {
                                        var path = translatedField;
                                        string functionBody = null;
                                        if (translatedField.EndsWith(")"))
                                        {
                                            path = translatedField.Substring(0, translatedField.IndexOf("("));
                                            functionBody = translatedField.Substring(path.Length + 1,
                                                translatedField.Length - 2 - path.Length);
                                        }

                                        string tokenText = string.Empty;
                                        if (Account != null)
                                        {
                                            // Event and attendee tokens resolve through
                                            // GetTokenText with the parsed function body, but only
                                            // when an account is set. Without an account they
                                            // become empty text.
                                            tokenText = GetTokenText(path, Account, functionBody);
                                        }

                                        html = replaceToken(nStart, nEnd, tokenText, html);
                                        nOffSet = nStart + tokenText.Length;
                                    }
                                    else if (field.StartsWith("insertEmailFragments"))
                                    {
                                        var sb = string.Empty;
                                        if (allowProcessEmailFragments)
                                        {
                                            // With fragment processing disabled, the token is
                                            // erased rather than expanded.
                                            sb = await BuildSelectedFragmentsHTML(customContentReplayIndices);
                                        }

                                        html = replaceToken(nStart, nEnd, sb.ToString(), html);
                                        nOffSet = nStart + sb.ToString().Length;
                                    }
                                    else if ("unsubscribe_product_link".Equals(field))
                                    {
                                    }
                                    else if ("EmailAddressUnsub".Equals(field))
                                    {   // for approved email read-only and in searches
                                        // In preview this unsubscribe address token is kept as
                                        // written. Otherwise it is replaced by the account email,
                                        // or by empty text when none is set.
                                        if (IsPreviewMode)
                                            continue;
                                        var email = AccountEmail ?? string.Empty;
                                        html = replaceToken(nStart, nEnd, email, html);
                                        nOffSet = nStart + email.Length;
                                    }
                                    else if ("OrgId".Equals(field))
                                    {
                                        // The same rule applies as for the address token: preview
                                        // keeps it, and otherwise the organization id from user
                                        // info is inserted.
                                        if (IsPreviewMode)
                                            continue;
                                        var orgId = _metadataProvider.GetUserInfo().organizationId ?? string.Empty;
                                        html = replaceToken(nStart, nEnd, orgId, html);
                                        nOffSet = nStart + orgId.Length;
                                    }
                                    else if(isTemplateFragment && (field.StartsWith("customText") || field.StartsWith("customRichText")))
                                    {
                                        // Inside nested template fragments, custom input tokens
                                        // are dropped entirely. This test must come before the
                                        // input branches below, which would otherwise render
                                        // controls for them.
                                        html = replaceToken(nStart, nEnd, string.Empty, html);
                                        nOffSet = nStart;
                                    }
                                    else if ("customRichText".Equals(field))
                                    {
                                        // Bare customRichText uses the shared input index. A null
                                        // from getTokenInputValue leads to an empty default being
                                        // registered. Preview shows the stored text, while edit
                                        // mode asks the rich-edit helper for its control with a
                                        // limit of 255.
                                        var initialText = string.Empty;
                                        var currentText = getTokenInputValue(nCustomTextIndex);
                                        if (currentText==null)
                                        {
                                            addTokenInputValue(initialText, false, CustomInputType.CustomRichText);
                                            currentText = initialText;
                                        }

                                        var sb = string.Empty;
                                        if (IsPreviewMode)
                                        {
                                            sb = currentText;
                                        }
                                        else
                                        {
                                            sb = _addRichEdit.GetRichEditCtrlHtml(currentText, nCustomTextIndex,255);
                                        }
                                        // Rich-text inputs go into the validation list only. The
                                        // plain customText branches also add their index to
                                        // _customTextIndices.
                                        _customValidatendices.Add(nCustomTextIndex);

                                        html = replaceToken(nStart, nEnd, sb, html);
                                        nOffSet = nStart + sb.Length;

                                        // The shared counter advances once per rendered input, so
                                        // the next control gets the next index.
                                        nCustomTextIndex++;
                                    }
                                    else if (field.StartsWith("customRichText(") && field.EndsWith(")"))
                                    {
                                        // The text in parentheses is maxLength|defaultText. For
                                        // customRichText(100|Dear), maxLength is 100 and the
                                        // default is Dear. For (|Hi) the limit stays -1, and for
                                        // (50) there is no default. A non-numeric limit gives 0,
                                        // since int.TryParse writes 0 on failure.
                                        var configInput = field.Substring("customRichText(".Length, field.Length - "customRichText(".Length - 1);
                                        var maxLength = -1;
                                        var defaultText = "";
                                        if (configInput.Contains("|"))
                                        {
                                            string[] configInputParams = configInput.Split('|');
                                            if (!string.IsNullOrWhiteSpace(configInputParams[0]))
                                            {
                                                int.TryParse(configInputParams[0], out maxLength);                                        
                                            }
                                            defaultText = configInputParams[1];
                                        }
                                        else
                                        {
                                            int.TryParse(configInput, out maxLength);
                                        }

                                        // A stored value wins over the default. Only when none is
                                        // stored does the default get registered as the input's
                                        // value.
                                        var currentText = getTokenInputValue(nCustomTextIndex);
                                        if (currentText == null)
                                        {
                                            addTokenInputValue(defaultText, false, CustomInputType.CustomRichText);
                                            currentText = defaultText;
                                        }
                                        var sb = "";
                                        if (IsPreviewMode)
                                        {
                                            sb = currentText;
                                        }
                                        else
                                        {
                                            sb = _addRichEdit.GetRichEditCtrlHtml(currentText, nCustomTextIndex,maxLength);
                                        }
                                        _customValidatendices.Add(nCustomTextIndex);

                                        html = replaceToken(nStart, nEnd, sb, html);
                                        nOffSet = nStart + sb.Length;

                                        nCustomTextIndex++;
                                    }
                                    else if (field.StartsWith("customText:") || field == "customText")
                                    {
                                        // Covers bare customText and customText:... forms. Only a
                                        // trailing :Required makes the input mandatory, and that
                                        // flag is recorded when the input is first registered.
                                        var required = field.EndsWith(":Required");
                                        var currentText = getTokenInputValue(nCustomTextIndex);
                                        if (currentText == null)
                                        {
                                            addTokenInputValue(string.Empty, required, CustomInputType.CustomText);
                                            currentText = string.Empty;
                                        }

                                        var sb = "";
                                        if (IsPreviewMode)
                                        {
                                            sb = currentText;
                                        }
                                        else
                                        {
                                            var customTextName = "CustomText_" + nCustomTextIndex.ToString();
                                            var customTextBoxClass = "";
                                            var hiddenCustomTextBox = string.Empty;

                                            // A validation error is either a value
                                            // getTokenInputValid rejects or a required input that
                                            // is empty or whitespace. It feeds the style helper
                                            // and adds a ValidateTextbox call to the oninput
                                            // handler.
                                            var validationError = !getTokenInputValid(nCustomTextIndex) || (required && string.IsNullOrWhiteSpace(currentText));
                                            customTextBoxClass = $"style=\"{ApplyCustomTextStyle(validationError, currentText)}\"";
                                            if (validationError)
                                            {
                                                hiddenCustomTextBox = $"ValidateTextbox('{customTextName}');";
                                            }

                                            // Each handler posts "index_" plus the URI-encoded
                                            // text to the host. The id "CustomText_N" must match
                                            // the index used there. Double quotes in the value are
                                            // encoded as &quot;.
                                            sb = "<textarea id='" + customTextName +
                                                 "' class='tobereplaced' " + customTextBoxClass +
                                                 " rows='1' onkeyup=\"window.external.notify('" + nCustomTextIndex + "_' + encodeURIComponent(this.value))\"" +
                                                 " onmouseup=\"setTimeout(function() { var inp = document.getElementById('" + customTextName + "'); window.external.notify('" + nCustomTextIndex + "_' + encodeURIComponent(inp.value)); },1)\"" +
                                                 " oninput=\"this.style.height='auto'; this.style.height=this.scrollHeight+'px'; "+ hiddenCustomTextBox + "window.external.notify('" + nCustomTextIndex + "_' + encodeURIComponent(this.value))\">" +
                                                 currentText.Replace("\"", "&quot;") + "</textarea>";
                                        }
                                        // The index is recorded in both index lists, which the
                                        // outermost call clears before scanning.
                                        _customTextIndices.Add(nCustomTextIndex);
                                        _customValidatendices.Add(nCustomTextIndex);
                                        html = replaceToken(nStart, nEnd, sb, html);
                                        nOffSet = nStart + sb.Length;

                                        nCustomTextIndex++;
                                    }
                                    else if (field.StartsWith("customText("))
                                    {
                                        // A trailing :Required, nine characters long, is stripped
                                        // before parsing. So customText(50|Hi):Required becomes
                                        // customText(50|Hi), giving maxLength 50, default Hi and a
                                        // required input.
                                        bool customTextRequired = false;
                                        if (field.EndsWith(":Required"))
                                        {
                                            customTextRequired = true;
                                            field = field.Substring(0, field.Length - 9);
                                        }
                                        var configInput = field.Substring("customText(".Length, field.Length - "customText(".Length - 1);
                                        int maxLength = -1;
                                        var defaultText = "";
                                        if (configInput.Contains("|"))
                                        {
                                            string[] configInputParams = configInput.Split('|');
                                            if (!string.IsNullOrWhiteSpace(configInputParams[0]))
                                            {
                                                int.TryParse(configInputParams[0], out maxLength);
                                            }
                                            defaultText = configInputParams[1];
                                        }
                                        else
                                        {
                                            int.TryParse(configInput, out maxLength);
                                        }
                                        
                                        var currentText = getTokenInputValue(nCustomTextIndex);
                                        if(currentText==null)
                                        {
                                            addTokenInputValue(defaultText, customTextRequired, CustomInputType.CustomText);
                                            currentText = defaultText;
                                        }

                                        var sb = "";
                                        if (IsPreviewMode)
                                            sb = currentText;
                                        else
                                        {
                                            // The style here reflects only getTokenInputValid. The
                                            // textarea carries a maxlength attribute holding the
                                            // parsed limit as is, which is -1 when none was given.
                                            var customTextBoxClass = "style=\"" + ApplyCustomTextStyle(!getTokenInputValid(nCustomTextIndex), currentText) + "\"";
                                            var customTextName = "CustomText_" + nCustomTextIndex.ToString();
                                            sb = "<textarea id='" + customTextName +
                                                 "' class='tobereplaced' " + customTextBoxClass +
                                                " rows='1' onkeyup=\"window.external.notify('" + nCustomTextIndex + "_' + encodeURIComponent(this.value))\""+
                                                " onmouseup=\"setTimeout(function() {var inp = document.getElementById('" + customTextName + "'); window.external.notify('" + nCustomTextIndex + "_' + encodeURIComponent(inp.value)); },1)\"" +
                                                " oninput=\"this.style.height='auto'; this.style.height=this.scrollHeight+'px'; window.external.notify('" + nCustomTextIndex + "_' + encodeURIComponent(this.value))\"" +
                                                " maxlength='" + maxLength.ToString() + "'>" +
                                                 currentText.Replace("\"", "&quot;") + "</textarea>";
                                        }
                                        _customTextIndices.Add(nCustomTextIndex);
                                        _customValidatendices.Add(nCustomTextIndex);
                                        html = replaceToken(nStart, nEnd, sb, html);
                                        nOffSet = nStart + sb.Length;
                                        nCustomTextIndex++;
                                    }
                                    else if (field.StartsWith("customText["))
                                    {
                                        // The text inside the brackets lists the picklist options,
                                        // separated by '|'. For example, customText[Yes|No] gives
                                        // the options Yes and No.
                                        var funtions = field.Substring("customText[".Length, field.Length - "customText[".Length - 1).Split('|');
                                        if (funtions.Length == 0)
                                            continue;

                                        var sb = "";
                                        if (IsPreviewMode)
                                        {
                                            // Preview shows the stored choice with matches of
                                            // _embeddedTokenRegex replaced by
                                            // replaceEmbeddedTokensHTML. It shows nothing when no
                                            // choice is stored.
                                            var optionText = getTokenInputValue(nCustomTextIndex);
                                            if (!string.IsNullOrEmpty(optionText))
                                                sb = _embeddedTokenRegex.Replace(optionText, replaceEmbeddedTokensHTML);
                                        }
                                        else
                                        {
                                            // Edit mode renders a select whose onchange posts
                                            // index_value to the host, the same message shape the
                                            // textareas use.
                                            sb = "<select onchange=\"window.external.notify('" +
                                                 nCustomTextIndex + "_' + this.value)\">";

                                            if (funtions.Count() > 0)
                                            {
                                                var optionText = getTokenInputValue(nCustomTextIndex);
                                                var selectedOption=string.Empty;
                                                // With no stored choice, the first option,
                                                // HTML-decoded, becomes the registered value, and
                                                // the option list is recorded for the template and
                                                // index. No option is marked selected, so the
                                                // browser shows the first one, matching that value.
                                                if (string.IsNullOrEmpty(optionText))
                                                {
                                                    addTokenInputValue(WebUtility.HtmlDecode(funtions[0]), false, CustomInputType.CustomPicklist);
                                                    AddPicklistSourceValues(TemplateId, nCustomTextIndex, funtions);
                                                }
                                                else
                                                {
                                                    selectedOption = WebUtility.HtmlEncode(optionText);
                                                }

                                                foreach (string option in funtions)
                                                {
                                                    // Options may arrive encoded or not. So an option is
                                                    // selected when the stored value equals it raw, when
                                                    // the encoded stored value equals it, or when the
                                                    // encoded stored value equals the option decoded and
                                                    // re-encoded. For option A&amp;B and stored A&B, the
                                                    // encoded stored value A&amp;B matches.
                                                    var aoption= WebUtility.HtmlEncode(WebUtility.HtmlDecode(option));
                                                  // need to compare with encoded value bacause of SpecialCahartertrransform process
                                                    var processedOption = _embeddedTokenRegex.Replace(option, replaceEmbeddedTokensHTML);
                                                    // The option label has its embedded tokens expanded,
                                                    // while the value attribute keeps the raw option
                                                    // text.
                                                    sb += "<option value=\"" + option + "\" " + (!string.IsNullOrEmpty(optionText) && (selectedOption.Equals(option) || selectedOption.Equals(aoption) || optionText.Equals(option)) ? "selected" : "") + ">" +
                                                        processedOption +
                                                        "</option>";
                                                }
                                            }

                                            sb += "</select>";
                                        }

                                        html = replaceToken(nStart, nEnd, sb, html);
                                        nOffSet = nStart + sb.Length;
                                        // Picklists advance the shared input index even though
                                        // they join neither index list.
                                        nCustomTextIndex++;
                                    }
                                    else if ("emailTemplateFragment".Equals(field))
                                    {
                                        // Outside replay, the nested fragment is processed
                                        // recursively the same way. The processed result is
                                        // inserted and then skipped by the scan.
                                        var fragmentFileContent = string.Empty;
                                        if (_EmailTemplate != null &&  _EmailTemplate.email_template_fragment_html_file__v!=null)
                                        {
                                            fragmentFileContent = await GetAttachmentFieldValue("approved_document__v", _EmailTemplate.id, "email_template_fragment_html_file__v", _EmailTemplate.email_template_fragment_html_file__v);
                                            // nested fragments - recursively processing the template string
                                            if (!string.IsNullOrEmpty(fragmentFileContent))
                                            {
                                                fragmentFileContent = await getTokenProcessedHtml(fragmentFileContent, false, string.Empty, true, true, customContentReplayIndices);
                                            }
                                        }

                                        html = replaceToken(nStart, nEnd, fragmentFileContent, html);
                                        nOffSet = nStart + (fragmentFileContent?.Length ?? 0);
                                    }
                                    else if ("addToCalendar".Equals(field))
                                    {
                                        // Calendar tokens are erased in this rendering.
                                        html = replaceToken(nStart, nEnd, string.Empty, html);
                                        nOffSet = nStart;
                                    }
                                    else if (field.StartsWith("insertSignature"))
                                    {
                                        // Signature tokens resolve through GetTokenText only when
                                        // AllowMedicalEventTokens returns true. Otherwise the
                                        // token stays in place and the scan moves past it.
                                        if (AllowMedicalEventTokens())
                                        {
                                            var tokenText = GetTokenText(field, Account);
                                            html = replaceToken(nStart, nEnd, tokenText, html);
                                            nOffSet = nStart + tokenText.Length;
                                        }
                                    }
                                    else if ("userPhoto".Equals(field) || translatedField.StartsWith("user_detail__v"))
                                    {
                                        // A user_detail__v query loads the id, photo URL, owner
                                        // and modified date, newest first with limit 1, so at most
                                        // one record is used. When no record comes back, the token
                                        // is erased.
                                        MUserDetail user = null;
                                        var dataService = DataServiceFactory.GetInstance();
                                        dataService.ObjectName = "user_detail__v";
                                        dataService.SelectFields = new HashSet<string>()
                                        {
                                            "id",
                                            "approved_email_photo_url__v",
                                            "ownerid__v",
                                            "modified_date__v"
                                        };
                                        dataService.OrderByClause =
                                            "order by datetime(modified_date__v) desc limit 1";
                                        dataService.Execute(true);
                                        var results = dataService.GetSObjects();
                                        if (results != null && results.Count > 0)
                                        {
                                            user = results[0] as MUserDetail;
                                        }

                                        if (user == null)
                                        {
                                            html = replaceToken(nStart, nEnd, string.Empty, html);
                                            nOffSet = nStart;
                                        }
                                        else if ("userPhoto".Equals(field))
                                        {
                                            if (!string.IsNullOrEmpty(user.approved_email_photo_url__v))
                                            {
                                                // The photo becomes an img tag whose alt text is
                                                // [AE_IMAGE] followed by the logged-in user's id. An
                                                // empty URL erases the token instead.
                                                var sb = $"<img src=\"{user.approved_email_photo_url__v}\" alt=\"[AE_IMAGE]{MUser.LoginUser.id}\" />";
                                                html = replaceToken(nStart, nEnd, sb, html);
                                            }
                                            else
                                            {
                                                html = replaceToken(nStart, nEnd, string.Empty, html);
                                                nOffSet = nStart;
                                            }
                                        }
                                        else
                                        {
                                            // For user_detail__v.field tokens, the second path
                                            // part is the field. It is read only if the metadata
                                            // provider knows it, and a missing record or null
                                            // value leaves the token in place through continue.
                                            var fields = translatedField.Split('.');
                                            var sobject = fields[0];
                                            var userdField = fields[1];
                                            if (_metadataProvider.DoesFieldExist(sobject, userdField))
                                            {
                                                var userValue =
                                                    DataServiceUtils.GetObjectFromId(sobject, user.id,
                                                        new List<string>() { userdField }) as MUserDetail;
                                                if (userValue == null)
                                                {
                                                    continue;
                                                }

                                                var untypedUserValue = userValue.GetValue(userdField);
                                                if (untypedUserValue == null)
                                                {
                                                    continue;
                                                }
                                                var userStr = untypedUserValue.ToString();

                                                html = replaceToken(nStart, nEnd, userStr, html);
                                                nOffSet = nStart + userStr.Length;
                                            }
                                            else
                                            {
                                                html = replaceToken(nStart, nEnd, string.Empty, html);
                                                nOffSet = nStart;
                                            }
                                        }
                                    }
                                    else if (field.StartsWith("insertZoomDialInNumbers"))
                                    {
                                        // skip intialization in customtext validation(when emailfragments are selected) as we need the 'current user dialin setting' not preview dialin settings
                                        var dialInNumbersFormattedAsHTMLUnordedList = string.Empty;
                                        // Dial-in numbers are expanded only when _dialInNumbers is
                                        // set and fragment processing is allowed; otherwise the
                                        // token is erased. A bracket suffix selects the language:
                                        // insertZoomDialInNumbers[fr] passes fr, and the default
                                        // is en.
                                        if (_dialInNumbers != null & allowProcessEmailFragments)
                                        {
                                            var language = "en";
                                            if(field.StartsWith("insertZoomDialInNumbers["))
                                            {
                                                language = field.Substring("insertZoomDialInNumbers[".Length, field.Length - "insertZoomDialInNumbers[".Length - 1);
                                            }

                                            dialInNumbersFormattedAsHTMLUnordedList = GetTokenText("insertZoomDialInNumbers", Account, language);
                                        }

                                        html = replaceToken(nStart, nEnd, dialInNumbersFormattedAsHTMLUnordedList, html);
                                        // Resuming at nStart rescans the generated list for
                                        // tokens.
                                        nOffSet = nStart;
                                    }
                                    else if (field.StartsWith("insertEngageAndZoomJoinURL"))
                                    {
                                        var engageAndZoomJoinUrlAsHtmlHyperlink = string.Empty;
                                        // The join link needs meeting details and is never built
                                        // inside nested template fragments. The bracket suffix
                                        // picks the language, as for dial-in numbers.
                                        if (!isTemplateFragment && _meetingDetails != null)
                                        {
                                            var language = "en";
                                            if(field.StartsWith("insertEngageAndZoomJoinURL["))
                                            {
                                                language = field.Substring("insertEngageAndZoomJoinURL[".Length, field.Length - "insertEngageAndZoomJoinURL[".Length - 1);
                                            }
                                            
                                            engageAndZoomJoinUrlAsHtmlHyperlink = GetTokenText("insertEngageAndZoomJoinURL", Account, language);
                                        }

                                        html = replaceToken(nStart, nEnd, engageAndZoomJoinUrlAsHtmlHyperlink, html);
                                        nOffSet = nStart;
                                    }
                                    else if (field.StartsWith("parentCallDatetime"))
                                    {
                                        // parentCallDatetime(fmt) passes fmt as the format, while
                                        // the bare token passes null.
                                        string datetimeFormat = null;
                                        if(field.StartsWith("parentCallDatetime("))
                                        {
                                            datetimeFormat = field.Substring("parentCallDatetime(".Length, field.Length - "parentCallDatetime(".Length - 1);
                                        }

                                        var tokenText = GetTokenText("parentCallDatetime", Account, datetimeFormat);
                                        
                                        html = replaceToken(nStart, nEnd, tokenText, html);
                                        nOffSet = nStart;
                                    }
                                    else if ("AppDocId".Equals(field))
                                    {
                                        // The template id is inserted only in the outer document,
                                        // and nested fragments get empty text.
                                        if (isTemplateFragment)
                                        {
                                            html = replaceToken(nStart, nEnd, string.Empty, html);
                                            nOffSet = nStart;
                                        }
                                        else
                                        {
                                            html = replaceToken(nStart, nEnd, _EmailTemplate.id, html);
                                            nOffSet = nStart + _EmailTemplate.id.Length;
                                        }
                                    }
                                    else if ("PieceLink".Equals(field) || "ISILink".Equals(field) || "PILink".Equals(field))
                                    {
                                        // Document-link tokens are erased in nested fragments.
                                        // Otherwise the value is the session id followed by query
                                        // parameters naming the event, the document and the link
                                        // type. docId is fragmentId when one was passed, else the
                                        // template id; for PILink without a fragmentId, docType is
                                        // PILink.
                                        if (isTemplateFragment)
                                        {
                                            html = replaceToken(nStart, nEnd, string.Empty, html);
                                            nOffSet = nStart;
                                            continue;
                                        }

                                        var documentTemplateId = string.IsNullOrEmpty(fragmentId) ? _EmailTemplate.id : fragmentId;
                                        var retValue = $"{CommFunc.SessionId}&oType=approvedEmail&event=viewDoc&docId={documentTemplateId}&docType={field}";

                                        html = replaceToken(nStart, nEnd, retValue, html);
                                        nOffSet = nStart + retValue.Length;
                                    }
                                    else if (embeddedTokenRegex.IsMatch(field))
                                    {
                                        // Fields containing a dollar-digit sequence build the same
                                        // link string, with the whole field as the docType.
                                        if (isTemplateFragment)
                                        {
                                            html = replaceToken(nStart, nEnd, string.Empty, html);
                                            nOffSet = nStart;
                                            continue;
                                        }

                                        var documentTemplateId = string.IsNullOrEmpty(fragmentId) ? _EmailTemplate.id : fragmentId;
                                        var retValue = $"{CommFunc.SessionId}&oType=approvedEmail&event=viewDoc&docId={documentTemplateId}&docType={field}";

                                        html = replaceToken(nStart, nEnd, retValue, html);
                                        nOffSet = nStart + retValue.Length;
                                    }
                                    else if (field.StartsWith("customContent["))
                                    {
                                        // Outside replay, bracketed customContent tokens are
                                        // resolved by ResolveCustomContentToken. Attachment
                                        // content is loaded asynchronously, other content is
                                        // resolved directly, and a null result becomes empty text.
                                        var customContent = ResolveCustomContentToken(field, Account);
                                        var resolvedValue = customContent?.IsAttachment == true
                                            ? await ResolveCustomContentAttachmentAsync(customContent)
                                            : ResolveCustomContentValue(customContent);
                                        var resolvedText = resolvedValue ?? string.Empty;
                                        html = replaceToken(nStart, nEnd, resolvedText, html);
                                        nOffSet = nStart + resolvedText.Length;
                                    }
                                    else
                                    {   // commented tokens, line tokens and other stuff
                                        // Erasing the token and resuming at nStart means any token
                                        // no branch recognised disappears from the output.
                                        html = replaceToken(nStart, nEnd, string.Empty, html);
                                        nOffSet = nStart;
                                    }
                                }
                            }
                        }
                    }
                    else
                        nOffSet = nStart + "{{".Length;
                }
            }
            catch (Exception)
            {
            }

            // An exception inside the loop ends scanning, but the partly processed html still
            // reaches these steps. External links are prepared once, by the outermost call, after
            // all nested fragments have been inlined.
            if (!isTemplateFragment)
            {
                html = PrepareExternalLinks(html, Account);
            }

            // In edit mode, the outermost call passes the finished html through the rich-edit
            // helper that was cleared at the start of this render.
            if (!IsPreviewMode && !isTemplateFragment)
            {
                html = _addRichEdit.GetHtml(html);
            }

            return html;
        }
    }
}
