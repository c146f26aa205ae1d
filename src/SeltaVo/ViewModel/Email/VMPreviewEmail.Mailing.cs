/*
 * Turns the email preview into saved sent_email__v records and keeps the WebView2 preview current.
 * PreviewClickedAction either hands off to SaveSentEmailAsync for an edited email, or builds one
 * candidate record per EmailList entry from the template, recipient, BCC list, schedule and
 * entry-point module. It then runs the object's validation rules, saves the records that pass in
 * one batch, triggers auto-send sync and raises EmailSaveCompleted.
 * ResolveCustomContentAttachmentAsync reads a small text attachment field as a string. UpdateHtml
 * must be called twice on a new viewer: the first call only creates CoreWebView2, and a later call
 * renders the HTML.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Dispatching;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.Sync;
using SeltaVo.Validation;
using SeltaVo.View.Controls.Email;
using Tortenex.CrmDesktop.Universal;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Newtonsoft.Json.Linq;
using System.Linq;
using Tortenex.CrmDesktop.Common.Models.Services;
using System.Text.RegularExpressions;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        #region Mailing Logic

        /// <summary>
        /// Returns null when the BCC check fails, or when a non-draft send has required-field
        /// alerts; in both cases nothing is saved. Otherwise it returns a result comparing saved
        /// records with EmailList.Count.
        /// </summary>
        public async Task<SaveSentEmailResult> PreviewClickedAction(bool isDraft)
        {
            SaveSentEmailResult result;
            // An email already saved from the edit flow goes through SaveSentEmailAsync instead of
            // creating new records.
            if (IsEditSaved)
            {
                result = await SaveSentEmailAsync(isDraft);
            }
            else
            {
                ActivityLog.updateActionLog("Send Email", null, $"Creating {EmailList.Count} new emails from template {TemplateId}");
                // The command updates _isBccEmailValid, so it has to run before the flag is read
                // on the next line.
                CheckBccCommand.Execute(true);
                if (_isBccEmailValid)
                {
                    await TriggerToGetCtlsData();
                    string entryPointRecordType = null;

                    if (_entryPointModule != null)
                    {
                        // This stays null without an entry-point module, and CreateNewInstance
                        // then gets a null record type.
                        entryPointRecordType = ApprovedEmailUtils.GetSendEmailRecordType(_entryPointModule.EntryPoint);
                    }

                    var sentEmailList = new List<SObject>();
                    ProcessAdminBcc();
                    if (!isDraft)
                    {
                        foreach (var emailAccount in EmailList)
                        {
                            LoadEmailAlerts();
                        }

                        // Any alert blocks the whole batch, so no record is saved. Drafts skip
                        // this check.
                        if (RequiredFieldAlerts.Count > 0)
                        {
                            return null;
                        }
                    }

                    var dataService = DataServiceFactory.GetInstance();
                    dataService.ObjectName = "sent_email__v";
                    // Every field name in the sent_email__v metadata is selected; the HashSet
                    // drops duplicates.
                    var sentEmailSelectFields = new HashSet<string>();
                    sentEmailSelectFields.UnionWith(_metadataProvider
                        .GetObjectFields("sent_email__v")
                        .Select(x => x.Name));
                    dataService.SelectFields = sentEmailSelectFields;
                    var sentEmailValidationRules = RepoValidationRules.GetValidationRules("sent_email__v", string.Empty);
                    var allValidationErrorBlock = new EmailValidationErrorBlock();
                    // All records created by this one click share this group id.
                    string group_id = Guid.NewGuid().ToString();
                    foreach (var emailAccount in EmailList)
                    {
                        // When sending, accounts missing from _validEmailAccounts are skipped.
                        // Their alerts are collected for the error block. If none of their alerts
                        // has a type, the account is dropped without an error, yet it still counts
                        // in TotalCount.
                        if(!isDraft && !_validEmailAccounts.Contains(emailAccount.Account.id))
                        {
                            var draftError = new MELREZAMailValidationErrorInfo { AccountName = emailAccount.Account.formatted_name__v };
                            foreach (var emailError in emailAccount.DisplayAlerts.Union(_errorMessages).Where(x => x.EmailAlertType != EmailAlertType.None))
                            {
                                draftError.ValidationErrors.Add(emailError.AlertMessage);
                            }
                            if(draftError.ValidationErrors.Count > 0)
                                allValidationErrorBlock.Errors.Add(draftError);
                            continue;
                        }

                        MSentEmail sentEmail = SObjectBuilder.CreateNewInstance("sent_email__v", entryPointRecordType) as MSentEmail;
                        sentEmail.account__v = emailAccount.Account.id;

                        // A non-empty test address replaces both the recipient's chosen address
                        // and its source.
                        string testAddress = getTestEmailAddress();
                        sentEmail.account_email__v = string.IsNullOrEmpty(testAddress) ? emailAccount.SelectedEmail?.Email : testAddress;
                        sentEmail.email_source__v = string.IsNullOrEmpty(testAddress) ? emailAccount.SelectedEmail?.Source : getTestEmailSource();//email_source__v
                        sentEmail.activity_tracking_mode__v = getActivityString(entryPointRecordType, emailAccount.Account, emailAccount.SelectedEmail?.Email);
                        // A picklist selection stores the entry's Name. Any other selected object
                        // is stored as it is, keyed by the field name.
                        if (emailAccount.RSFvm != null)
                        {
                            foreach (var row in emailAccount.RSFvm.FieldsResponses)
                            {                                
                                if (row.Value.Cb.SelectedItem is PicklistEntry entry)
                                {                                    
                                    sentEmail.CustomFields[row.Key] = entry.Name;
                                }
                                else
                                {
                                    sentEmail.CustomFields[row.Key] = row.Value.Cb.SelectedItem;
                                }
                            }
                        }
                        sentEmail.approved_email_template__v = _EmailTemplate.id;

                        // When the template's from address matches _commandParser, its "Command"
                        // group is resolved for this account; otherwise the address is copied
                        // literally.
                        if (_commandParser.IsMatch(_EmailTemplate.email_from_address__v))
                        {
                            string command = _commandParser.Match(_EmailTemplate.email_from_address__v).Groups["Command"].Value;
                            sentEmail.sender_email__v = GetTokenText(command, emailAccount.Account);
                        }
                        else
                        {
                            sentEmail.sender_email__v = _EmailTemplate.email_from_address__v;
                        }

                        if (_SelectedFragments.Count > 0)
                        {
                            // Joins fragment ids with commas and no trailing comma. For example,
                            // ids A, B and C give "A,B,C".
                            string fragmentsIdsList = string.Empty;
                            for (int i = 0; i < _SelectedFragments.Count; i++)
                            {
                                fragmentsIdsList += _SelectedFragments[i].Id;

                                if (i != _SelectedFragments.Count - 1)
                                    fragmentsIdsList += ",";
                            }

                            sentEmail.email_fragments__v = fragmentsIdsList;
                        }

                        UpdateIncludesClmField(sentEmail);
                        UpdateAiAssistedEmailField(sentEmail);
                        await SetEmailConfigValuesAsync(sentEmail, emailAccount.Account);

                        sentEmail.subject__v = GetEmailSubjectValue(emailAccount.Account);
                        sentEmail.user_input_text__v = GetUserTextValues();//user_input_text__v
                        sentEmail.product__v = _EmailTemplate.product__v; //product__v
                        sentEmail.detail_group__v = _EmailTemplate.detail_group__v; //detail_group__v
                        sentEmail.content_type__v = _EmailTemplate.content_type__v; //content_type__v

                        sentEmail.last_device__v = "winmodern__v";  //last_device__v

                        // BCC entries with an empty DisplayInfo are left out. For example, "a@x",
                        // "" and "b@x" give "a@x,b@x".
                        if (IsUserBccEnabled)
                        {
                            StringBuilder sB = new StringBuilder();
                            foreach (VMBccInfo info in BCCAddresses)
                            {
                                //add only if the email address is valid and not deleted
                                if (!String.IsNullOrEmpty(info.DisplayInfo))
                                {
                                    var test = info.DisplayInfo;
                                    if (sB.Length > 0)
                                    {
                                        sB.Append(",");
                                    }

                                    sB.Append(info.DisplayInfo);
                                }
                            }
                            sentEmail.bcc__v = sB.ToString();
                        }

                        //set values to send email object
                        if (isDraft)
                        {
                            sentEmail.sent_email_status__v = "draft__v";
                        }
                        else
                        {
                            // Precedence is review first, then schedule. A record needing review
                            // is pending even when scheduled. Otherwise a time after DateTime.Now
                            // gives scheduled, and a past or null time gives saved.
                            bool isScheduled = this._ScheduledTime != null && this._ScheduledTime > System.DateTime.Now;
                            sentEmail.sent_email_status__v = this.RequiresReview ? "pending__v" : (isScheduled) ? "scheduled__v" : "saved__v";
                        }

                        sentEmail.email_group_id__v = group_id;
                        // Drafts never keep a scheduled send time, even if one was picked.
                        sentEmail.scheduled_send_datetime__v = isDraft ? null : _ScheduledTime;
                        sentEmail.capture_datetime__v = DateTime.UtcNow;

                        // _entryPointModule is checked for null here, like the other uses of it.
                        if (this._entryPointModule != null && EmailValidation.ShouldCheckConsent(_EmailTemplate, this._entryPointModule.EntryPoint))
                        {
                            sentEmail.mc_capture_datetime__v = this.GetMCCaptureDateTime(emailAccount);
                        }
                        // Set to true for every record, whether or not the consent branch above
                        // ran.
                        sentEmail.valid_consent_exists__v = true;

                        if (VMPreviewEmail.IsTerritoryAvailable())
                        {
                            // Only the first territory's name is used; an account with no
                            // territories leaves territory__v unset.
                            var terrs = RepoTerritory.GetAccountUserTerrs(emailAccount.Account.id, true);
                            if (terrs.Count > 0)
                            {
                                sentEmail.territory__v = terrs[0].Name;
                            }
                        }

                        if (ApprovedEmailUtils.IsKeyMessageEnabledForSentEmail)
                        {
                            AddKeyMessageToSentEmail(sentEmail);
                        }

                        // The module's pre-save hook sees each record on its own, in a one-item
                        // list, before validation runs.
                        if (_entryPointModule != null && _entryPointModule.SpecificPreSaveAction != null)
                        {
                            _entryPointModule.SpecificPreSaveAction(new List<SObject> { sentEmail }, dataService, null);
                        }

                        var emailAccountValidationErrorBlock = new MELREZAMailValidationErrorInfo { AccountName = emailAccount.Account.formatted_name__v };
                        // Every rule runs against the record and each non-empty message is kept.
                        // One failure is enough to keep the record out of the save list.
                        foreach (var rule in sentEmailValidationRules)
                        {
                            string errorMessage = ValidationHelpers.RunValidationRule(rule, sentEmail, null);
                            if (!string.IsNullOrEmpty(errorMessage))
                                emailAccountValidationErrorBlock.ValidationErrors.Add(errorMessage);
                        }

                        if (emailAccountValidationErrorBlock.ValidationErrors.Count > 0)
                        {
                            allValidationErrorBlock.Errors.Add(emailAccountValidationErrorBlock);
                            continue;
                        }

                        sentEmailList.Add(sentEmail);
                    }

                    // give our list to the VM list and save it
                    if (sentEmailList.Count > 0)
                    {
                        // All passing records are saved in one call. Only after that is sync
                        // triggered and the post-save hook given the whole list.
                        dataService.Save(sentEmailList);
                        // Without a module, or when the module allows queueing, the general
                        // auto-send runs; otherwise only the sent-email auto-send runs.
                        if (_entryPointModule == null || _entryPointModule.SafeToQueueAndSend)
                        {
                            RealTimeSyncUtils.TriggerAutoSend();
                        }
                        else
                        {
                            RealTimeSyncUtils.TriggerSentEmailAutoSend();
                        }

                        if (_entryPointModule != null && _entryPointModule.SpecificPostSaveAction != null)
                        {
                            _entryPointModule.SpecificPostSaveAction(sentEmailList, dataService, null);
                        }
                    }

                    // TotalCount counts every EmailList entry, including skipped and invalid ones.
                    // The gap between it and SuccessCount is what the error block explains.
                    var saveResult = new SaveSentEmailResult()
                    {
                        DocumentName = _EmailTemplate.name__v,
                        TotalCount = EmailList.Count,
                        SuccessCount = sentEmailList.Count,
                        ErrorBlock = allValidationErrorBlock,
                        ScheduledDate = ScheduledTime                        
                    };

                    // The result status for a non-draft is Scheduled only when a time is set and
                    // IsScheduledDateAvailable agrees. It is decided apart from the per-record
                    // comparison with DateTime.Now.
                    saveResult.Status = (!isDraft)
                        ? (_ScheduledTime != null && IsScheduledDateAvailable()) ? EmailRecordStatus.Scheduled : EmailRecordStatus.Sent
                        : EmailRecordStatus.Draft;

                    result = saveResult;
                    NotificationCoordinator.HandleSaveResult(result);
                    EmailSaveOperation saveOperation = EmailSaveOperation.Create;
                    // An existing SavedEmail means the batch replaces it, so listeners get
                    // RecreateFromUnscheduled rather than Create.
                    if (SavedEmail != null)
                    {
                        saveOperation = EmailSaveOperation.RecreateFromUnscheduled;
                    }
                    this.EmailSaveCompleted(this, new EmailSaveCompletedEventArgs(saveOperation));
                }
                else
                {
                    // Invalid BCC input ends the action with no records, no notification and no
                    // completion event.
                    return null;
                }
            }            
            return result;
        } 
        /// <summary>
        /// Only the first query result is used. It returns text only for a non-empty attachment
        /// recognised as text that is under the size limit. Every other case, including a thrown
        /// exception, gives null, with exceptions logged.
        /// </summary>
        private async Task<string> ResolveCustomContentAttachmentAsync(CustomContentToken query)
        {
            try
            {
                // A null or empty query is rejected here, so query is non-null in the catch block.
                if (query == null || query.Results == null || query.Results.Count == 0)
                    return null;

                string objectName = query.FromObject;
                string recordId = query.Results[0].id;
                string fieldName = query.SelectField;

                var attachmentService = ServiceLocator.Current
                    .GetInstance<IAttachmentFieldService>();

                // Asks for metadata of this single record and field only, then takes the first
                // entry.
                var metaList = await attachmentService.GetAttachmentFieldMetadata(
                    objectName,
                    new HashSet<string> { recordId },
                    new HashSet<string> { fieldName });

                var meta = metaList?.FirstOrDefault();
                if (meta == null)
                    return null;

                // Still bounce on >1.2MB, which is an actual runtime size concern
                // rather than a eligibility check.
                if (meta.FileName?.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) == true ||
                    meta.MimeType?.StartsWith("text/", StringComparison.OrdinalIgnoreCase) == true)
                {
                    // An unknown size is let through. For example, 1,199,999 bytes passes, while
                    // 1,200,000 returns null.
                    if (meta.FileSize != null && meta.FileSize >= 1200000)
                        return null;

                    byte[]? fileBytes = await attachmentService.DownloadAttachmentFieldAsByte(
                        objectName, recordId, fieldName);

                    if (fileBytes != null && fileBytes.Length > 0)
                        return Encoding.UTF8.GetString(fileBytes);
                }
            }
            catch (Exception e)
            {
                string reference = "";

                if (query.Results != null && query.Results.Count > 0)
                    reference = query.Results[0].id;

                Logger.WriteException(
                    $"ResolveCustomContentAttachmentAsync failed. Object: {query?.FromObject} Id: {reference} Field: {query?.SelectField}",
                    e);
            }

            return null;
        }

        public async Task UpdateHtml()
        {
            // The flag stops a second call from starting another initialisation while one is
            // awaited.
            if (_webviewer == null || _isWebViewInitializing)
                return;

            try
            {
                // The first call only creates CoreWebView2 and returns without navigating, so HTML
                // is rendered by a later call.
                if (_webviewer.CoreWebView2 == null)
                {
                    _isWebViewInitializing = true;
                    var webViewer = _webviewer;
                    var environment = await ServiceLocator.Current
                        .GetInstance<IWebView2Helper>()
                        .GetUserDataFolderAgnosticEnvironment();
                    await webViewer.EnsureCoreWebView2Async(environment);
                    _isWebViewInitializing = false;
                    return;
                }

                // Builds the HTML from the current state. GetHtml is called again below once
                // stored user text has been loaded.
                string html = await GetHtml(true);
                if (_pendingLoadUserTextValues)
                {
                    // The pending flag is cleared after loading, so stored user text is read into
                    // the view model only once. The second GetHtml then includes it.
                    LoadUserTextValues();
                    _pendingLoadUserTextValues = false;
                    html = await GetHtml(true);
                }

                // The flag is set before RunValidation so that validation sees any error span in
                // the rendered body.
                _bodyHasInvalidDateFormat = _errorSpanRegex.IsMatch(html);
                RunValidation();
                // The flag is reset before navigating so this navigation is not cancelled.
                _cancelWebViewNavigation = false;
                _webviewer.NavigateToString(html);
            }
            catch (Exception e)
            {
                Logger.WriteException("UpdateHTML", e);
            }
        }

        #endregion
    }
}
