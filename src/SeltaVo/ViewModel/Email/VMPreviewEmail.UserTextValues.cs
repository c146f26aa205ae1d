/*
 * Builds and saves a double opt-in sent email record, turns the user's custom template text to and
 * from saved JSON, and runs the schedule-send date picker. SaveDoubleOptIn fills a new
 * sent_email__v record from the account, the current template and the token state, taking its
 * subject from GetEmailSubjectValue and its custom text from GetUserTextValues. Custom inputs live
 * in _customInputData under TemplateId as (type, value) pairs. LoadUserTextValues writes saved
 * values from ExistingConfig back into those pairs in place, and GetUserTextValues serializes them
 * to a JSON array capped at MaxUserInputLength. Whether the territory and scheduled-send fields
 * are editable is read from field metadata and cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.WinUI.Extensions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Email;
using SeltaVo.Model;
using SeltaVo.Module;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        /// <summary>
        ///     Save email for double opt in
        /// </summary>
        /// <returns>mobile id of new email</returns>
        public async Task<string> SaveDoubleOptIn(MAccount account, EmailInfo emailInfo, string parentEmail)
        {
            // The record type comes from the double opt-in entry point, not from the entry point
            // of the email being previewed.
            string recId = ApprovedEmailUtils.GetSendEmailRecordType(ApprovedEmailEntryPoint.DoubleOptIn);

            // Awaited before the sender, config values and subject below are resolved, so its work
            // is complete before any of them runs.
            await GetTokensForEmail();

            MSentEmail newEmail = SObjectBuilder.CreateNewInstance("sent_email__v", recId) as MSentEmail;
            newEmail.account__v = account.id;

            ProcessAdminBcc();

            //Check for alternate email setting
            string testEmail = getTestEmailAddress();
            // A configured test address replaces both the recipient and its source; with no test
            // address and a null emailInfo, both fields become null.
            newEmail.account_email__v = string.IsNullOrEmpty(testEmail) ? emailInfo?.Email : testEmail;
            newEmail.email_source__v = string.IsNullOrEmpty(testEmail) ? emailInfo?.Source : getTestEmailSource();

            // Check for command syntax
            if (_commandParser.IsMatch(_EmailTemplate.email_from_address__v))
            {
                // Only the captured Command group is resolved as a token against the account, so
                // "{{cmd}}"-style from-addresses become a real sender address.
                string command = _commandParser.Match(_EmailTemplate.email_from_address__v).Groups["Command"].Value;
                newEmail.sender_email__v = GetTokenText(command, account, null);
            }
            else
            {
                newEmail.sender_email__v = _EmailTemplate.email_from_address__v;
            }

            // Links this record to the email it follows up, as passed in by the caller.
            newEmail.parent_email__v = parentEmail;

            await SetEmailConfigValuesAsync(newEmail, account);
            newEmail.subject__v = GetEmailSubjectValue(account);
            newEmail.user_input_text__v = GetUserTextValues();
            newEmail.approved_email_template__v = _EmailTemplate.id;

            // For double opt-in emails, set status to pending (needs review) or saved
            newEmail.sent_email_status__v = RequiresReview ? "pending__v" : "saved__v";
            newEmail.capture_datetime__v = DateTime.UtcNow;
            newEmail.valid_consent_exists__v = true; // double opt-in implies valid consent
            // copy values from template.
            newEmail.product__v = _EmailTemplate.product__v;
            newEmail.detail_group__v = _EmailTemplate.detail_group__v;
            newEmail.content_type__v = _EmailTemplate.content_type__v;
            newEmail.last_device__v = "winmodern__v";

            UpdateIncludesClmField(newEmail);
            UpdateAiAssistedEmailField(newEmail);

            // Save the email
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "sent_email__v";
            // SelectFields is set just before Save and names the sent email fields for the data
            // service to handle on this record.
            dataService.SelectFields = new HashSet<string>() { "account__v", "account_email__v", "email_source__v", "email_config_values__v", "email_config_values_file__v", "sender_email__v",
                "approved_email_template__v", "receipt_entity_type__v", "receipt_record_id__v", "sent_email_status__v", "capture_datetime__v", "valid_consent_exists__v", "name__v",
                "last_device__v", "parent_email__v", "product__v", "detail_group__v", "subject__v", "user_input_text__v", "content_type__v" };
            dataService.Save(newEmail);
            // Read after Save, so the caller gets the mobile id the record holds once it is saved.
            return newEmail.mobile_id__v;
        }

        /// <summary>
        /// Shows a date-time popup in a flyout below the clicked element, starting from the current
        /// ScheduledTime or now; _flyDatePicker is stored so the save and cancel handlers can close
        /// the same flyout.
        /// </summary>
        private void ScheduleEmail(FrameworkElement sender)
        {
            var cancelTxt = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_APPROVEDEMAIL_SCHEDULE_SEND, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Schedule Send");
            TortenexDateTimePopup timePopup = new TortenexDateTimePopup(ScheduledTime ?? DateTime.Now, Tortenex.CrmDesktop.Views.Controls.DateTimeEntryMode.DateTime, false, TimePopup_ValueSaved, TimePopup_Cancel, true, true, cancelTxt);
            _flyDatePicker = ViewUtils.GetTortenexFlyout();
            _flyDatePicker.Content = timePopup;
            _flyDatePicker.Placement = FlyoutPlacementMode.Bottom;
            FlyoutBase.SetAttachedFlyout(sender, _flyDatePicker);
            FlyoutBase.ShowAttachedFlyout(sender);
        }

        private void TimePopup_Cancel(object sender, EventArgs e)
        {
            _flyDatePicker.Hide();
        }

        private void TimePopup_ValueSaved(object sender, EventArgsExtField e)
        {
            TortenexDateTimePopup timePopup = (TortenexDateTimePopup)sender;
            // A pick must be at least one minute ahead: at 10:00:30 the threshold is 10:01:30, so
            // choosing 10:01:00 clears ScheduledTime instead of setting it.
            DateTime validDateThreshold = DateTime.Now.AddMinutes(1);
            DateTime selectedDate = timePopup.SelectedDate;
            if (selectedDate < validDateThreshold)
            {
                ScheduledTime = null; // Reset scheduled time if invalid
            }
            else
            {
                ScheduledTime = selectedDate;
            }
            _flyDatePicker.Hide();
        }

        private void AddKeyMessageToSentEmail(MSentEmail email)
        {
            // Without a template id there is no document to read a key message from, so the email
            // is left unchanged.
            if (email == null || string.IsNullOrEmpty(email.approved_email_template__v))
            {
                return;
            }

            // Only key_message__v is fetched; the email's key message is overwritten only when the
            // template has a non-empty one, otherwise any existing value stays.
            SObject emailTemplate = DataServiceUtils.GetObjectFromId("approved_document__v", email.approved_email_template__v,
                ["key_message__v"]);
            if (emailTemplate is MApprovedDocument && !string.IsNullOrEmpty((emailTemplate as MApprovedDocument).key_message__v))
            {
                email.key_message__v = (emailTemplate as MApprovedDocument).key_message__v;
            }
        }

        /// <summary>
        ///     Returns if we have the option to map a territory field on sent email.
        /// </summary>
        /// <returns></returns>
        private static bool IsTerritoryAvailable()
        {
            // The result is cached in a static nullable, so metadata is queried once for all
            // instances.
            if (_isTerrAvail == null)
            {
                // Set to false before the lookup, so if GetFieldDefn throws, later calls return
                // the cached false instead of retrying.
                _isTerrAvail = false;

                var mdField = MetadataProvider.GetFieldDefn("sent_email__v", "territory__v", true);
                _isTerrAvail = mdField != null && mdField.Editable;
            }

            return _isTerrAvail.Value;
        }
        /// <summary>
        ///     Returns if we have the option to map a scheduled sent datetime field on sent email.
        /// </summary>
        /// <returns></returns>
        private static bool IsScheduledDateAvailable()
        {
            // Same cache-once pattern as IsTerritoryAvailable, for the scheduled send datetime
            // field.
            if (_isSchedDateAvail == null)
            {
                _isSchedDateAvail = false;

                var mdField = MetadataProvider.GetFieldDefn("sent_email__v", "scheduled_send_datetime__v", true);
                _isSchedDateAvail = mdField != null && mdField.Editable;
            }

            return _isSchedDateAvail.Value;
        }

        private DateTime? GetMCCaptureDateTime(AccountEmailInfo account)
        {
            // Consent is matched by account and the selected address; with no matching consent the
            // result is null.
            MMultiChannelConsent mcc = getRelatedMCConsent(account.Account, account.SelectedEmail?.Email);

            return mcc?.capture_datetime__v;
        }

        /// <summary>
        /// Returns the subject to save on the sent email for the given account.
        /// </summary>
        /// <param name="account">The account to resolve tokens for.</param>
        /// <returns>The subject value.</returns>
        public string GetEmailSubjectValue(MAccount account)
        {
            string subject = string.Empty;
            // In-place placeholder subjects with any tokens go through GetTokenReplacedSubject and
            // are not truncated here; every other subject takes the else branch.
            if (SubjectStyle == SubjectStyle.InPlacePlaceholders && (_SubjectTokens.Count > 0 || _ClearSubjectTokens.Count > 0))
            {
                // In-place mode only needs token syntax replaced.
                subject = GetTokenReplacedSubject(account);
            }
            else
            {
                // No tokens in this subject
                // truncate the subject if max_length is specified
                if (_subjectMaxLength > 0)
                {
                    // Embedded tokens are replaced before truncating, so the limit applies to the
                    // resolved text: with a limit of 10, "Quarterly update" becomes "Quarterly ".
                    string replacedSubject = _embeddedTokenRegex.Replace(_selectedSubject.BaseValue, replaceEmbeddedTokensForSave);
                    subject = replacedSubject.Length > _subjectMaxLength ? replacedSubject.Substring(0, _subjectMaxLength) : replacedSubject;
                }
                else
                {
                    subject = _embeddedTokenRegex.Replace(_selectedSubject.BaseValue, replaceEmbeddedTokensForSave);
                }
            }
            return subject;
        }

        /// <summary>
        /// Retrieves the user input text.
        /// Output Format:
        ///     [
        ///         {"customText": "sales_rep__v recommended to call_recipient__v next Friday"},
        ///         {"customRichText": "<p dir=\"ltr\" id=\"sales_rep__v\"> recommended to<u>call_recipient__v</u> next Friday"}
        ///     ]
        /// </summary>
        /// <returns>Custom text entries</returns>
        public string GetUserTextValues()
        {
            // TryGetValue leaves customData null when the template has no custom inputs, which the
            // check below turns into an empty string.
            List<(CustomInputType, string)> customData = null;
            _customInputData.TryGetValue(TemplateId, out customData);
            // if no custom fields in the template, do not proceed
            if (customData == null || (customData != null && !customData.Any(d => d.Item1 == CustomInputType.CustomRichText || d.Item1 == CustomInputType.CustomText)))
                return string.Empty;
            // Only text and rich-text entries are written; a template holding only picklists
            // returns an empty string rather than "[]".
            var builder = new StringBuilder();
            using (JsonWriter jw = new JsonTextWriter(new StringWriter(builder)))
            {
                jw.Formatting = Formatting.None;
                jw.WriteStartArray();
                foreach (var data in customData)
                {
                    switch (data.Item1)
                    {
                        case CustomInputType.CustomText:
                            jw.WriteStartObject();
                            jw.WritePropertyName("customText");
                            // Plain text has embedded tokens resolved for saving, while rich text
                            // below is stored exactly as entered.
                            jw.WriteValue(_embeddedTokenRegex.Replace(data.Item2, replaceEmbeddedTokensForSave));
                            jw.WriteEndObject();
                            break;
                        case CustomInputType.CustomRichText:
                            jw.WriteStartObject();
                            jw.WritePropertyName("customRichText");
                            jw.WriteValue(data.Item2);
                            jw.WriteEndObject();
                            break;
                        case CustomInputType.CustomPicklist:
                        default:
                            break; // need to ignore CustomPicklist input type
                    }
                }
                jw.WriteEndArray();
            }
            var customText = builder.ToString();
            // Truncate to the maximum configured length
            if (customText.Length > MaxUserInputLength)
            {
                // Trimming works on the parsed entries rather than cutting the string, so the
                // result stays valid JSON.
                customText = TruncateUserTextJson(customText, MaxUserInputLength);
            }
            return customText;
        }

        /// <summary>
        /// Shortens values from the last entry backwards by the current overshoot until the JSON
        /// fits. For example, with a limit of 50 and a 58-character JSON whose last value has 20
        /// characters, that value is cut to 12. If every value is emptied and the JSON is still too
        /// long, it is returned over the limit.
        /// </summary>
        private static string TruncateUserTextJson(string json, int maxLength)
        {
            // Dates are left as text, so each value is written back exactly as it was entered.
            JArray entries = JArray.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
            int i = entries.Count - 1;
            while (i >= 0 && json.Length > maxLength)
            {
                // Each entry written by GetUserTextValues is an object with exactly one property,
                // so the first property is the value.
                JProperty prop = ((JObject)entries[i]).Properties().First();
                string value = (string)prop.Value ?? string.Empty;
                if (value.Length == 0)
                {
                    i--;
                    continue;
                }
                // Length is re-measured after each re-serialization, so characters that JSON
                // escapes simply cause the same entry to be cut again on the next pass.
                int cut = Math.Min(value.Length, json.Length - maxLength);
                prop.Value = value.Substring(0, value.Length - cut);
                json = entries.ToString(Formatting.None);
            }
            return json;
        }
        /// <summary>
        /// Populate user text values to the matching template.
        /// </summary>
        public void LoadUserTextValues()
        {
            List<(CustomInputType, string)> customData;
            // Without a saved config or any custom inputs for this template there is nothing to
            // restore.
            if (ExistingConfig == null || !_customInputData.TryGetValue(TemplateId, out customData) || customData == null)
                return;
            // Text and picklist values share customTextArray, while rich text is read from its own
            // array.
            ApplyValues("customTextArray", customData, (t) => t != CustomInputType.CustomRichText);
            ApplyValues("customRichTextArray", customData, (t) => t == CustomInputType.CustomRichText);
        }

        // Only updates customData entries whose type satisfies match(), preserving data[] alignment.
        private void ApplyValues(string key, List<(CustomInputType, string)> customData, Func<CustomInputType, bool> match)
        {
            if (!ExistingConfig.TryGetValue(key, out var raw))
                return;
            if (raw == null || raw.Type != JTokenType.Array)
                return;
            var JSONValues = raw.Values<string>().ToList();
            if (JSONValues.Count == 0)
                return;
            // i walks the saved array and d walks the template inputs; i moves only on a matching
            // type. For inputs [Text, Rich, Picklist] and customTextArray ["a","b"], entry 0 gets
            // "a" and entry 2 gets "b". Inputs left over when the array runs out keep their
            // current values.
            for (int i = 0, d = 0; d < customData.Count && i < JSONValues.Count; d++)
            {
                CustomInputType t = customData[d].Item1;
                if (match(t))
                {
                    string storedValue = JSONValues[i];
                    // For picklists saved values may be literal or need to match against the templates (values of picklist templates may contain dynamic tokens)
                    List<List<string>> pickSources;
                    // Picklist sources are indexed by the input's position d, so they line up with
                    // customData and not with the saved array.
                    if (t == CustomInputType.CustomPicklist &&
                        _customPicklistSources.TryGetValue(TemplateId, out pickSources) &&
                        pickSources.Count > d &&
                        pickSources[d] != null)
                    {
                        List<string> source = pickSources[d];
                        string resolved = FindMatchingPicklistTemplateForSavedValue(storedValue, source);
                        // When no option renders to the saved text, the literal saved value is
                        // kept.
                        customData[d] = (t, resolved ?? storedValue);
                    }
                    else
                    {
                        customData[d] = (t, storedValue);
                    }
                    i++;
                }
            }
        }

        private string FindMatchingPicklistTemplateForSavedValue(string savedValue, List<string> picklistSource)
        {
            if (string.IsNullOrEmpty(savedValue) || picklistSource == null || picklistSource.Count == 0)
                return null;

            foreach (string option in picklistSource)
            {
                // Each option is rendered with its tokens resolved and compared to the saved
                // value, trimmed and ignoring case; the first match returns the unrendered option,
                // so its tokens stay dynamic.
                string rendered = _embeddedTokenRegex.Replace(option, replaceEmbeddedTokensForSave);
                if (!string.IsNullOrEmpty(rendered) && rendered.Trim().Equals(savedValue.Trim(), StringComparison.OrdinalIgnoreCase))
                    return option;
            }

            return null;
        }
    }
}
