/*
 * Builds the single-line JSON configuration string sent with an approved email for one account. It
 * first works out the effective entry point, because a saved email can be reread as a Teams or
 * remote-meeting invite, and that choice drives both the unsubscribe decision and the calendar
 * fields. It then writes fixed header fields (subject, sender, reply-to, test mode, consent, BCC,
 * domain), one or more entries per token taken from the template's used tokens and from
 * whitelisted tokens in the unsubscribe link, and then the consent-check, unsubscribe and CLM link
 * data. Everything goes through one JsonTextWriter into a StringBuilder, so property order follows
 * code order. BuildClmLinkHtml renders each CLM presentation as an HTML table row and is called
 * once per fragment while the CLM links value is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonServiceLocator;
using DynamicData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Services;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using SeltaVo.Auth;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Module;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.V25.Document;
using SeltaVo.View.Email;
using SeltaVo.Web;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        /// <summary>
        /// A null account is allowed: the consent fields and the unsubscribe link are then left
        /// out. entryPointOverride only matters when there is no entry point module or its
        /// EntryPoint is null.
        /// </summary>
        private async Task<string> GetConfigValues(MAccount account, IEnumerable<SObject> eventManagementObjs = null, ApprovedEmailEntryPoint entryPointOverride = ApprovedEmailEntryPoint.AccountDetail)
        {
            // Records this account as the one being configured before any token is resolved below.
            _currentConfigAccount = account;

            // The module's entry point takes priority, and the parameter is only a fallback.
            ApprovedEmailEntryPoint effectiveEntryPoint = _entryPointModule?.EntryPoint ?? entryPointOverride;

            // Saved emails are reopened through the Email entry point. Their stored object type
            // says whether they were a Teams invite or a remote meeting, and that refines the
            // entry point used for the consent check and the calendar output.
            if (_entryPointModule?.EntryPoint == ApprovedEmailEntryPoint.Email)
            {
                // Prefers the email already loaded. Otherwise it is loaded from the saved
                // summary's id, and a missing summary or no match leaves savedSentEmail null.
                MSentEmail savedSentEmail = _savedEmail ?? GetSentEmail(SavedEmailSummary?.id).FirstOrDefault();
                // The resolved API name is compared with two known type names. Any other name
                // keeps the Email entry point.
                string teamsTypeName = _metadataProvider.GetObjectTypeApiNameById(savedSentEmail?.object_type__v, "sent_email__v");
                if (teamsTypeName == "microsoft_teams_meeting_invite__v")
                {
                    effectiveEntryPoint = ApprovedEmailEntryPoint.MSTeams;
                }
                else if (teamsTypeName == "remote_meeting__v")
                {
                    effectiveEntryPoint = ApprovedEmailEntryPoint.RemoteMeeting;
                }
            }

            StringBuilder stringBuild = new StringBuilder();
            // Leaving the using block disposes both writers, which flushes all output into
            // stringBuild before it is read on return.
            using (StringWriter stringWriter = new StringWriter(stringBuild))
            using (JsonWriter writer = new JsonTextWriter(stringWriter))
            {
                // No indentation or line breaks, so the whole config is one line of JSON.
                writer.Formatting = Formatting.None;
                writer.WriteStartObject();

                // write email subject
                writer.WritePropertyName("Subject");
                writer.WriteValue(GetEmailSubjectValue(account));

                // write email from address, name, replyTo and replyTo name
                writer.WritePropertyName("FromAddress");
                // Sender and reply-to values may hold token strings, so each is resolved before it
                // is written.
                writer.WriteValue(CheckForTokenStringAndReturnValue(_EmailTemplate.email_from_address__v));
                writer.WritePropertyName("FromName");
                writer.WriteValue(CheckForTokenStringAndReturnValue(_EmailTemplate.email_from_name__v));
                writer.WritePropertyName("ReplyTo");
                writer.WriteValue(CheckForTokenStringAndReturnValue(_EmailTemplate.email_replyto_address__v));
                writer.WritePropertyName("ReplyToName");
                writer.WriteValue(CheckForTokenStringAndReturnValue(_EmailTemplate.email_replyto_name__v));

                writer.WritePropertyName("test_mode");
                // Written as the strings "True" or "False", not JSON booleans. Test mode is on
                // whenever a test address is set.
                writer.WriteValue(string.IsNullOrEmpty(getTestEmailAddress()) ? "False" : "True");

                if (account != null)
                {
                    writer.WritePropertyName("default_consent");
                    // The opt type "never__v" is passed through unchanged. Any other account gets
                    // explicit or implicit depending on its opt-in check.
                    if (account.approved_email_opt_type__v == "never__v")
                    {
                        writer.WriteValue("never__v");
                    }
                    else
                    {
                        writer.WriteValue(EmailValidation.IsExplictOptin(account) ? "explicit__v" : "implicit__v");
                    }

                    writer.WritePropertyName("consent_level");

                    // Starts from the account's mode. A non-product account can still be switched
                    // to product mode below.
                    bool isproductMode = ApprovedEmailUtils.IsProductMode(account);

                    if (!isproductMode)
                    {
                        // don't write content_type__v because content type no exist.
                        MContentType contentType = null;

                        if (_metadataProvider.GetDescribeObjectResult("content_type__v") != null)
                        {
                            contentType = DataServiceUtils.GetObjectFromId("content_type__v", _EmailTemplate.content_type__v) as MContentType;
                        }

                        // Example: a non-product account whose template content type id does not
                        // resolve to an MContentType still reports product__v. The same happens
                        // when content_type__v is not described in the metadata at all.
                        if (contentType == null)
                        {
                            isproductMode = true;
                        }
                    }

                    writer.WriteValue(isproductMode ? "product__v" : "content_type__v");

                }

                if (IsBccEnabled)
                {
                    // Called before BCCAddresses is read, so whatever it updates for this account
                    // is included in the combined list.
                    UpdateBccTokenInfo(account);

                    // Admin addresses come first, followed by the entries in BCCAddresses.
                    List<VMBccInfo> allBccAddresses = _BCCAdminAddresses.ToList();
                    allBccAddresses.AddRange(BCCAddresses);

                    string allBccAddressesStr = string.Join(",", allBccAddresses.Select(a => a.DisplayInfo?.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase));

                    // The Bcc property is left out entirely when nothing remains after filtering.
                    if (allBccAddressesStr.Length > 0)
                    {
                        writer.WritePropertyName("Bcc");
                        writer.WriteValue(allBccAddressesStr.ToString());
                    }
                }

                // The template's own domain wins. An empty one falls back to the approved email
                // settings value, and both paths write the same EmailDomain key after token
                // resolution.
                if (string.IsNullOrEmpty(_EmailTemplate.email_domain__v))
                {
                    string emailDomain = TortenexSettings.GetSetting("approved_email_domain__v", "approved_email_settings__v");
                    writer.WritePropertyName("EmailDomain");
                    writer.WriteValue(CheckForTokenStringAndReturnValue(emailDomain));
                }
                else
                {
                    writer.WritePropertyName("EmailDomain");
                    writer.WriteValue(CheckForTokenStringAndReturnValue(_EmailTemplate.email_domain__v));
                }

                // A set, so a token found both in the template and in the unsubscribe link
                // produces one pass of the loop below, not two.
                HashSet<string> configTokensToProcess = new HashSet<string>();
                configTokensToProcess.UnionWith(_UsedTokens);   //Tokens that will be included on all emails

                // addUnSubscribeUrl decides whether oneClickUnsubscribeURL is written near the
                // end. unsubscribeUrl keeps the resolved link for that step and may stay null or
                // empty.
                bool addUnSubscribeUrl = false;
                string unsubscribeUrl = null;
                // unsubscribe commands will be injected by API automatically    
                if (account != null
                    && _EmailTemplate.events_management_subtype__v != "registration_confirmation__v"
                    && _EmailTemplate.events_management_subtype__v != "registration_rejection__v"
                    && EmailValidation.ShouldCheckConsent(_EmailTemplate, effectiveEntryPoint))
                {
                    // Reached only with an account, a template subtype that is neither
                    // registration confirmation nor rejection, and a consent check required for
                    // the effective entry point.
                    addUnSubscribeUrl = true;
                    unsubscribeUrl = GetUnsubscribeLink(account);
                    // unsubscribe url exists 
                    if (!string.IsNullOrEmpty(unsubscribeUrl))
                    {
                        // Each match's Command group holds the name of a command embedded in the
                        // link.
                        MatchCollection matches = _commandParser.Matches(unsubscribeUrl);
                        for (int i = 0; i < matches.Count; i++)
                        {
                            // Only tokens that pass the whitelist check join the set, so the loop
                            // below writes a value for them just like template tokens.
                            string token = matches[i].Groups["Command"].Value;
                            // white list
                            if (!string.IsNullOrEmpty(token) && IsValidUnSubscribeToken(token, account))
                            {
                                // add token to current list for generating corresponding json entry only when this token doesn't exist
                                configTokensToProcess.Add(token);
                            }
                        }
                    }
                }

                // Special token names are tested in order. The ones compared with string.Compare
                // ignore case, while the join URL and dial-in names must match exactly. Any other
                // token falls through to a single GetTokenText entry.
                foreach (string token in configTokensToProcess)
                {
                    if (string.Compare(token, "CustomText", true) == 0)
                    {
                        List<(CustomInputType, string)> customInputList = null;
                        // Custom input is keyed by template id. With no entry for the current
                        // template, no customTextArray property is written.
                        _customInputData.TryGetValue(TemplateId, out customInputList);
                        if (customInputList != null)
                        {
                            writer.WritePropertyName("customTextArray");
                            writer.WriteStartArray();
                            for (int i = 0; i < customInputList.Count; i++)
                            {
                                // Plain and rich custom inputs share one list. Rich edit indexes
                                // are skipped here and written by the CustomRichText branch, and
                                // embedded tokens in each plain value are rewritten by
                                // replaceEmbeddedTokensForSave.
                                if (!_addRichEdit.IsRichEditToken(i))
                                {
                                    writer.WriteValue(_embeddedTokenRegex.Replace(customInputList[i].Item2, new MatchEvaluator(replaceEmbeddedTokensForSave)));
                                }
                            }
                            writer.WriteEndArray();
                        }
                    }
                    else if (string.Compare(token, "CustomRichText", true) == 0)
                    {
                        List<(CustomInputType, string)> customInputList = null;
                        _customInputData.TryGetValue(TemplateId, out customInputList);
                        if (customInputList != null)
                        {
                            writer.WritePropertyName("customRichTextArray");
                            writer.WriteStartArray();
                            for (int i = 0; i < customInputList.Count; i++)
                            {
                                // Only non-empty rich edit entries are written, so the array can
                                // be shorter than the input list.
                                if (_addRichEdit.IsRichEditToken(i) && !string.IsNullOrEmpty(customInputList[i].Item2))
                                {
                                    writer.WriteValue(customInputList[i].Item2);
                                }
                            }
                            writer.WriteEndArray();
                        }
                    }
                    else if (string.Compare(token, "addToCalendar", true) == 0)
                    {
                        // Starts from the module's record id, which the two meeting cases below
                        // may replace for a saved email.
                        string entryPointSobjId = _entryPointModule.SObjId;
                        if (_entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Email)
                        {
                            // A Saved Email that may need a specific entry-point
                            // We need the initial call data for event management, and the specific call information for meetings
                            // so resolve the Call2 depending on the type of meeting
                            if (effectiveEntryPoint == ApprovedEmailEntryPoint.MSTeams)
                            {
                                entryPointSobjId = ResolveEntryPointSobjId("call2__v", "microsoft_teams_meeting_invite__v");
                            }
                            else if (effectiveEntryPoint == ApprovedEmailEntryPoint.RemoteMeeting)
                            {
                                entryPointSobjId = ResolveEntryPointSobjId("call2__v", "remote_meeting__v");
                            }
                        }                                              

                        // Remote meeting: calendar fields come from the call and its remote
                        // meeting reference, using iCalendar-style names (UID, SUMMARY, DTSTART,
                        // DTEND, SEQUENCE, LOCATION, DESCRIPTION, VALARM). A call that does not
                        // load writes none of them.
                        if (effectiveEntryPoint == ApprovedEmailEntryPoint.RemoteMeeting)
                        {
                            MCall call = DataServiceUtils.GetObjectFromId("call2__v", entryPointSobjId) as MCall;
                            if (call != null)
                            {
                                // Prefers the remote meeting's mobile id and falls back to its
                                // server id when that is empty.
                                string calendarId = WalkReferencePath(call, new[] { "remote_meeting__vr", "mobile_id__v" });
                                if (string.IsNullOrEmpty(calendarId))
                                {
                                    calendarId = WalkReferencePath(call, new[] { "remote_meeting__vr", "id" });
                                }

                                IAuthProvider authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
                                writer.WritePropertyName("UID");
                                // String concatenation turns a null on either side into an empty
                                // string. For example, a missing vault gives "abc@".
                                writer.WriteValue(calendarId + "@" + authProvider.Vault?.Id);

                                if (_entryPointModule != null)
                                {
                                    writer.WritePropertyName("addToCalendar");
                                    // Uses the record type name for the effective entry point, so
                                    // a saved email reopened as a remote meeting reports the
                                    // meeting type rather than Email.
                                    writer.WriteValue(ApprovedEmailUtils.GetSendEmailRecordTypeName(effectiveEntryPoint));
                                }

                                
                                // Get the Meeting name from the remote meeting (call.remote_meeting__vr.meeting_name__v)
                                // Start: call.call_datetime__v
                                // End: call.call_datetime__v + call.duration__v
                                string name = WalkReferencePath(call, new[] { "remote_meeting__vr", "meeting_name__v" });
                                writer.WritePropertyName("SUMMARY");
                                writer.WriteValue(name);

                                // DTSTART and DTEND are both left out when the call has no date
                                // time.
                                if (call.call_datetime__v.HasValue)
                                {
                                    writer.WritePropertyName("DTSTART");
                                    writer.WriteValue(LocalizationUtils.convertSourceDatetimeToDBString(call.call_datetime__v.Value));

                                    // With a missing duration value, we assume 30 minutes
                                    long duration = call.duration__v.GetValueOrDefault(30);
                                    // Example: a call at 09:00 with no duration ends at 09:30, and
                                    // with a duration of 45 it ends at 09:45. Both ends go through
                                    // the same database-string conversion.
                                    DateTime callEnd = call.call_datetime__v.Value.AddMinutes(duration);

                                    writer.WritePropertyName("DTEND");
                                    writer.WriteValue(LocalizationUtils.convertSourceDatetimeToDBString(callEnd));
                                }

                                writer.WritePropertyName("SEQUENCE");
                                // The current Unix time in seconds, so a config built later
                                // normally carries a larger sequence number than an earlier one.
                                writer.WriteValue(DateTimeOffset.UtcNow.ToUnixTimeSeconds());

                                // Location: cobrowse_url_participant__v
                                MCall fullCall = getMCallFromAccount(account);
                                // The location comes from a call looked up through the account,
                                // not from the call loaded above. It is written as null when that
                                // lookup finds nothing.
                                writer.WritePropertyName("LOCATION");
                                writer.WriteValue(fullCall?.cobrowse_url_participant__v);

                                // Built from the same token set the loop is walking, and written
                                // only when it is non-empty.
                                string description = BuildDescription(configTokensToProcess, account);
                                if (!string.IsNullOrEmpty(description))
                                {
                                    writer.WritePropertyName("DESCRIPTION");
                                    writer.WriteValue(description);    
                                }

                                writer.WritePropertyName("VALARM");
                                // An ISO 8601 duration meaning a reminder ten minutes before the
                                // start.
                                writer.WriteValue("-PT10M");

                                // Get the remote meeting VM. 
                                VMCallReport callReport = _entryPointModule?.Param1 as VMCallReport;
                                // Timestamps come from the live call report's remote meeting when
                                // the module carries one. Otherwise they are copied from
                                // ExistingConfig, so a reopened config keeps its earlier CREATED
                                // and LAST-MODIFIED values.
                                if (callReport != null && callReport.RemoteMeetingVM != null)
                                {
                                    writer.WritePropertyName("LAST-MODIFIED");
                                    writer.WriteValue(LocalizationUtils.convertSourceDatetimeToDBString(callReport.RemoteMeetingVM.RemoteMeeting.modified_date__v));
                                    
                                    writer.WritePropertyName("CREATED");
                                    writer.WriteValue(LocalizationUtils.convertSourceDatetimeToDBString(callReport.RemoteMeetingVM.RemoteMeeting.created_date__v));
                                }
                                else if (ExistingConfig != null)
                                {
                                    if (ExistingConfig.TryGetValue("LAST-MODIFIED", out JToken lastModified) && lastModified != null)
                                    {
                                        writer.WritePropertyName("LAST-MODIFIED");
                                        // Copies the stored token as it is, keeping its JSON type
                                        // instead of converting it again.
                                        writer.WriteToken(lastModified.CreateReader());
                                    }
                                    if (ExistingConfig.TryGetValue("CREATED", out JToken created) && created != null)
                                    {
                                        writer.WritePropertyName("CREATED");
                                        writer.WriteToken(created.CreateReader());
                                    }
                                }
                            }
                        }
                        else if (effectiveEntryPoint == ApprovedEmailEntryPoint.MSTeams)
                        {
                            // Teams meeting: same shape as the remote meeting branch, but it reads
                            // the Teams meeting reference. The meeting link is used as both
                            // DESCRIPTION and LOCATION, and no description is built from tokens.
                            MCall call2 = DataServiceUtils.GetObjectFromId("call2__v", entryPointSobjId) as MCall;
                            if (call2 != null)
                            {
                                // Mobile id first, then the server id when the mobile id is empty,
                                // as in the remote meeting branch.
                                string calendarId = WalkReferencePath(call2, new[] { "ms_teams_remote_meeting__vr", "mobile_id__v" });
                                if (string.IsNullOrEmpty(calendarId))
                                {
                                    calendarId = WalkReferencePath(call2, new[] { "ms_teams_remote_meeting__vr", "id" });
                                }

                                IAuthProvider authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
                                writer.WritePropertyName("UID");
                                writer.WriteValue(calendarId + "@" + authProvider.Vault?.Id);

                                if (_entryPointModule != null)
                                {
                                    writer.WritePropertyName("addToCalendar");
                                    writer.WriteValue(ApprovedEmailUtils.GetSendEmailRecordTypeName(effectiveEntryPoint));
                                }

                                
                                // Get the Meeting name from the remote meeting (call2.ms_teams_remote_meeting__vr.meeting_name__v) 
                                // URL: call2.ms_teams_remote_meeting__vr.ms_teams_meeting_link__v
                                // Start: call2.call_datetime__v
                                // End: call2.call_datetime__v + call.duration__v

                                 string name = WalkReferencePath(call2, new[] { "ms_teams_remote_meeting__vr", "meeting_name__v" });
                                writer.WritePropertyName("SUMMARY");
                                writer.WriteValue(name);
                                
                                if (call2.call_datetime__v.HasValue)
                                {
                                    writer.WritePropertyName("DTSTART");
                                    writer.WriteValue(LocalizationUtils.convertSourceDatetimeToDBString(call2.call_datetime__v.Value));

                                    // With a missing duration value, we assume 30 minutes
                                    long duration = call2.duration__v.GetValueOrDefault(30);
                                    // Same 30-minute default when the duration is missing. For
                                    // example, 14:00 with no duration ends at 14:30.
                                    DateTime callEnd = call2.call_datetime__v.Value.AddMinutes(duration);

                                    writer.WritePropertyName("DTEND");
                                    writer.WriteValue(LocalizationUtils.convertSourceDatetimeToDBString(callEnd));
                                }

                                // A missing link is written as null for both DESCRIPTION and
                                // LOCATION.
                                string url = WalkReferencePath(call2, new[] { "ms_teams_remote_meeting__vr", "ms_teams_meeting_link__v" });
                                writer.WritePropertyName("DESCRIPTION");
                                writer.WriteValue(url);
                                writer.WritePropertyName("LOCATION");
                                writer.WriteValue(url);

                                writer.WritePropertyName("SEQUENCE");
                                // Unix seconds again, so repeated builds of a Teams invite also
                                // get increasing sequence values.
                                writer.WriteValue(DateTimeOffset.UtcNow.ToUnixTimeSeconds());

                                writer.WritePropertyName("VALARM");
                                writer.WriteValue("-PT10M");

                                // Get the remote meeting VM. 
                                VMCallReport callReport = _entryPointModule?.Param1 as VMCallReport;
                                // Live remote meeting timestamps are preferred here too, with
                                // ExistingConfig as the fallback.
                                if (callReport != null && callReport.RemoteMeetingVM != null)
                                {

                                    writer.WritePropertyName("LAST-MODIFIED");
                                    writer.WriteValue(LocalizationUtils.convertSourceDatetimeToDBString(callReport.RemoteMeetingVM.RemoteMeeting.modified_date__v));
                                    
                                    writer.WritePropertyName("CREATED");
                                    writer.WriteValue(LocalizationUtils.convertSourceDatetimeToDBString(callReport.RemoteMeetingVM.RemoteMeeting.created_date__v));
                                }
                                else if (ExistingConfig != null)
                                {
                                    if (ExistingConfig.TryGetValue("LAST-MODIFIED", out JToken lastModified) && lastModified != null)
                                    {
                                        writer.WritePropertyName("LAST-MODIFIED");
                                        writer.WriteToken(lastModified.CreateReader());
                                    }
                                    if (ExistingConfig.TryGetValue("CREATED", out JToken created) && created != null)
                                    {
                                        writer.WritePropertyName("CREATED");
                                        writer.WriteToken(created.CreateReader());
                                    }
                                }
                            }
                        }

                        // Event management templates add medical event fields whatever meeting
                        // branch ran above. The event is looked up by the module's own record id,
                        // not the resolved call id.
                        if (AllowMedicalEventTokens()) // only for event management email templates
                        {
                            MMedicalEvent medicalEvent = null;
                            medicalEvent = DataServiceUtils.GetObjectFromId("medical_event__v", _entryPointModule?.SObjId) as MMedicalEvent;
                            if (medicalEvent != null)
                            {
                                // add medical event tokens
                                if (!_UsedTokens.Contains("medical_event__v.id"))
                                {
                                    // Each medical event field is skipped when the template
                                    // already uses that token. The loop handles tokens in
                                    // _UsedTokens in their own pass, so writing them here as well
                                    // would repeat the property.
                                    writer.WritePropertyName("medical_event__v.id");
                                    // Prefers the mobile id and falls back to the server id when
                                    // the mobile id is empty.
                                    writer.WriteValue(string.IsNullOrEmpty(medicalEvent.mobile_id__v) ? medicalEvent.id : medicalEvent.mobile_id__v);
                                }

                                writer.WritePropertyName("OrgId");
                                writer.WriteValue(_metadataProvider.GetUserInfo().organizationId);

                                if (_entryPointModule != null)
                                {
                                    writer.WritePropertyName("addToCalendar");
                                    writer.WriteValue(ApprovedEmailUtils.GetSendEmailRecordTypeName(_entryPointModule.EntryPoint));
                                }

                                if (!_UsedTokens.Contains("medical_event__v.start_time__v"))
                                {
                                    writer.WritePropertyName("medical_event__v.start_time__v");
                                    // A time value wins when present. Otherwise the date is
                                    // written, which may itself be null.
                                    writer.WriteValue(medicalEvent.start_time__v.HasValue ? medicalEvent.start_time__v : medicalEvent.start_date__v);
                                }

                                if (!_UsedTokens.Contains("medical_event__v.end_time__v"))
                                {
                                    writer.WritePropertyName("medical_event__v.end_time__v");
                                    writer.WriteValue(medicalEvent.end_time__v.HasValue ? medicalEvent.end_time__v : medicalEvent.end_date__v);
                                }

                                if (!_UsedTokens.Contains("medical_event__v.Name"))
                                {
                                    writer.WritePropertyName("medical_event__v.Name");
                                    writer.WriteValue(medicalEvent.name__v);
                                }
                                if (!_UsedTokens.Contains("medical_event__v.location__v"))
                                {
                                    writer.WritePropertyName("medical_event__v.location__v");
                                    writer.WriteValue(medicalEvent.location__v);
                                }
                            }
                        }
                    }
                    else if (string.Compare(token, ConfigKeyCustomContent, true) == 0)
                    {
                        // The main HTML, the template fragment HTML and all selected email
                        // fragments are resolved separately. Each result is written under its own
                        // key only when it is not null.
                        string result = await ResolveCustomContentValuesAsync(new string[] { _html }, account);
                        if (result != null)
                        {
                            writer.WritePropertyName(ConfigKeyCustomContent);
                            writer.WriteValue(result);
                        }
                        string templateFragmentHTML = await GetTemplateFragmentHtmlAsync();
                        string templateFragmentResult = await ResolveCustomContentValuesAsync(new string[] { templateFragmentHTML }, account);
                        if (templateFragmentResult != null)
                        {
                            writer.WritePropertyName(ConfigKeyCustomContentTemplateFragment);
                            writer.WriteValue(templateFragmentResult);
                        }

                        // All selected fragments are resolved in one call and produce a single
                        // combined value.
                        string emailFragmentResult = await ResolveCustomContentValuesAsync(_SelectedFragments.Select(f => f.EmailFragmentHTML), account);
                        if (emailFragmentResult != null)
                        {
                            writer.WritePropertyName(ConfigKeyCustomContentEmailFragments);
                            writer.WriteValue(emailFragmentResult);
                        }
                    }
                    else if (string.Compare(token, "timeZone", true) == 0)
                    {
                        // Written under the token's spelling as it appears in the set, with the
                        // short time zone name.
                        writer.WritePropertyName(token);
                        writer.WriteValue(TimeZoneShortName);
                    }
                    else if (_dateFmtDictionary.ContainsKey(token))
                    {
                        // Date format tokens get one entry per language recorded for them. An
                        // empty language gives the bare name, and others add the language in
                        // parentheses, so languages "" and "fr" for token T give "T" and "T(fr)".
                        foreach (string language in _dateFmtDictionary[token])
                        {
                            if (string.IsNullOrEmpty(language))
                            {
                                writer.WritePropertyName(token);
                            }
                            else
                            {
                                writer.WritePropertyName(token + "(" + language + ")");
                            }
                            writer.WriteValue(GetTokenText(token, account, language));
                        }
                    }
                    else if (token == "insertEngageAndZoomJoinURL")
                    {
                        // Same per-language pattern, but with square brackets, for example
                        // insertEngageAndZoomJoinURL[de].
                        foreach (string language in _urlLanguages)
                        {
                            if (string.IsNullOrEmpty(language))
                            {
                                writer.WritePropertyName(token);
                            }
                            else
                            {
                                writer.WritePropertyName(token + "[" + language + "]");
                            }
                            writer.WriteValue(GetTokenText(token, account, language));
                        }
                    }
                    else if (token == "insertZoomDialInNumbers")
                    {
                        // Dial-in numbers use their own language list with the same bracket naming
                        // as the join URL.
                        foreach (string language in _phoneLanguages)
                        {
                            if (string.IsNullOrEmpty(language))
                            {
                                writer.WritePropertyName(token);
                            }
                            else
                            {
                                writer.WritePropertyName(token + "[" + language + "]");
                            }
                            writer.WriteValue(GetTokenText(token, account, language));
                        }
                    }
                    else
                    {
                        // Every other token is written once under its own name, with its text
                        // resolved for the account and no language.
                        writer.WritePropertyName(token);
                        writer.WriteValue(GetTokenText(token, account));
                    }
                }

                // Always written. It is "NoFLS" when the template sets that flag, and otherwise
                // the template's value, with null becoming an empty string.
                writer.WritePropertyName("check_consent");
                if (_EmailTemplate.IsCheckConsent_NoFLS)
                {
                    writer.WriteValue("NoFLS");
                }
                else
                {
                    writer.WriteValue(string.IsNullOrEmpty(_EmailTemplate.check_consent__v) ? string.Empty : _EmailTemplate.check_consent__v);
                }

                // Present only when the consent branch above chose to add a link. With no resolved
                // link, the placeholder command text is written instead.
                if (addUnSubscribeUrl)
                {
                    writer.WritePropertyName("oneClickUnsubscribeURL");

                    if (string.IsNullOrEmpty(unsubscribeUrl))
                    {
                        writer.WriteValue("{{generateOneClickUnsubscribeURL}}");

                    }
                    else
                    {
                        writer.WriteValue(unsubscribeUrl);
                    }
                }

                // The CLM block is written only when at least one CLM presentation fragment
                // exists. Every list value in it is joined with ";;".
                List<EmailClmPresentationFragmentSummary> clmPresFragments = ClmLinksFragments.ToList();
                if (clmPresFragments != null && clmPresFragments.Count > 0)
                {
                    writer.WritePropertyName(PresentationIdsConfigKey);
                    writer.WriteValue(string.Join(";;", clmPresFragments.Select(x => x.Id)));

                    writer.WritePropertyName(MixedFragmentIdsConfigKey);
                    // Lists the ids of every selected fragment, not only the CLM ones.
                    writer.WriteValue(string.Join(";;", _SelectedFragments.Select(x => x.Id)));

                    // Renders each CLM fragment to row HTML. The flag picks preview or non-preview
                    // URLs, and only the non-preview form is written here.
                    List<string> buildHrefs(bool usePreviewUrl)
                        {
                            List<string> clmLinks = new List<string>();
                            foreach (var clmPresLink in clmPresFragments)
                            {
                                clmLinks.Add(BuildClmLinkHtml(clmPresLink, usePreviewUrl));
                            }

                            return clmLinks;
                        }

                        writer.WritePropertyName(ClmWebLinksConfigKey);
                        // Rows come in the same order as the presentation ids written above.
                        writer.WriteValue(string.Join(";;", buildHrefs(false)));

                        // Build PreProcessData
                        Dictionary<string, Dictionary<string, object>> preProcessData = new Dictionary<string, Dictionary<string, object>>();
                        // Keyed by fragment id. TryAdd keeps the first entry if two fragments
                        // share an id.
                        foreach (EmailClmPresentationFragmentSummary clmPresLink in clmPresFragments)
                        {
                            Dictionary<string, object> preProcessObject = new Dictionary<string, object>();

                            // Add the fragment name
                            preProcessObject.TryAdd("name", clmPresLink.FragmentName);

                            // Add the chosen ISI/PI footer
                            if (clmPresLink.ShortLinkInfo?.SelectedIsiPiFooter is { ISI: not null, PI: not null })
                            {
                                // The footer is flagged and both message ids are recorded only
                                // when both the ISI and PI selections are present. Otherwise
                                // includeFooter is false.
                                preProcessObject.TryAdd("includeFooter", true);
                                preProcessObject.TryAdd("isiTortenexMessage", clmPresLink.ShortLinkInfo.SelectedIsiPiFooter.ISI.id);
                                preProcessObject.TryAdd("piTortenexMessage", clmPresLink.ShortLinkInfo.SelectedIsiPiFooter.PI.id);
                            }
                            else
                            {
                                preProcessObject.TryAdd("includeFooter", false);
                            }

                            preProcessData.TryAdd(clmPresLink.Id, preProcessObject);
                        }

                        // Preprocess Data
                        writer.WritePropertyName(PreprocessDataConfigKey);

                        // Serializes the nested dictionary straight into the same writer as the
                        // value of the preprocess key.
                        JsonSerializer ser = new JsonSerializer();
                        ser.Serialize(writer, preProcessData);
                }

                writer.WriteEndObject();
            }
            return stringBuild.ToString();
        }

        /// <summary>
        /// Builds one table row with an icon cell and a link named after the fragment. The URL
        /// comes from the short link info for preview or non-preview use. Footer rows are added
        /// only when a footer with both ISI and PI is selected and the short link info also holds
        /// both ISI and PI links.
        /// </summary>
        private string BuildClmLinkHtml(EmailClmPresentationFragmentSummary clmPresLink, bool usePreviewUrl)
        {
            string clmLinkUrl = GetClmLinkUrl(clmPresLink.ShortLinkInfo, usePreviewUrl);
            string fragmentName = clmPresLink.FragmentName;
            string footerStuff = string.Empty;
            // Footer link text comes from the selected footer, while the link targets come from
            // the short link's own ISI and PI entries.
            if (clmPresLink.ShortLinkInfo?.SelectedIsiPiFooter is { ISI: not null, PI: not null } footerInfo)
            {
                if (clmPresLink.ShortLinkInfo?.ISI is { } isiLink
                    && clmPresLink.ShortLinkInfo?.PI is { } piLink)
                {
                    string isiLinkUrl = GetIsiPiLinkUrl(isiLink, usePreviewUrl);
                    string isiLinkName = footerInfo.ISI.text__v;
                    string piLinkUrl = GetIsiPiLinkUrl(piLink, usePreviewUrl);
                    string piLinkName = footerInfo.PI.text__v;

                    // Each footer adds two rows with an empty first cell, so the ISI and PI links
                    // sit under the fragment link column.
                    footerStuff = $"""
                    <tr>
                        <td></td>
                        <td style="vertical-align:middle;border:none;padding:8px;"
                            class="file-name">
                            <a style="color:#007AFF;text-decoration-line:none;font-style:normal;font-weight:normal;font-size:13px;line-height:17px;"
                               href="{isiLinkUrl}">
                                {isiLinkName}
                            </a>
                        </td>
                    </tr>
                    <tr>
                        <td></td>
                        <td style="vertical-align:middle;border:none;padding:8px;"
                            class="file-name">
                            <a style="color:#007AFF;text-decoration-line:none;font-style:normal;font-weight:normal;font-size:13px;line-height:17px;"
                               href="{piLinkUrl}">
                                {piLinkName}
                            </a>
                        </td>
                    </tr>
                    """;
                }
            }
            // Raw string literal: the indentation before the closing quotes is removed from every
            // line, and footerStuff is empty when no footer applies.
            return $"""
                <tr>
                <td style="border:1px solid #ccc;border-radius:6px;background:white;padding:12px;margin-bottom:16px;" colspan="100">
                <table style="width: 100%; table-layout: fixed;"> 
                    <tr>
                        <td style="width:40px;vertical-align:middle;border:none;padding:8px;"
                            class="file-type-icon">
                            <img src="data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAACgAAAAvCAYAAACR+4jVAAAACXBIWXMAAA7DAAAOwwHHb6hkAAAAGXRFWHRTb2Z0d2FyZQB3d3cuaW5rc2NhcGUub3Jnm+48GgAAAmtJREFUWIXtlz9v00AYh39+z7HjpOe0dpCoFCnZOlWq2MOChAQSC2Io7CAkBvopKFIXhJj4AgyM9M/KhJiASGwkUlw1bSLUNvJFpE2cvExIURtalzqJgTyj/Z7u8d3P79kaM6NcLpuGYTwVQjw0DKNARDoihpn7/X6/3m633wghnuVyuYMw47RKpZIxTfO9bWeWkslk1F6n6PUCNJvN70dHRzcLhcKX8+qJiJ47jjsWOQAQQofrZq+k0+mPnufdPq+eLCv1QNcj39FzmZ2dM6W01z3Pe3JWHRlGQo5L6iRSSs1xnFc7OzsvAdCwGm1//4ClnJgjAKDT6aDZPNwionvz8/M/Bu8NtR43hmHAdbO3mPlTrVbLDd6LhSAACCHgutkFIcTnarW69Ot6bAQBgIjgOG42lUp/2N7evgHEJIPDUMrv+r5/PVYrOIiUdkLX9RexFQQAy7KuxVpQ0ygRa0EgZm/xMKaCl2UqeFlCfwgqpaCUimRSKSXCnl6hBTc21tFut/9YahDLsrC8fD9UbeizeBIrqJQKv4IX2ZYoiTSDo3iISDN4kWyFJdIMRr2C/1YGfd9Hq9WKZNKZmRnYth2qNrTg5ubGtA8Om/P/yuBFshWWSDM47YPjnDws0z44jGkfHCex/2n6GwR50g5nwKBuN4imd4yATqerqNGob/V6waRdThEEAfb2dt+JZDL5dXFx8Y5lpTJE8Yjk8fExGo36t7W1tUcaAFEsFhdWV1cf5/P5u6ZpXiUicXIQM4N55HkNWq3Wrud5b1dWVl6XSqWyxszQNI0AzAGQABIAtFGb/AYG0AGgABwyM/8EUX0aLdkhrVMAAAAASUVORK5CYII="
                                 alt="Document Icon"
                                 style="width:32px;height:auto;display:block;"
                                 tortenex-marker="[AE_IMAGE]generic_text">
                        </td>
                        <td style="vertical-align:middle;border:none;padding:8px;"
                            class="file-name">
                            <a style="color:#007AFF;text-decoration-line:none;font-style:normal;font-weight:bold;font-size:14px;line-height:17px;"
                               href="{clmLinkUrl}">
                                {fragmentName}
                            </a>
                        </td>
                    </tr>
                    {footerStuff}
                </table>
                </td>
                </tr>
                """;
        }
    }
}
