/*
 * Finds {{customContent[...]}} tokens in approved-email HTML, subject and fragments, resolves them
 * against an account, and turns missing required values into error alerts. It walks dotted
 * reference paths across SObjects: each segment uses an already loaded reference or a lookup field
 * fetched by id, and the last segment is formatted for display. Per-template custom input values,
 * validity flags and picklist options are kept in dictionaries keyed by TemplateId, stored as
 * parallel lists addressed by token position. WebView handlers block navigation after the first
 * load and hand focus to the rich editor. The edit-saved and view-saved flows restore config JSON,
 * inline or from an attachment, along with recipients and BCC addresses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Vanara.PInvoke;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Converter;
using SeltaVo.View.Tabs.Email;
using SeltaVo.View.Controls.Email;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// The view model used to preview the Email html.
    /// </summary>
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        #region CustomContent helpers
        /// <summary>
        /// Lazily yields each token's inner text starting after "{{", so the "customContent["
        /// prefix is kept, together with a flag for the ":Required" form. Matching ignores case.
        /// For "Hi {{customContent[Account.name]:Required}}" the result is
        /// ("customContent[Account.name]:Required", true), and for
        /// "{{customContent[Account.name]}}" it is ("customContent[Account.name]", false).
        /// </summary>
        private static IEnumerable<(string InnerToken, bool IsRequired)> FindCustomContentTokens(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                yield break;
            }

            var scanIndex = 0;
            while (true)
            {
                var tokenStart = html.IndexOf("{{customContent[",
                    scanIndex, StringComparison.OrdinalIgnoreCase);
                if (tokenStart < 0)
                {
                    break;
                }

                // Only the two braces are skipped, so callers receive the inner text with its
                // "customContent[" prefix.
                var innerStart = tokenStart + "{{".Length;

                // Both closers are searched from the opener, so either may belong to a later
                // token; the comparison below picks the nearer one.
                var requiredEnd = html.IndexOf("]:Required}}",
                    tokenStart, StringComparison.OrdinalIgnoreCase);
                var regularEnd = html.IndexOf("]}}",
                    tokenStart, StringComparison.OrdinalIgnoreCase);

                int innerEnd;
                var isRequired = false;
                // With no closer of either kind after this opener, enumeration ends and the
                // unterminated opener yields nothing. Earlier tokens have already been yielded.
                if (regularEnd < 0 && requiredEnd < 0)
                {
                    yield break;
                }

                int tokenEnd;
                // When both closers exist, the earlier one ends this token. In
                // "{{customContent[A.b]}} {{customContent[C.d]:Required}}" the plain "]}}" comes
                // first, so the first token is not read as reaching the later ":Required" closer.
                if (regularEnd > 0 && requiredEnd > 0)
                {
                    if (regularEnd < requiredEnd)
                    {
                        // The +1 keeps the closing "]" in the inner text, while tokenEnd also
                        // skips the "}}".
                        innerEnd = regularEnd + 1;
                        tokenEnd = regularEnd + "]}}".Length;
                    }
                    else
                    {
                        // The inner text keeps the "]:Required" suffix, so callers see the
                        // required marker as part of the token.
                        innerEnd = requiredEnd + "]:Required".Length;
                        tokenEnd = requiredEnd + "]:Required}}".Length;
                        isRequired = true;
                    }
                }
                else if (regularEnd > 0)
                {
                    innerEnd = regularEnd + 1;
                    tokenEnd = regularEnd + "]}}".Length;
                }
                else
                {
                    innerEnd = requiredEnd + "]:Required".Length;
                    tokenEnd = requiredEnd + "]:Required}}".Length;
                    isRequired = true;
                }

                yield return (html.Substring(innerStart, innerEnd - innerStart), isRequired);

                // Scanning resumes after the consumed closer, so the same opener is not matched
                // again. The loop advances because tokenEnd always lies past tokenStart.
                scanIndex = tokenEnd;
            }
        }
        /// <summary>
        /// Keeps only the ":Required" tokens and returns their inner text, suffix included.
        /// </summary>
        private static IEnumerable<string> FindRequiredCustomContentTokens(string html)
        {
            return FindCustomContentTokens(html).Where(t => t.IsRequired).Select(t => t.InnerToken);
        }
        /// <summary>
        /// Resolves every {{customContent[Obj.Field]}} token found across the supplied html sources,
        /// in the order they are encountered, to a single delimited string of resolved values.
        /// Attachment tokens are resolved asynchronously. Returns null when no tokens were found.
        /// </summary>
        private async Task<string> ResolveCustomContentValuesAsync(IEnumerable<string> htmlSources, MAccount account)
        {
            // Walk htmlSources in order and, within each source, find tokens.
            var orderedTokens = htmlSources
                .Where(src => !string.IsNullOrEmpty(src))
                .SelectMany(FindCustomContentTokens)
                .Select(t => t.InnerToken)
                .ToList();

            // With no tokens anywhere, null is returned rather than an empty string.
            if (orderedTokens.Count == 0)
            {
                return null;
            }

            // One entry per token, in encounter order.
            var values = new List<string>(orderedTokens.Count);
            // Tokens are resolved one at a time, and attachment fetches are awaited in sequence,
            // so the output order matches encounter order.
            foreach (var token in orderedTokens)
            {
                var customContent = ResolveCustomContentToken(token, account);
                string resolved;
                // ResolveCustomContentToken may return null. The null-conditional check sends such
                // tokens down the non-attachment path.
                if (customContent?.IsAttachment == true)
                {
                    resolved = await ResolveCustomContentAttachmentAsync(customContent);
                }
                else
                {
                    resolved = ResolveCustomContentValue(customContent);
                }
                // A null result becomes an empty slot, which keeps one entry per token so
                // positions stay aligned.
                values.Add(resolved ?? string.Empty);
            }

            // Values are positional: tokens A and B where only A resolves, to "Alice", give
            // "Alice;;".
            return string.Join(";;", values);
        }

        /// <summary>
        /// Fetches the approved email's fragment html via
        /// GetAttachmentFieldValue("approved_document__v", id, "email_template_fragment_html_file__v", file).
        /// Returns null when the file is missing.
        /// </summary>
        private async Task<string> GetTemplateFragmentHtmlAsync()
        {
            // Returns null without fetching when there is no template or it has no fragment file
            // reference.
            if (_EmailTemplate?.email_template_fragment_html_file__v == null)
            {
                return null;
            }
            return await GetAttachmentFieldValue(
                "approved_document__v",
                _EmailTemplate.id,
                "email_template_fragment_html_file__v",
                _EmailTemplate.email_template_fragment_html_file__v);
        }

        /// <summary>
        /// Returns one Error alert for each required token occurrence that resolves to null or
        /// empty. A token that appears twice can produce two alerts.
        /// </summary>
        private List<EmailPageAlert> ValidateCustomContentRequired(MAccount account)
        {
            List<EmailPageAlert> alerts = new List<EmailPageAlert>();
            // Without an account id nothing is checked and an empty list is returned.
            if (account?.id is null)
            {
                return alerts;
            }

            // Required tokens are collected from the body HTML, the selected subject's BaseValue
            // and every selected fragment, concatenated lazily in that order.
            IEnumerable<string> requiredTokens = FindRequiredCustomContentTokens(_html)
                .Concat(FindRequiredCustomContentTokens(_selectedSubject.BaseValue))
                .Concat(_SelectedFragments.SelectMany(f => FindRequiredCustomContentTokens(f.EmailFragmentHTML)));

            foreach (string token in requiredTokens)
            {
                CustomContentToken customContent = ResolveCustomContentToken(token, account);
                // A token that cannot be resolved at all is skipped silently, with no alert.
                if (customContent is null)
                {
                    continue;
                }

                // For attachment tokens only the SelectField of the first query result is read; no
                // attachment content is fetched here. Other tokens resolve synchronously. The
                // result is stored on the token object.
                customContent.ResolvedValue = customContent.IsAttachment
                    ? customContent.Results?.Count > 0
                        ? customContent.Results[0].GetValue(customContent.SelectField)?.ToString()
                        : null
                    : ResolveCustomContentValue(customContent);

                if (string.IsNullOrEmpty(customContent.ResolvedValue))
                {
                    // The catalog message is looked up with an English fallback, and {0} receives
                    // the "FromObject.SelectField" pair.
                    string messageTemplate = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_APPROVEDEMAIL_REQUIRED_TOKEN_ERROR,
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                        "Information required to send this email is unavailable - {0}");
                    alerts.Add(new EmailPageAlert(
                        null,
                        string.Format(messageTemplate, customContent.FromObject + "." + customContent.SelectField),
                        EmailAlertLevel.Error));
                }
            }
            return alerts;
        }

        /// <summary>
        /// Get the MCall associated with the Account.  If the account is the call
        /// report's account then the call report's call is returned.  Otherwise the
        /// Attendees list is checked for a matching account.
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        private MCall getMCallFromAccount(MAccount account)
        {
            if (account == null)
            {
                return null;
            }

            // Only an entry point whose Param1 is a VMCallReport can supply a call; any other
            // entry point yields null.
            VMCallReport? callReport = this._entryPointModule?.Param1 as VMCallReport;

            if (callReport is null)
            {
                return null;
            }

            // The call report's own account maps to the report's main call, and other accounts are
            // looked up among the attendees.
            if (callReport.Account.id == account.id)
            {
                return callReport.Call;
            }
            else
            {
                // Only attendees flagged as accounts are compared by account id. The first match
                // supplies its attendee call object.
                VMCallEntity attendeeEntity = callReport.Attendees.FirstOrDefault(x => x.IsAccount && (account?.id ?? string.Empty) == (x.Entity as MAccount)?.id);
                if (attendeeEntity is null)
                {
                    return null;
                }

                return attendeeEntity.AttendeeCallObject;
            }
        }

        /// <summary>
        /// Every segment but the last is a reference hop, and the last is a field name formatted as
        /// text. For ["Account","name"] it hops from sobj to its Account, then formats that
        /// account's name field. Any failed hop, an unknown field or an empty path returns an empty
        /// string.
        /// </summary>
        public static string WalkReferencePath(SObject sobj, string[] references, string dateFmt = null)
        {
            SObject obj = sobj;
            for (int i = 0; i < references.Length; i++)
            {
                // A null object, from a null sobj or a null loaded reference, ends the walk with
                // an empty string.
                if (obj == null)
                    break;
                if (i == references.Length - 1)
                {
                    string refName = references[i];
                    global::Metadata.SeltaVo.Metadata.VaultObject.Field f = MetadataProvider.GetFieldDefn(obj.SObjName, refName);
                    object val = null;
                    // An unknown last field leaves val null, so the result is empty.
                    if (f != null)
                    {
                        // Lookup fields show the linked record's label through the link-label
                        // converter instead of the raw id.
                        if (f.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Lookup)
                        {
                            TortenexLinkLabelConverter conv = new TortenexLinkLabelConverter();
                            val = conv.Convert(obj.GetValue(refName), typeof(String), new TortenexLinkLabelConverterParameter() { Model = obj, Field = f }, string.Empty);
                        }
                        else if (!string.IsNullOrWhiteSpace(dateFmt) && (f.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date || f.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime || f.IsTimeOnly))
                        {
                            if (obj.GetValue(refName) is DateTime dt)
                            {
                                // The second argument asks for a date part (Date or DateTime) and
                                // the third for a time part (DateTime or time-only).
                                string dateFormat = AEDateFormatHelper.GenerateValidFormatString(dateFmt, f.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime || f.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Date, (f.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.DateTime || f.IsTimeOnly));
                                if (dateFormat == null)
                                {
                                    // An unusable format gives back an inline red HTML error span
                                    // in place of the value, so it shows up in the rendered email.
                                    return "<span style=\"color:red;\">" + MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_ERROR_DATETIME_FORMAT_TOKEN, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Error: Invalid date/time format token") + "</span>";
                                }
                                val = dt.ToString(dateFormat, Localization.LocalizationUtils.Culture);
                            }
                        }
                        else
                        {
                            // All other field types go through the general view converter, keyed
                            // by "Object.field".
                            VMValueToViewConverter conv = new VMValueToViewConverter();
                            val = conv.Convert(obj, typeof(String), $"{obj.SObjName}.{refName}", string.Empty);
                        }
                    }

                    if (val == null)
                    {
                        return string.Empty;
                    }
                    return val.ToString();
                }
                else
                {
                    // References already loaded on the object are used first. The data store is
                    // queried only when the reference is absent.
                    if (obj.References.ContainsKey(references[i]))
                    {
                        obj = obj.References[references[i]];
                    }
                    else
                    {
                        // This fallback needs a Lookup field with a ReferenceTo object and a
                        // non-empty id value, and the target record must load. Failing any of
                        // these ends the walk with an empty string.
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field f = Validation.ValidationHelpers.FindReferenceField(obj.SObjName, references[i]);
                        if (f == null)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            if (f.Type != global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Lookup || string.IsNullOrEmpty(f.ReferenceTo))
                            {
                                return string.Empty;
                            }
                            object refId = obj.GetValue(f.Name);
                            if (refId == null)
                            {
                                return string.Empty;
                            }
                            string refIdStr = refId.ToString();
                            if (string.IsNullOrEmpty(refIdStr))
                            {
                                return string.Empty;
                            }
                            SObject refSobj = Repository.DataServiceUtils.GetObjectFromId(f.ReferenceTo, refIdStr);
                            if (refSobj == null)
                            {
                                return string.Empty;
                            }

                            obj = refSobj;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same walk as WalkReferencePath but returns whether the final field exists. When
        /// checkTextArea is true, LongText fields are also rejected. Hops are resolved against real
        /// data, so a path through an empty lookup value is reported invalid. An empty path returns
        /// false.
        /// </summary>
        public static bool IsValidReferencePath(SObject sobj, string[] references, bool checkTextArea = true)
        {
            SObject obj = sobj;
            for (int i = 0; i < references.Length; i++)
            {
                if (obj == null)
                    break;
                if (i == references.Length - 1)
                {
                    string refName = references[i];
                    global::Metadata.SeltaVo.Metadata.VaultObject.Field f = MetadataProvider.GetFieldDefn(obj.SObjName, refName);
                    if (!checkTextArea)
                    {
                        return f != null;
                    }
                    return f != null && f.Type != global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.LongText;
                }
                else
                {
                    if (obj.References.ContainsKey(references[i]))
                    {
                        obj = obj.References[references[i]];
                    }
                    else
                    {
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field f = Validation.ValidationHelpers.FindReferenceField(obj.SObjName, references[i]);
                        if (f == null)
                        {
                            return false;
                        }
                        else
                        {
                            if (f.Type != global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Lookup || string.IsNullOrEmpty(f.ReferenceTo))
                            {
                                return false;
                            }
                            object refId = obj.GetValue(f.Name);
                            if (refId == null)
                            {
                                return false;
                            }
                            string refIdStr = refId.ToString();
                            if (string.IsNullOrEmpty(refIdStr))
                            {
                                return false;
                            }
                            SObject refSobj = Repository.DataServiceUtils.GetObjectFromId(f.ReferenceTo, refIdStr);
                            if (refSobj == null)
                            {
                                return false;
                            }

                            obj = refSobj;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same walk again and returns the final segment's field definition from the
        /// instance metadata provider, or null on any failed hop or an empty path.
        /// </summary>
        public global::Metadata.SeltaVo.Metadata.VaultObject.Field WalkRefernceField(SObject sobj, string[] references)
        {
            SObject obj = sobj;
            for (int i = 0; i < references.Length; i++)
            {
                if (obj == null)
                    break;
                if (i == references.Length - 1)
                {
                    string refName = references[i];
                    return _metadataProvider.GetFieldDefn(obj.SObjName, refName);
                }
                else
                {
                    if (obj.References.ContainsKey(references[i]))
                    {
                        obj = obj.References[references[i]];
                    }
                    else
                    {
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field f = Validation.ValidationHelpers.FindReferenceField(obj.SObjName, references[i]);
                        if (f == null)
                        {
                            return null;
                        }
                        else
                        {
                            if (f.Type != global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Lookup || string.IsNullOrEmpty(f.ReferenceTo))
                            {
                                return null;
                            }
                            object refId = obj.GetValue(f.Name);
                            if (refId == null)
                            {
                                return null;
                            }
                            string refIdStr = refId.ToString();
                            if (string.IsNullOrEmpty(refIdStr))
                            {
                                return null;
                            }
                            SObject refSobj = Repository.DataServiceUtils.GetObjectFromId(f.ReferenceTo, refIdStr);
                            if (refSobj == null)
                            {
                                return null;
                            }

                            obj = refSobj;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the label of the field the path ends on, or an empty string when the walk fails.
        /// </summary>
        public string WalkReferencePathLabel(SObject sobj, string[] references)
        {
            global::Metadata.SeltaVo.Metadata.VaultObject.Field f = WalkRefernceField(sobj, references);
            return f?.Label ?? string.Empty;
        }

        /// <summary>
        /// Replaces the half-open range [tokenStartIndex, tokenEndIndex) with value. With
        /// "ab{{x}}cd", 2, 7 and "Z" the result is "abZcd".
        /// </summary>
        private string replaceToken(int tokenStartIndex, int tokenEndIndex, string value, string html)
        {
            html = html.Substring(0, tokenStartIndex) + value + html.Substring(tokenEndIndex, html.Length - tokenEndIndex);
            return html;
        }

        // Store the picklist options for a template at the index of the matching token.
        private void AddPicklistSourceValues(string templateId, int tokenIndex, string[] picklistValues)
        {
            // Nothing is stored for a missing template id or an empty option list, so that token's
            // slot stays unset.
            if (string.IsNullOrEmpty(templateId) || picklistValues == null || picklistValues.Length == 0)
            {
                return;
            }

            if (!_customPicklistSources.TryGetValue(templateId, out var data))
            {
                data = new List<List<string>>();
                _customPicklistSources[templateId] = data;
            }

            // The list is padded with nulls so tokenIndex is addressable. Index 2 on an empty list
            // gives [null, null, options], and an existing entry at that index is overwritten.
            while (data.Count <= tokenIndex)
            {
                data.Add(null);
            }

            // Options are stored HTML-decoded, so "&amp;" is kept as "&".
            var values = picklistValues.Select(v => System.Net.WebUtility.HtmlDecode(v)).ToList();
            data[tokenIndex] = values;
        }

        /// <summary>
        /// Appends to three parallel lists under the current TemplateId: value with input type,
        /// validity starting as true, and the required flag. The n-th call fills index n in all
        /// three, which the index-based getters rely on.
        /// </summary>
        private void addTokenInputValue(string value, bool required, CustomInputType inputType)
        {
            var key = TemplateId;
            if (!_customInputData.ContainsKey(key))
            {
                _customInputData.Add(key, new List<(CustomInputType InputType, string Value)>());
            }
            if (!_customInputValid.ContainsKey(key))
            {
                _customInputValid.Add(key, new List<bool>());
            }
            if (!_customInputRequired.ContainsKey(key))
            {
                _customInputRequired.Add(key, new List<bool>());
            }
            _customInputData.TryGetValue(key, out var data); if (data != null) data.Add((inputType, value));
            _customInputValid.TryGetValue(key, out var validData); if (validData != null) validData.Add(true);
            _customInputRequired.TryGetValue(key, out var requiredData); requiredData?.Add(required);
        }

        /// <summary>
        /// Reads the value at position i for the current template. Null comes back when there is no
        /// list or when the lookup throws, including for an out-of-range index.
        /// </summary>
        private string getTokenInputValue(int i)
        {
            //can return null value
            try
            {
                var key = TemplateId;
                if (_customInputData.ContainsKey(key))
                {
                    _customInputData.TryGetValue(key, out var data); return data?[i].Value;
                }
            }
            catch (Exception)
            {
                // no logging - flood events
            }
            return null;
        }

        /// <summary>
        /// Any input that cannot be looked up counts as valid: no list, a null list, or an
        /// exception all return true.
        /// </summary>
        private bool getTokenInputValid(int i)
        {
            try
            {
                var key = TemplateId;
                if (_customInputValid.ContainsKey(key))
                {
                    _customInputValid.TryGetValue(key, out var data); return data == null || data[i];
                }
            }
            catch (Exception)
            {
                // no logging - flood events
            }
            return true;
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// The webview content page has finished loading.
        /// Block further navigation and focus the webview.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        internal void Webviewer_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args)
        {
            // After the first load completes, the flag makes WebView_NavigationStarting cancel any
            // later navigation that has a Uri.
            _cancelWebViewNavigation = true;
            Webviewer.Focus(FocusState.Pointer);

        }

        internal async void Webviewer_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_addRichEdit != null)
            {
                // Waits 250 ms before handing focus to the rich-edit helper. This runs only when
                // one is attached.
                await Task.Delay(250);
                await _addRichEdit.WebViewGotFocus(Webviewer);
            }
        }
    
        internal async void Webviewer_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus triggers collection of the embedded controls' data.
            await TriggerToGetCtlsData();
        }
        /// <summary>
        /// Don't allow the webview to navigate if the cancel webview navigation flag is set
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        internal void WebView_NavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs args)
        {
            // Navigations are allowed until the first load completes and sets the flag.
            if (args.Uri != null && _cancelWebViewNavigation)
            {
                args.Cancel = true;
            }
        }

        #endregion
        #region Page Functions
       

        /// <summary>
        /// The text of msg is only checked for blank; when it is not blank, the generic "Link is
        /// not accessible" catalog message is shown.
        /// </summary>
        private void ShowCannotNavigateVaultLinkMessage(String msg)
        {
            if (msg == null || string.IsNullOrWhiteSpace(msg))
            {
                return;
            }

            var messageTemplate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_URL_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Link is not accessible");
            ShowPopupWarning(messageTemplate);
        }

        public void ShowCannotNavigateMessage()
        {
            var messageTemplate = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_URL_NOT_AVAILABLE, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Link is not accessible");
            ShowPopupWarning(messageTemplate);
        }

        private void ShowPopupWarning(string msg, string header = null)
        {
            // The popup covers the whole window so the warning control can be laid out over it.
            Popup p = new Popup()
            {
                XamlRoot = App.XamlRoot,
                Width = App.Window.Bounds.Width,
                Height = App.Window.Bounds.Height,
            };
            WarningPopup popupCtrl = new WarningPopup(msg, header);
            p.Child = popupCtrl;
            p.IsOpen = true;
            // The Closed handler detaches itself, so each popup is handled once.
            p.Closed += P_Closed;
            popupCtrl.Focus(FocusState.Programmatic);
        }

        private void P_Closed(object sender, object e)
        {
            ((Popup)sender).Closed -= P_Closed;
            // Focus goes back to the BCC box unless _refocusBCC was cleared. The flag is then set
            // back to true, so clearing it suppresses refocus only for the next close.
            if (_refocusBCC && BccTextBox != null)
            {
                BccTextBox.Focus(FocusState.Programmatic);
            }
            _refocusBCC = true;
        }

        /// <summary>
        /// Initializes the email composer context for the edit saved email flow. Loads the saved sent email config, restores pre-selected fragments, matches account emails to saved records, loads BCC addresses and subject, and marks user text values for population.
        /// </summary>
        /// <param name="savedEmail">The saved sent email entity.</param>
        /// <param name="savedEmailSummary">The saved sent email row view model.</param>
        public async Task LoadEditSavedContextAsync(Model.MSentEmail savedEmail, MSentEmailRowViewModel savedEmailSummary)
        {
            // Reads the saved email into composer state in order: context fields, the config JSON,
            // any pre-selected fragments, the per-account address selection from the email group,
            // the selected account, BCC, the subject, and finally a flag to fill user text values
            // later.
            _savedEmail = savedEmail;
            _savedEmailSummary = savedEmailSummary;
            ComposerContext = EmailComposerContext.EditSaved;
            IsPreviewMode = false;
            ScheduledTime = savedEmail.scheduled_send_datetime__v;

            var emailConfigJson = await LoadEmailConfigAsync(savedEmail.id,
                savedEmail.email_config_values__v, savedEmail.email_config_values_file__v);

            ExistingConfig = emailConfigJson;

            if (PreSelectedFragmentIds?.Any() == true)
            {
                ProcessPreSelectedFragments();
            }

            var dbService = ServiceLocator.Current.GetInstance<IDataBaseService>();
            // All rows sharing the saved email's group id are loaded. Single quotes in the id are
            // doubled so they stay inside the SQL literal.
            string query = "SELECT * FROM sent_email__v\r\n" +
                           $"                        WHERE email_group_id__v = '{_savedEmail.email_group_id__v?.Replace("'", "''")}'";
            var allSavedEmails = dbService.Query<Model.MSentEmail>(dbService.MainDbConn, query).ToList();

            foreach (var emailAccount in EmailList)
            {
                var email = allSavedEmails.FirstOrDefault(x => x.account__v == emailAccount.Account.id);
                // An account with no saved row keeps the address it already has.
                if (email == null)
                {
                    continue;
                }
                // Both address and source must match. If no listed address matches, SelectedEmail
                // becomes null.
                emailAccount.SelectedEmail = emailAccount.Emails.FirstOrDefault(x =>
                    x.Email == email.account_email__v && x.Source == email.email_source__v);
            }

            // The composer's Account switches to the entry whose account id matches the summary's
            // account__v. When none matches it is left unchanged.
            var selectedAccountEmailInfo = EmailList.FirstOrDefault(x => x.Account.id == SavedEmailSummary.account__v);
            if (selectedAccountEmailInfo != null)
            {
                Account = selectedAccountEmailInfo.Account;
            }

            LoadBccAddresses(emailConfigJson);
            LoadSubject(emailConfigJson);
            // User text values are not filled here; the flag only marks them to be filled later.
            _pendingLoadUserTextValues = true;
        }

        /// <summary>
        /// Initializes the email composer context for the view saved email flow. Sets preview mode, loads the existing config and BCC addresses, loads recipient info, and runs validation on the saved email object.
        /// </summary>
        /// <param name="sentEmail">The saved sent email row view model to view.</param>
        public async Task LoadViewSavedContextAsync(MSentEmailRowViewModel sentEmail)
        {
            SavedEmailSummary = sentEmail;
            ComposerContext = EmailComposerContext.ViewSaved;
            IsPreviewMode = true;
            // A scheduled time is kept only for scheduled emails and cleared otherwise.
            ScheduledTime = sentEmail.IsScheduled ? sentEmail.scheduled_send_datetime__v : null;

            var emailConfigJson = await LoadEmailConfigAsync(sentEmail);
            ExistingConfig = emailConfigJson;

            if (PreSelectedFragmentIds?.Any() == true)
            {
                ProcessPreSelectedFragments();
            }

            LoadBccAddresses(emailConfigJson);
            LoadEmailRecipientList(sentEmail.Recipients, sentEmail.account__v);

            // The first stored sent email with this id is validated, and the template error label
            // and its visibility are refreshed to match.
            var newObj = GetSentEmail(SavedEmailSummary.id).FirstOrDefault();
            _emailValidationResult = _emailValidator.Validate(newObj);
            RaisePropertyChanged(nameof(TemplateErrorLabel));
            RaisePropertyChanged(nameof(IsTemplateErrorVisible));
        }

        private void LoadEmailRecipientList(ObservableCollection<RecipientInfo> recipients, string selectedAccountId)
        {
            // The list is rebuilt from recipients, and only the recipient whose AccountId equals
            // selectedAccountId is marked selected.
            EmailRecipientList.Clear();
            var unavailableAccountDisplayValue = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_UNAVAILABLE_ACCOUNT, MessageCatalogConstants.MSG_CAT_COMMON, "Unavailable Account");
            foreach (RecipientInfo recipientInfo in recipients)
            {
                recipientInfo.IsSelected = recipientInfo.AccountId == selectedAccountId;
                EmailRecipientList.Add(recipientInfo);
            }

            // True only when there is exactly one recipient and its display name equals the
            // localized "Unavailable Account" text.
            IsSingleUnavailableRecipient = EmailRecipientList.Count == 1 && EmailRecipientList.First().DisplayName ==  unavailableAccountDisplayValue;
        }

        /// <summary>
        /// Loads the email config JSON from a sent email record, supporting both inline stored JSON and blob-reference configs. Used for scheduled email editing and send history review where the existing config must be restored.
        /// </summary>
        /// <param name="sentEmail">The saved sent email row view model.</param>
        /// <returns>The parsed email config as a JObject, or null if none exists.</returns>
        private async Task<Newtonsoft.Json.Linq.JObject?> LoadEmailConfigAsync(MSentEmailRowViewModel sentEmail)
        {
            return await LoadEmailConfigAsync(sentEmail.id,
                sentEmail.email_config_values__v, sentEmail.email_config_values_file__v);
        }

        private async Task<Newtonsoft.Json.Linq.JObject?> LoadEmailConfigAsync(string? emailId,
            string? emailConfigValues, string? emailConfigValuesFile)
        {
            try
            {
                // Inline JSON takes precedence. The attachment is fetched only when the inline
                // value is blank.
                if (!string.IsNullOrWhiteSpace(emailConfigValues))
                {
                    return Newtonsoft.Json.Linq.JObject.Parse(emailConfigValues);
                }
                else if (!string.IsNullOrWhiteSpace(emailConfigValuesFile))
                {
                    var configJsonStr = await GetAttachmentFieldValue("sent_email__v", emailId,
                        "email_config_values_file__v", emailConfigValuesFile);
                    return string.IsNullOrWhiteSpace(configJsonStr) ? null : Newtonsoft.Json.Linq.JObject.Parse(configJsonStr);
                }
            }
            catch (Exception ex)
            {
                Service.Logger.WriteException("LoadEmailConfigAsync failed. Id: " + emailId, ex);
            }

            return null;
        }

        private void LoadBccAddresses(Newtonsoft.Json.Linq.JObject config)
        {
            if (config == null || !config.TryGetValue("Bcc", out var bccToken))
            {
                return;
            }

            var bccValue = bccToken?.ToString();
            if (string.IsNullOrWhiteSpace(bccValue))
            {
                return;
            }

            // Admin BCC addresses are loaded first so they can be excluded, compared
            // case-insensitively, from the user-editable list.
            ProcessAdminBcc();
            var adminSet = _BCCAdminAddresses?.Select(a => a.DisplayInfo).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Comma-separated entries are trimmed and appended to the existing BCCAddresses, which
            // are not cleared first.
            foreach (var addr in bccValue.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var trimmed = addr.Trim();
                if (adminSet != null && adminSet.Contains(trimmed))
                {
                    continue;
                }
                BCCAddresses.Add(new VMBccInfo { DisplayInfo = trimmed });
            }
        }
        #endregion
    }
}
