/*
 * Resolves template tokens into preview and save text for an email preview, and works out whether
 * the email may be sent. Link helpers drop the keys in _queryParamSentEmailId,
 * _queryParamSentMessageId and "k" from long links unless a preview link is asked for.
 * BuildDescription picks which token outputs make up a calendar description.
 * GetTokenReplacedSubject substitutes subject tokens and expands customContent placeholders. It
 * also splits error markup into segments and sets _subjectHasInvalidDateFormat, which
 * ValidateDateTimeFormatTokens later reads. RunValidation runs every validator in
 * _validationChecks and merges the alerts into _errorMessages, then raises change notifications
 * for the send-related properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DynamicData;
using DynamicData.Binding;
using HtmlAgilityPack;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.AppNotifications;
using Microsoft.Web.WebView2.Core;
using Tortenex.CrmDesktop.Common.Data;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utils;
using Tortenex.CrmDesktop.Services.Database;
using Tortenex.CrmDesktop.Services.Navigation;
using Tortenex.CrmDesktop.Services.Notifications;
using Tortenex.CrmDesktop.Services.UI;
using Tortenex.CrmDesktop.Services.UI.Utils;
using Tortenex.CrmDesktop.Universal.Backplane;
using Tortenex.CrmDesktop.ValroNor.Managers;
using MelneDor.Common.Applications.Services;
using SeltaVo.Core.Interfaces.Providers;
using SeltaVo.Interfaces;
using SeltaVo.Model;
using SeltaVo.Presentation.Utils;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Email;
using SeltaVo.ViewModel.EditPage;
using SeltaVo.ViewModel.Form;
using SeltaVo.ViewModel.Form.Fields;
using SeltaVo.ViewModel.Mobile;
using SeltaVo.ViewModel.Selecting;
using TortenexObservableObject = SeltaVo.ViewModel.TortenexObservableObject;
using SeltaVo.View.Controls.Email;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        #region tokenReplacementMethodsCommon

        /// <summary>
        /// A null short link gives an empty string. With usePreview the preview link is returned
        /// unchanged. Otherwise the long link is returned with the three query keys stripped by
        /// RemoveQueryStringKeys.
        /// </summary>
        private string GetClmLinkUrl(ShortLinkResult shortLink, bool usePreview)
        {
            if (shortLink == null)
            {
                return string.Empty;
            }
            return usePreview ? shortLink.PreviewLink : RemoveQueryStringKeys(shortLink.LongLink, new[] { _queryParamSentEmailId, _queryParamSentMessageId, "k" });
        }

        /// <summary>
        /// Follows the same steps as GetClmLinkUrl, but for an IsiPi link: empty for null, the
        /// preview link in preview, and otherwise the cleaned long link.
        /// </summary>
        private string GetIsiPiLinkUrl(IsiPiLink isiPiLink, bool usePreview)
        {
            if (isiPiLink == null)
            {
                return string.Empty;
            }
            return usePreview ? isiPiLink.PreviewLink : RemoveQueryStringKeys(isiPiLink.LongLink, new[] { _queryParamSentEmailId, _queryParamSentMessageId, "k" });
        }

        string RemoveQueryStringKeys(string link, string[] keys2remove)
        {
            var builder = new UriBuilder(link);
            // builder.Query carries its leading "?", and ParseQueryString skips it. A link with no
            // query is returned as UriBuilder renders it.
            if (!string.IsNullOrWhiteSpace(builder.Query))
            {
                var qs = HttpUtility.ParseQueryString(builder.Query);

                if(qs != null)
                {
                    foreach (var keyToRemove in keys2remove)
                    {
                        // Blank entries in keys2remove are ignored. The lookup uses LINQ Contains
                        // with default string equality, so the match is case-sensitive.
                        if (!string.IsNullOrWhiteSpace(keyToRemove) && qs.AllKeys.Contains(keyToRemove))
                        {
                            qs.Remove(keyToRemove);
                        }
                    }

                    // Pairs with no key, as in a bare "?flag", are dropped, and so are pairs whose
                    // value is empty or whitespace. For a repeated key, qs[key] returns the values
                    // joined by commas, so "a=1&a=2" comes back as "a=1%2C2".
                    var pairs = qs.AllKeys.Where(key => !string.IsNullOrEmpty(key) && qs.AllKeys.Contains(key) && !string.IsNullOrWhiteSpace(qs[key])).Select(key => Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(qs[key]));

                    // When no pairs are left, the query is set to empty and the rebuilt link has
                    // no query part.
                    builder.Query = string.Join("&", pairs);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Chooses the description text from the tokens present. For example,
        /// {insertEngageAndZoomJoinURL, insertZoomDialInNumbers, addToCalendar}, with both language
        /// lists non-empty, gives the join URL text, a blank line, and then the dial-in numbers.
        /// When dial-in numbers or the join URL are required but addToCalendar is absent, the
        /// result is an empty string.
        /// </summary>
        private string BuildDescription(HashSet<string> tokensToProcess, MAccount account)
        {
            // The join URL and dial-in flags also need at least one configured language. The
            // "?.Any() == true" test treats a null list as not required.
            bool _bIsEngageAndZoomJoinURLRequired = tokensToProcess.Contains("insertEngageAndZoomJoinURL") && _urlLanguages?.Any() == true;
            bool bIsCobrowseURLRequired = tokensToProcess.Contains("call2__v.cobrowse_url_participant__v") || tokensToProcess.Contains("Call2_vod__c.Cobrowse_URL_Participant_vod__c");
            bool _bIsDialInNumbersRequired = tokensToProcess.Contains("insertZoomDialInNumbers") && _phoneLanguages?.Any() == true;
            bool bIsCalendarRequired = tokensToProcess.Contains("addToCalendar");

            // Without the calendar token, only a lone join URL or nothing at all yields text.
            if (_bIsEngageAndZoomJoinURLRequired && !bIsCalendarRequired && !_bIsDialInNumbersRequired)
            {
                return GetEngageAndZoomJoinUrl(account);
            }
            else if (!_bIsEngageAndZoomJoinURLRequired && !bIsCalendarRequired && !_bIsDialInNumbersRequired)
            {
                // This branch returns the cobrowse URL whether or not a cobrowse token was
                // present. The value can be null, because GetCobrowseUrl returns the field
                // directly.
                return GetCobrowseUrl(account);
            }
            else if (bIsCalendarRequired)
            {
                string description = String.Empty;

                // The cobrowse flag is only consulted here. It decides whether the cobrowse URL
                // comes before the dial-in numbers when no join URL is needed.
                if (_bIsDialInNumbersRequired)
                {
                    if (_bIsEngageAndZoomJoinURLRequired)
                    {
                        description = GetEngageAndZoomJoinUrl(account) + "\n\n" + GetZoomDialInNumbers(account);
                    }
                    else if (bIsCobrowseURLRequired)
                    {
                        description = GetCobrowseUrl(account) + "\n\n" + GetZoomDialInNumbers(account);
                    }
                    else
                    {
                        description = GetZoomDialInNumbers(account);
                    }
                }
                else
                {
                    if (_bIsEngageAndZoomJoinURLRequired)
                    {
                        // The null-coalescing keeps the description non-null. GetCobrowseUrl in
                        // the else branch may return null.
                        description = GetEngageAndZoomJoinUrl(account) ?? string.Empty;
                    }
                    else
                    {
                        description = GetCobrowseUrl(account) ?? string.Empty;
                    }
                }
                return description;
            }

            return string.Empty;
        }

        /// <summary>
        /// For each URL language, the join-URL token text has its raw newlines removed and each
        /// &lt;br&gt; turned into "\n", so the HTML breaks become the only line breaks. Languages
        /// are separated by a blank line, with none after the last. For example, "A&lt;br&gt;B" and
        /// "C" give "A\nB\n\nC". Callers must make sure _urlLanguages is not null.
        /// </summary>
        private string GetEngageAndZoomJoinUrl(MAccount account)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var language in _urlLanguages)
            {
                var engageZoomJoinURLText = GetTokenText("insertEngageAndZoomJoinURL", account, language);
                engageZoomJoinURLText = engageZoomJoinURLText.Replace("\n", String.Empty);
                engageZoomJoinURLText = engageZoomJoinURLText.Replace("<br>", "\n");

                stringBuilder.Append(engageZoomJoinURLText);

                // Checking Length > 0 keeps a separator from being written before any text when
                // the earlier languages produced nothing.
                if (stringBuilder.Length > 0 && language != _urlLanguages.Last())
                    stringBuilder.Append("\n\n");
            }

            return stringBuilder.ToString();
        }

        private string GetCobrowseUrl(MAccount account)
        {
            // Null when no call is found for the account.
            var call2  = getMCallFromAccount(account);
            return call2?.cobrowse_url_participant__v;
        }

        /// <summary>
        /// Joins the dial-in token text of each phone language with no separator between languages.
        /// _phoneLanguages must be non-null. BuildDescription only calls this when the list is
        /// non-empty.
        /// </summary>
        private string GetZoomDialInNumbers(MAccount account)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (_phoneLanguages.Count > 0)
            {
                foreach (var language in _phoneLanguages)
                {
                    var ZoomDialInToken = GetTokenText("insertZoomDialInNumbers", account, language);
                    ZoomDialInToken = ZoomDialInToken.Replace("\n", string.Empty);
                    ZoomDialInToken = ZoomDialInToken.Replace("<br>", "\n");
                    // The &nbsp; entity is turned into a plain space, because the description is
                    // plain text.
                    ZoomDialInToken = ZoomDialInToken.Replace("&nbsp;", " ");

                    stringBuilder.Append(ZoomDialInToken);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Starts from the template's BaseValue on every call, so repeated calls never substitute
        /// into text that was already replaced. The invalid-date flag is reset first so that it
        /// reflects only this pass.
        /// </summary>
        private string GetTokenReplacedSubject(MAccount account)
        {
            this._subjectHasInvalidDateFormat = false;
            var replacedSubject = _selectedSubject.BaseValue;

            // Clear tokens are deleted outright: each "{{token}}" becomes an empty string.
            foreach (var token in _ClearSubjectTokens)
            {
                string tokenWord = "{{" + token + "}}";
                replacedSubject = replacedSubject.Replace(tokenWord, string.Empty);
            }

            foreach (var token in this._SubjectTokens)
            {
                // A token with date formats is replaced once per format. For example, token "tok"
                // with formats ["", "MM/dd"] replaces "{{tok}}" and "{{tok(MM/dd)}}" separately,
                // each with text formatted for that argument.
                if (this._dateFmtDictionary.TryGetValue(token, out var dateFmts))
                {
                    foreach (var dateFmt in dateFmts)
                    {
                        var replaceTxt = GetTokenText(token, account, dateFmt);
                        var clearTokenText = string.IsNullOrEmpty(dateFmt) ? "{{" + token + "}}" : "{{" + token + "(" + dateFmt + ")}}";
                        replacedSubject = replacedSubject.Replace(clearTokenText, replaceTxt);
                    }
                }
                else
                {
                    var replaceTxt = GetTokenText(token, account);
                    var clearTokenText = "{{" + token + "}}";
                    replacedSubject = replacedSubject.Replace(clearTokenText, replaceTxt);
                }
            }

            // The scan below runs only when a customContent placeholder is present, matched
            // case-insensitively.
            if (replacedSubject.Contains("{{customContent[", StringComparison.OrdinalIgnoreCase))
            {
                int searchFrom = 0;
                StringBuilder subBuilder = new StringBuilder();

                // Copies the text between placeholders as it is and appends each placeholder's
                // resolved value in its place. searchFrom marks the first character not yet
                // copied.
                while (true)
                {
                    int start = replacedSubject.IndexOf("{{customContent[", searchFrom, StringComparison.OrdinalIgnoreCase);
                    if (start < 0)
                    {
                        subBuilder.Append(replacedSubject, searchFrom, replacedSubject.Length - searchFrom);
                        break;
                    }

                    subBuilder.Append(replacedSubject, searchFrom, start - searchFrom);

                    int contentStart = start + "{{".Length;

                    // Both end markers are searched from the placeholder start, and the nearer one
                    // closes it. For "Hi {{customContent[Name]:Required}}!", start=3 and
                    // contentStart=5. No "]}}" is found, so requiredMarkerIndex=23, contentEnd=33
                    // and end=35. The key becomes "customContent[Name]:Required", and "!" is
                    // copied on the next pass.
                    int requiredMarkerIndex = replacedSubject.IndexOf("]:Required}}", start, StringComparison.OrdinalIgnoreCase);
                    int closingMarkerIndex = replacedSubject.IndexOf("]}}", start, StringComparison.OrdinalIgnoreCase);

                    // An unterminated placeholder is copied unchanged along with the rest of the
                    // subject, and the scan ends.
                    if (closingMarkerIndex < 0 && requiredMarkerIndex < 0)
                    {
                        subBuilder.Append(replacedSubject, start, replacedSubject.Length - start);
                        break;
                    }

                    int contentEnd;
                    int end;

                    // Any marker that is found lies after start, where "{{" sits, so "> 0" is the
                    // same as "found".
                    if (closingMarkerIndex > 0 && requiredMarkerIndex > 0)
                    {
                        if (closingMarkerIndex < requiredMarkerIndex)
                        {
                            contentEnd = closingMarkerIndex + 1;
                            end = closingMarkerIndex + "]}}".Length;
                        }
                        else
                        {
                            contentEnd = requiredMarkerIndex + "]:Required".Length;
                            end = requiredMarkerIndex + "]:Required}}".Length;
                        }
                    }
                    else if (closingMarkerIndex > 0)
                    {
                        contentEnd = closingMarkerIndex + 1;
                        end = closingMarkerIndex + "]}}".Length;
                    }
                    else
                    {
                        contentEnd = requiredMarkerIndex + "]:Required".Length;
                        end = requiredMarkerIndex + "]:Required}}".Length;
                    }                    

                    string customContentKey = replacedSubject.Substring(contentStart, contentEnd - contentStart);

                    // An unresolved placeholder gives an empty string, so it is removed from the
                    // subject rather than left as raw markup.
                    var replaceTxt = ResolveCustomContentValue(ResolveCustomContentToken(customContentKey, account)) ?? string.Empty;
                    subBuilder.Append(replaceTxt);

                    // The next search begins just past the closing braces of this placeholder.
                    searchFrom = end;
                }

                replacedSubject = subBuilder.ToString();
            }

            // Convert error span markup into typed segments so the UI never works with raw HTML text.
            _selectedSubject.Segments = BuildSubjectSegments(replacedSubject);
            // The subject's date-format error state comes only from error segments produced in
            // this pass. ValidateDateTimeFormatTokens reads it.
            _subjectHasInvalidDateFormat = _selectedSubject.Segments.Any(s => s.IsError);

            // Keep FormattedValue as a clean string for notifications, saves, and non-UI consumers.
            _selectedSubject.FormattedValue = _errorSpanRegex.Replace(replacedSubject,
                m => m.Groups[1].Value);
            // Each error span is replaced by its inner text, group 1, so FormattedValue holds no
            // markup.
            return _selectedSubject.FormattedValue;
        }

        /// <summary>
        /// Splits a subject line that may contain error markup into a list of typed segments.
        /// The UI renders isError=true segments in red; clean text is rendered normally.
        /// </summary>
        private static IReadOnlyList<SubjectSegment> BuildSubjectSegments(string html)
        {
            // For a subject made of "A", then a match whose inner text is "B", then "C", the
            // result is ("A",false), ("B",true), ("C",false). Text before or after a match is
            // added only when it is non-empty. An empty subject yields an empty list.
            var segments = new List<SubjectSegment>();
            int last = 0;
            foreach (Match m in _errorSpanRegex.Matches(html))
            {
                if (m.Index > last)
                    segments.Add(new SubjectSegment(html.Substring(last, m.Index - last), false));
                segments.Add(new SubjectSegment(m.Groups[1].Value, true));
                last = m.Index + m.Length;
            }
            if (last < html.Length)
                segments.Add(new SubjectSegment(html.Substring(last), false));
            return segments;
        }

        /// <summary>
        /// A null token is treated as empty. If _commandParser matches and yields a non-empty
        /// Command group, the token text for Account is returned. Otherwise the input comes back
        /// unchanged. Only the first match is used.
        /// </summary>
        private string CheckForTokenStringAndReturnValue(string token)
        {
            if (token == null)
                token = string.Empty;

            // Check for embedded fields
            var matches = _commandParser.IsMatch(token);
            if (matches)
            {
                var map = _commandParser.Match(token);
                var command = map.Groups["Command"].Value;
                if (!string.IsNullOrEmpty(command))
                {
                    return GetTokenText(command, Account);
                }
            }
            return token;
        }

        /// <summary>
        /// Match evaluator for embedded tokens. An empty or invalid command resolves to an empty
        /// string, which removes the token. In preview mode the value is resolved with the Args
        /// group, and otherwise the token's label is shown.
        /// </summary>
        private string replaceEmbeddedTokens(Match match)
        {
            var command = match.Groups["Command"].Value;
            var args = match.Groups["Args"].Value;
            if (string.IsNullOrEmpty(command) || !IsValidEmbeddedToken(command, Account)) return string.Empty;
            if (IsPreviewMode)
            {
                return GetTokenText(command, Account,args);
            }

            return GetTokenLabel(command, Account);
        }

        /// <summary>
        /// Follows the same steps as replaceEmbeddedTokens, on the HTML path.
        /// </summary>
        private string replaceEmbeddedTokensHTML(Match match)
        {
            var command = match.Groups["Command"].Value;
            var args = match.Groups["Args"].Value;
            if (string.IsNullOrEmpty(command) || !IsValidEmbeddedToken(command, Account)) return string.Empty;
            if (IsPreviewMode)
            {
                return GetTokenText(command, Account,args);
            }
            return GetTokenLabel(command, Account);
        }
        /// <summary>
        /// Resolves the token's actual value whatever the preview mode, because saved content needs
        /// values rather than labels. It uses _currentConfigAccount when set and falls back to
        /// Account.
        /// </summary>
        private string replaceEmbeddedTokensForSave(Match match)
        {
            var effectiveAccount = _currentConfigAccount ?? Account;
            var command = match.Groups["Command"].Value;
            var args = match.Groups["Args"].Value;

            if (string.IsNullOrEmpty(command) || !IsValidEmbeddedToken(command, effectiveAccount)) return string.Empty;

            if (!string.IsNullOrEmpty(command))
            {
                return GetTokenText(command, effectiveAccount,args);
            }

            return string.Empty;
        }

        /// <summary>
        /// Retrieve the email List-Unsubscribe header.
        /// If the system configuration 'approved_email_consent_mode__v' is 0, the value is read from the
        /// approved email settings using the key 'custom_list_unsubscribe_header__v';
        /// otherwise it is taken from the account's default consent header.
        /// </summary>
        private string GetUnsubscribeLink(MAccount acc)
        {
            if (TortenexSettings.GetIntegerWithDefault("approved_email_consent_mode__v", null, null, 0, "approved_email_settings__v") == 0)
            {
                // Get the value from vod config
                return TortenexSettings.GetText("custom_list_unsubscribe_header__v", "approved_email_settings__v");
            }
            else
            {
                MConsentHeader consentHeader = ApprovedEmailUtils.getDefaultConsentHeader(acc);
                // Null when the account has no default consent header.
                return consentHeader?.custom_list_unsubscribe_header__v;
            }
        }

        #endregion

        #region cleanup

        /// <summary>
        /// Setting the two events to null drops every subscriber, so handlers are no longer held.
        /// The WebView2 handlers and the focus handlers are detached only when the control and its
        /// CoreWebView2 both exist. Only then is Webviewer cleared.
        /// </summary>
        public void CleanupBeforeClose()
        {
            NewAlerts = null;
            EmailSaveCompleted = null;

            if (Webviewer != null && Webviewer.CoreWebView2 != null)
            {
                Webviewer.CoreWebView2.WebMessageReceived -= Webviewer_ScriptNotify;
                Webviewer.CoreWebView2.NavigationStarting -= WebView_NavigationStarting;
                Webviewer.CoreWebView2.NavigationCompleted -= Webviewer_NavigationCompleted;
                Webviewer.CoreWebView2.NewWindowRequested -= Webviewer_NewWindowRequested;
                Webviewer.GotFocus -= Webviewer_GotFocus;
                Webviewer.LostFocus -= Webviewer_LostFocus;
                Webviewer = null;
            }
        }

        #endregion

        #region validation

        /// <summary>
        /// Built on first access from the restricted-words setting and cached in _restrictedWords.
        /// Later reads reuse the same Regex.
        /// </summary>
        Regex RestrictedWords
        {
            get
            {
                if (_restrictedWords == null)
                {
                    _restrictedWords = ApprovedEmailUtils.GetRestrictedWordsRegex(
                        "approved_email_restricted_words__v", "approved_email_settings__v");
                }

                return _restrictedWords;
            }
        }
        #endregion

        /// <summary>
        /// Always true in preview mode. Otherwise ValidateSubject runs on every read, so the result
        /// follows the current FormattedValue.
        /// </summary>
        public bool IsValidSubject => IsPreviewMode || !ValidateSubject().Any();

        /// <summary>
        /// Does nothing for read-only views. Products are refreshed first because ValidateAccounts
        /// passes _assocProducts to the per-account checks.
        /// </summary>
        public void RunValidation()
        {
            if (IsReadonly) return;
            UpdateAssociatedProducts();
            // Snapshot of the current alerts. Whatever remains in it after the merge was not
            // produced by this run.
            var prevErrMsgs = _errorMessages.ToList();

            var currentErrMsgs = new List<EmailPageAlert>();
            foreach (var validator in _validationChecks)
                currentErrMsgs.AddRange(validator());

            // Merges by Equals so that unchanged alerts stay in place and the bound collection is
            // not cleared and refilled. For example, a previous {A,B} and a current {B,C} keep B,
            // add C and remove A. Equal duplicates in the current run collapse to one entry.
            foreach (var err in currentErrMsgs)
            {
                if (_errorMessages.Any(x => x.Equals(err)))
                    prevErrMsgs.RemoveAll(x => x.Equals(err));
                else
                    _errorMessages.Add(err);
            }
            foreach (var blockFlag in prevErrMsgs)
                _errorMessages.Remove(blockFlag);

            // Bindings re-read the send button state, its labels and the subject validity after
            // the alert set changes.
            RaisePropertyChanged(nameof(SendEnabled));
            RaisePropertyChanged(nameof(SendNowLabel));
            RaisePropertyChanged(nameof(ScheduleSendLabel));
            RaisePropertyChanged(nameof(IsValidSubject));
        }

        /// <summary>
        /// Validates the Max number of Email Account objects that may be supported.
        /// If the limit is surpassed, the user is notified and the SEND button is not available.
        /// </summary>
        /// <returns>Returns an error message</returns>
        private List<EmailPageAlert> ValidateMaxEmailAccounts()
        {
            List<EmailPageAlert> errMsgs = new List<EmailPageAlert>();
            // Skipped entirely when AllowMedicalEventTokens() is true. It fails only when the
            // count is strictly above MaxNumberEmailClients.
            if (!AllowMedicalEventTokens() && EmailList.Count > ApprovedEmailUtils.MaxNumberEmailClients)
            {
                var errMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_LIMIT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email can be sent to no more than 50 Accounts.");
                var errPopup = new EmailPageAlert(null, errMsg, EmailAlertLevel.Error, EmailAlertType.None);
                errMsgs.Add(errPopup);
            }
            return errMsgs;
        }

        /// <summary>
        /// Validates each Account is permitted to send the Email message based on the parent validation type indicated from the entry point selection for Send (vs Viewing)
        /// Refer to the ValidateForSend() method. If there are no valid Account(s) found, the user is notified with an error message
        /// that no recipients are available.
        /// </summary>
        /// <returns>Returns a list of EmailAlert for each Account that is not valid. </returns>
        private List<EmailPageAlert> ValidateAccounts()
        {
            //Gather the errMsgs for each account
            List<EmailPageAlert> errMsgsLocal = new List<EmailPageAlert>();
            //Gather the errMsgs for final add, avoids potential duplication within the same account.
            List<EmailPageAlert> errMsgsFinal = new List<EmailPageAlert>();
            // Rebuilt from scratch on each run, so it holds only the ids of accounts that passed
            // this pass. Accounts whose IsValid is false produce no alerts and are never added, so
            // they count as ineligible below.
            _validEmailAccounts.Clear();

            foreach (var emailAccount in EmailList)
            {
                if (emailAccount.IsValid)
                {

                    MContentType contentType = null;
                    // The content type is looked up only when content_type__v has describe
                    // metadata. Otherwise null is passed to the checks.
                    if (_metadataProvider.GetDescribeObjectResult("content_type__v", null) != null)
                    {
                        //check for Content Type object configured
                        contentType =
                            DataServiceUtils.GetObjectFromId("content_type__v",
                                this._EmailTemplate.content_type__v, null) as MContentType;
                    }

                    // When a saved email is being edited from the Email entry point, the entry
                    // point comes from the saved email's record type. In every other case the
                    // module's own entry point is used.
                    ApprovedEmailEntryPoint ep = IsEditSaved &&
                                                 _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Email
                        ? ApprovedEmailUtils.GetEntryPointFromSentEmailRecordType(SavedEmailSummary?.object_type__v)
                        : _entryPointModule.EntryPoint;

                    // Will the Approved Email verification be applied to the Email Account.
                    var validationForApprovedEmail =
                        EmailValidation.ShouldCheckConsent(this._EmailTemplate, ep);

                    // Validation to check if selected opt type matches the Content Type
                    var validationForOptType = EmailValidation.ShouldCheckOptType(this._EmailTemplate, ep);
                    
                    // Validation to check if selected CLM product is mismatch with Content Type
                    bool isClmLinksSelected = this.SelectedClmLinkFragmentCount != 0;

                    var validations = new ValidationsForPreviewEmail(emailAccount,
                        this._assocProducts, ClmLinksSegments, contentType, _EmailTemplate.detail_group__v, _entryPointModule,
                        validationForApprovedEmail, validationForOptType, isClmLinksSelected).Alerts().ToList();

                    // set the validations' source ID to the loaded template
                    foreach (EmailPageAlert err in validations)
                        err.WhereFromId = _EmailTemplate.id;

                    var customValidation = ValidateCustomContentRequired(emailAccount.Account);
                    foreach (EmailPageAlert err in customValidation)
                        err.WhereFromId = _EmailTemplate.id;

                    validations.AddRange(customValidation);

                    //Only if there are not error type messages for the account, add the email account to the valid list.
                    if (validations.All(x => x.Level != EmailAlertLevel.Error))
                    {
                        _validEmailAccounts.Add(emailAccount.Account.id);
                    }

                    // Per-account alerts are delivered only through NewAlerts, not through the
                    // returned list.
                    errMsgsLocal.AddRange(validations);
                }
            }

            //invoke the new Notifications Event
            if (NewAlerts != null)
            {
                // Raised whenever there is a subscriber, even with an empty list, so listeners can
                // clear earlier alerts.
                NewAlerts(this, new NewAlertsEventArgs(errMsgsLocal));
            }

            //if some of the email accounts are not eligible to receive the message
            if (_validEmailAccounts.Count != EmailList.Count)
            {
                //warning, if greater than zero accounts that are eligible
                if (_validEmailAccounts.Count > 0)
                {
                    var warningMessage = string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_INELIGIBLE_RECIPIENTS_WARNING, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "{0} of {1} recipients cannot receive this email."),
                        EmailList.Count - _validEmailAccounts.Count, EmailList.Count);
                    var warningPopup = new EmailPageAlert(null, warningMessage, EmailAlertLevel.Warning, EmailAlertType.None);
                    errMsgsFinal.Add(warningPopup);
                }
                else
                {
                    var errMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_ERROR_NO_ELIGIBLE_RECIPIENTS, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "No recipients are eligible to receive this email.");
                    var errorPopup = new EmailPageAlert(null, errMessage, EmailAlertLevel.Error, EmailAlertType.None);
                    errMsgsFinal.Add(errorPopup);
                }
            }
            return errMsgsFinal;
        }

        /// <summary>
        /// Validates the Adminstrator mode, and whether the email should be redirected to a different test email address.
        /// If an admin mode email is available, the user is notified of the set value.
        /// </summary>
        /// <returns>Returns an error message.</returns>
        public List<EmailPageAlert> ValidateAdminEmail()
        {
            List<EmailPageAlert> errMsgs = new List<EmailPageAlert>();
            string adminEmail = getTestEmailAddress();
            // No test address means no alert.
            if (string.IsNullOrEmpty(adminEmail)) return errMsgs;
            
            // "{0}" is replaced with Replace rather than string.Format, so other braces in the
            // catalog text stay as they are.
            var errMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_TEST_MODE_MSG, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "ALERT: All outbound emails will be sent to {0}, and will not be sent to the Account email addresses.").Replace("{0}", adminEmail);
            var errPopup = new EmailPageAlert(null, errMsg, EmailAlertLevel.Warning, EmailAlertType.None);
            errMsgs.Add(errPopup);

            return errMsgs;
        }

        /// <summary>
        /// Validate Free-text tokens dynamically added to the template
        /// </summary>
        /// <returns>Returns an error message if the text contains any restricted words, or if the token is required and the text is empty.</returns>
        private List<EmailPageAlert> ValidateCustomText()
        {
            // The three per-template lists are read by TemplateId and must all exist. Index i
            // lines up an entry with its validity flag and its required flag, so the flag lists
            // need at least as many items as the entries.
            var errMsgs = new List<EmailPageAlert>();

            _customInputData.TryGetValue(TemplateId, out List<(CustomInputType inputType, string text)> customInputEntries);
            _customInputValid.TryGetValue(TemplateId, out List<bool> customInputValidations);
            _customInputRequired.TryGetValue(TemplateId, out List<bool> customInputRequired);

            if (customInputEntries != null && customInputValidations != null && customInputRequired != null)
            {
                for (int i = 0; i < customInputEntries.Count; i++)
                {
                    // Only indices listed in _customValidatendices are checked. The others keep
                    // their earlier validity flag.
                    if (_customValidatendices.Contains(i))
                    {
                        var textRaw = customInputEntries[i].text;
                        // For rich-edit inputs, tags are replaced by spaces and the result is
                        // trimmed before HTML decoding. For example, "<p>Hi&nbsp;there</p>"
                        // becomes "Hi&nbsp;there" and then "Hi" followed by a no-break space and
                        // "there".
                        if (_addRichEdit.IsRichEditToken(i))
                            textRaw = Regex.Replace(textRaw, "<[^>]+>", " ").Trim();
                        var text = WebUtility.HtmlDecode(textRaw);
                        List<EmailPageAlert> customTextValidationFailures = ValidateTextAgainstRestricted(text);
                        if (customInputRequired[i] && string.IsNullOrWhiteSpace(text))
                        {
                            var errRequiredMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_FREE_TEXT_REQUIRED, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Text is required");
                            // The required error is added only if the restricted-words check did
                            // not already return a message with the same text.
                            if (customTextValidationFailures.All(x => x.AlertMessage != errRequiredMsg)) 
                                customTextValidationFailures.Add(new EmailPageAlert(null, errRequiredMsg, EmailAlertLevel.Error, EmailAlertType.None));
                        }
                        // Writes the result back into the shared validity list, so other readers
                        // of _customInputValid see this run's outcome.
                        customInputValidations[i] = customTextValidationFailures.Count == 0;
                        errMsgs.AddRange(customTextValidationFailures);
                    }
                }
            }

            return errMsgs;
        }

        /// <summary>
        /// Validates the minimum amount of document selection for this Email. Only the minimum required, not Maximum selections are checked.
        /// If the minimum number is not selected, the send is disabled.
        /// </summary>
        /// <returns>Returns an error message.</returns>
        private List<EmailPageAlert> ValidateMinimum()
        {
            var errMsgs = new List<EmailPageAlert>();
            // Fails only when the selection is strictly below the minimum. Selecting more than any
            // maximum is not checked here.
            if (_SelectedFragments.Count < _MinimumFragments)
            {
                var errMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_FRAGMENTS_MINIMUM_LIMIT_ERROR, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Select at least {0} document(s).");

                var errPopup = new EmailPageAlert(null, string.Format(errMsg, _MinimumFragments), EmailAlertLevel.Error, EmailAlertType.None);
                errMsgs.Add(errPopup);
            }
            return errMsgs;
        }

        /// <summary>
        /// Validates if invalid date/time format tokens are present in the Subject or Body.
        /// If invalid tokens are found, a warning is raised.
        /// </summary>
        /// <returns>Returns an error message.</returns>
        private List<EmailPageAlert> ValidateDateTimeFormatTokens()
        {
            var errMsgs = new List<EmailPageAlert>();
            // The subject flag is set by GetTokenReplacedSubject, so the subject must be processed
            // before this runs for the warning to be current.
            if (_subjectHasInvalidDateFormat || _bodyHasInvalidDateFormat)
            {
                var errMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_ERROR_DATETIME_FORMAT_TOKEN, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Error: Invalid date/time format token");
                var warnPopup = new EmailPageAlert(null, errMsg, EmailAlertLevel.Warning, EmailAlertType.None);
                errMsgs.Add(warnPopup);
            }
            return errMsgs;
        }

        /// <summary>
        /// Validates the email subject line for the text permitted
        /// </summary>
        /// <returns>Returns an error message.</returns>
        private List<EmailPageAlert> ValidateSubject()
        {
            var errMsgs = new List<EmailPageAlert>();

            // When the view was loaded from the saved email,
            // we want to avoid showing an error like "email subject cannot be empty",
            // because the subject of a saved email cannot be wiped
            if (IsViewSaved) return errMsgs;

            // FormattedValue is the token-replaced subject with error markup removed.
            // Whitespace-only counts as empty.
            if (string.IsNullOrWhiteSpace(SelectedSubject.FormattedValue))
            {
                var errMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_APPROVED_EMAIL_NULL_SUBJECT, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email subject cannot be empty.");
                var errPopup = new EmailPageAlert(null, errMsg, EmailAlertLevel.Error, EmailAlertType.None);
                errMsgs.Add(errPopup);
            }
            else if (this._SubjectStyle == SubjectStyle.EditableText)
            {
                errMsgs.AddRange(ValidateTextAgainstRestricted(SelectedSubject.FormattedValue));
            }
            return errMsgs;
        }
    }
}
