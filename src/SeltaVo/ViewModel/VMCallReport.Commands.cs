/*
 * Supplies the call report's commands and its reactions to changes on the call record. Submit,
 * save and cancel first end the active call through the shared ICallModeVM, and they go on only
 * when that does not return Fail. Child call mode skips that step. The add commands build new
 * follow-up, expense and multi-expense rows and append them to the report's collections.
 * GetCommandNewParameters pre-fills child records created from the report. Call_PropertyChanged
 * turns field edits into validation and refreshes. An edit to call_datetime__v flows into
 * call_date__v, whose handling re-validates back-dating and then refreshes sample limits,
 * objectives and related sections.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Binding;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.MetadataLibrary;
using Tortenex.CrmDesktop.SeltaVoDesktop.Common.Communications.Network;
using Tortenex.CrmDesktop.SeltaVoDesktop.Common.Utilities;
using Tortenex.CrmDesktop.SeltaVoDesktop.Communications.Network;
using Tortenex.CrmDesktop.SeltaVoDesktop.Communications.Synchronization.Administration;
using Tortenex.CrmDesktop.SeltaVoDesktop.ViewModels.Base;
using Tortenex.CrmDesktop.SeltaVoDesktop.Views.Storage;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Applications.Services.Implementations;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Base.Modules.MCM;
using SeltaVo.CommonTypes;
using SeltaVo.Data;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Storage;
using SeltaVo.Sync;
using SeltaVo.UI;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Signatures;
using SeltaVo.ViewModel.Signatures.Remote;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, SeltaVo.ViewModel.Email.IEmailReceiptVM, SeltaVo.ViewModel.Call.ICallReportForRemoteMeeting, SeltaVo.ViewModel.Call.IModal, Tortenex.CrmDesktop.ValroNor.IHpcrVM
    {
        /// <summary>
        /// Built once and cached in _commandSwitchToMSTeams. Only a Primary answer to the prompt
        /// goes on. IsScheduling stays true while the call ends and the switch runs, and the
        /// finally block clears it even if either step throws.
        /// </summary>
        public ICommand CommandSwitchToMSTeams
        {
            get
            {
                return _commandSwitchToMSTeams ??= CreateAsyncCommand(async () =>
                {
                    var res = await PromptSwitchToMSTeamsAsync();
                    if (res == ContentDialogResult.Primary)
                    {
                        try
                        {
                            IsScheduling = true;
                            await Task.Delay(100); // allow IsScheduling update banner and button before waiting move/dismiss/submit

                            // Unlike save and cancel, the EndCall result is not checked here, so
                            // the switch runs even if ending the call fails.
                            await CommonServiceLocator.ServiceLocator.Current
                                .GetInstance<ICallModeVM>().EndCall();

                            await SwitchToMSTeamsAsync();
                        }
                        finally
                        {
                            IsScheduling = false;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// A person call with a pending async remote signature request cannot be submitted: an
        /// OK-only modal appears and nothing is saved. Otherwise the submit either saves at once or
        /// goes through the unmodified-date confirmation.
        /// </summary>
        protected override void SubmitAction()
        {
            if (IsPersonCall() &&
                Entity?.IsAsyncRemoteSignatureRequestPending == true)
            {
                OpenSingleButtonModal(VmCallAsyncSignatureRequestBanner.SignatureRequestActiveTitleLabel,
                    VmCallAsyncSignatureRequestBanner.SubmitActiveAlertTextLabel,
                    CommonMessageManager.OKMessage);
                return;
            }
            // Recorded before either path, so CommandName is Submit whether the save happens now
            // or later from the dialog callback.
            CommandName = KnownCommand.Submit;
            if (NeedConfirmation())
            {
                // If validation fails, no dialog opens and nothing is saved, so the user stays on
                // the report with the field errors.
                if (Validate(false, true))
                {
                    OpenTwoButtonModal(CoreMessageManager.UnmodifiedCallDateTitleMessage,
                        $"{CoreMessageManager.UnmodifiedCallDateMessageMessage}\n{VaultCrmCommonMessageManager.BlockingDialogBodyConfirmContinueMessage}",
                        CallReportMessageManager.SubmitMessage,
                        CommonMessageManager.CancelMessage,
                        () =>
                        {
                            DefaultDateConfirmed = true;
                            // Validation is passed as false because it already succeeded before
                            // the dialog opened. The task is not awaited, so the callback returns
                            // before the save completes.
                            SaveActionAsync(KnownCommand.Submit, false);
                        });
                }
            }
            else
            {
                // The returned task is not awaited, so SubmitAction returns before the save
                // finishes.
                SaveActionAsync(KnownCommand.Submit);
            }
        }

        /// <summary>
        /// Child call mode short-circuits the condition, so EndCall is never called for a child
        /// report. Otherwise the save goes on for any EndCall result except Fail.
        /// </summary>
        protected override async Task SaveActionAsync(KnownCommand saveType, bool validate = true)
        {
            if (IsChildCallMode ||
                (await CommonServiceLocator.ServiceLocator.Current
                .GetInstance<ICallModeVM>().EndCall()) != ExecResult.Fail)
            {
                // The base save is not awaited, so the task returned here completes once EndCall
                // has finished, not when the save does.
                base.SaveActionAsync(saveType, validate);
            }
        }
        /// <summary>
        /// Built once on first access and cached in _commandcancel__v. It wraps the synchronous
        /// CancelAsync wrapper around CancelOperation.
        /// </summary>
        public override RelayCommand Commandcancel__v
        {
            get
            {
                if (_commandcancel__v == null)
                {
                    _commandcancel__v = new RelayCommand(CancelAsync);
                }
                return _commandcancel__v;
            }
        }
        /// <summary>
        /// The task from CancelOperation is discarded, because RelayCommand runs a synchronous
        /// delegate.
        /// </summary>
        private void CancelAsync() => CancelOperation();

        /// <summary>
        /// Both branches end the call under the same rule as SaveActionAsync and navigate to
        /// ReturnState when it is set. They differ only in the fallback: when the media page was
        /// opened from accounts, one extra entry is popped before going back. A top-level report
        /// then triggers auto-send and clears cached sent messages.
        /// </summary>
        private async Task CancelOperation()
        {
            // The service is captured before the awaits so that the final flag reset uses the same
            // instance.
            var callService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
            if (!callService.IsMediaPageFromAccounts)
            {
                if (IsChildCallMode ||
                (await CommonServiceLocator.ServiceLocator.Current
                .GetInstance<ICallModeVM>().EndCall()) != ExecResult.Fail)
                {
                    if (ReturnState != null)
                        NavigationService.NavigateTo(ReturnState);
                    else
                        NavigationService.GoBack();

                    if (!IsChildCallMode)
                    {
                        RealTimeSyncUtils.TriggerAutoSend();
                        CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>().ClearCachedSentMessages("");
                    }
                }
            }
            else
            {
                if (IsChildCallMode ||
                (await CommonServiceLocator.ServiceLocator.Current
                .GetInstance<ICallModeVM>().EndCall()) != ExecResult.Fail)
                {
                    if (ReturnState != null) { NavigationService.NavigateTo(ReturnState); }
                    else
                    {
                        NavigationService.Pop();
                        NavigationService.GoBack();
                    }

                    if (!IsChildCallMode)
                    {
                        RealTimeSyncUtils.TriggerAutoSend();
                        CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>().ClearCachedSentMessages("");
                    }
                }
            }
            // This runs in both branches even when EndCall failed and no navigation happened, so
            // the accounts flag never outlives one cancel attempt.
            callService.ClearMediaPageFromAccountsFlag();
        }

        /// <summary>
        /// Unlike the other commands, a new RelayCommand is created on every get. Each run builds a
        /// CallReportSendEmail for this report and opens the approved email page.
        /// </summary>
        public RelayCommand Commandsend_email__v
        {
            get
            {
                return new RelayCommand(() =>
                {
                    new CallReportSendEmail(this).ToApprovedEmailPage();
                });
            }
        }
        /// <summary>
        /// Created once and cached in _addline_new_task_command.
        /// </summary>
        public RelayCommand AddLine_New_Task
        {
            get
            {
                if (_addline_new_task_command == null)
                {
                    _addline_new_task_command = new RelayCommand(AddLineNewCallFollowup);
                }
                return _addline_new_task_command;
            }
        }

        public string AddProductDiscussionButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_PRODDISC_ADD_SECTION_BTN, MessageCatalogConstants.MSG_CAT_CALLREPORT);
            }
        }

        public bool InSwapSignee { get; set; }

        //===============Expenses and tasks commands - begin=========
        private void AddLineNewCallFollowup()
        {
            var task = SObjectBuilder.CreateNewInstance("Task") as MTask;
            task.WhatId = Call.id;
            if (AvailableReceivers.Count > 0)
            {
                task.WhoId = AvailableReceivers[0].PersonId;
            }
            var vmFollowup = new VMFollowup(task, this) { CanEdit = true };
            // The template is the first one flagged default_task__v, else the first template, else
            // null. Example: templates [A, B(default)] give B; [A, C] with no default gives A; an
            // empty list leaves the template null.
            MCallFollowupTemplate template = DefaultFollowupTemplates.FirstOrDefault(x => x.default_task__v);
            if (template == null && DefaultFollowupTemplates.Count > 0)
            {
                template = DefaultFollowupTemplates[0];
            }
            vmFollowup.FollowupTemplate = template;
            vmFollowup.SubjectChangeable = true;
            FollowUps.Add(vmFollowup);
        }

        public RelayCommand AddLine_New_call2_expense__v
        {
            get
            {
                // Created once and cached in _addline_new_call_expense_command.
                return _addline_new_call_expense_command ??= new RelayCommand(AddLineNewCallExpense);
            }
        }

        public string AddLine_New_Text_call2_expense__v
        {
            get
            {
                // Falls back to "Add Line" when the catalog has no entry, while the follow-up
                // label below has no fallback.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_EXPENSE_LINE_BTN, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Line");
            }
        }

        public string AddLine_New_Text_Task
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_ADD_FOLLOWUP_LINE_BTN, MessageCatalogConstants.MSG_CAT_CALLREPORT);
            }
        }

        /// <summary>
        /// Attaches the new expense to the first expense entity. An empty ExpenseEntities list
        /// throws at the index, so at least one entity must exist before this runs.
        /// </summary>
        private void AddLineNewCallExpense()
        {
            var expense = SObjectBuilder.CreateNewInstance("call2_expense__v") as MCallExpense;
            var entityVM = ExpenseEntities[0];
            expense.entity_reference_id__v = entityVM.Entity.id;

            var vmambiguousExpense = new VMCallExpense(expense, entityVM);
            // The exclusion is registered before LoadPicklistValues, so it is already in place
            // when the type__v values load.
            vmambiguousExpense.ExcludeNonePicklistFields.Add("type__v");
            vmambiguousExpense.LoadPicklistValues();
            vmambiguousExpense.ClearFieldError("amount__v");

            // The type defaults to the first picklist entry flagged DefaultValue, else the first
            // entry. Example: entries [Meal, Travel(default)] give Travel; [Meal, Travel] with
            // none flagged give Meal. Without a type__v picklist, the type is left as created.
            if (vmambiguousExpense.PickListDictionary.ContainsKey("type__v"))
            {
                foreach (var entry in vmambiguousExpense.PickListDictionary["type__v"])
                {
                    if (entry.DefaultValue)
                    {
                        vmambiguousExpense.Expense.type__v = entry.Value;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(vmambiguousExpense.Expense.type__v) && vmambiguousExpense.PickListDictionary["type__v"].Count > 0)
                {
                    vmambiguousExpense.Expense.type__v = vmambiguousExpense.PickListDictionary["type__v"][0].Value;
                }
            }

            Expenses.Add(vmambiguousExpense);
        }
        //===============Expenses and tasks commands - end==============

        public override Dictionary<string, object> GetCommandNewParameters(string childObj)
        {
            // Keys added with Add must not already be in the base dictionary, because Add throws
            // on a duplicate. Keys set through the indexer overwrite any existing value.
            var paramDict = base.GetCommandNewParameters(childObj);
            if (Model != null)
            {
                paramDict.Add("call2__v", Model.id);
                var objRef = new Dictionary<string, SObject>();
                objRef["call2__vr"] = Model;
                if (Account != null)
                {
                    paramDict.Add("account__v", Account.id);
                    objRef["account__vr"] = Account;
                    if (Account.DefaultOrderType != null && childObj == "order__v")
                    {
                        paramDict["object_type__v"] = Account.DefaultOrderType.id;
                        // In child call mode this points at the parent view model, so an order
                        // created from an attendee's report is tied to the top-level report.
                        paramDict["ParentCallReport"] = IsChildCallMode ? ParentVM : this;
                    }
                    if (Account.DefaultImType != null && childObj == "inventory_monitoring__v")
                    {
                        paramDict["object_type__v"] = Account.DefaultImType.id;
                    }
                }
                paramDict.Add("References", objRef);
                if (childObj == "medical_insight__v")
                {
                    // If Model is not an MCall, the date and interaction are not pre-filled.
                    var call = Model as MCall;
                    if (call != null)
                    {
                        paramDict["date__v"] = call.call_date__v;
                        paramDict["interaction__v"] = call.id;
                    }
                }
            }
            return paramDict;
        }

        // Multi Expense - Begin
        public CallMultiExpenseMode MultiExpenseMode
        {
            get
            {
                if (_multiExpenseMode == null)
                {
                    var callMultiExpenseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallMultiExpenseService>();
                    _multiExpenseMode = callMultiExpenseService.GetMultiExpenseMode(MetadataProvider, RecordTypeId);
                }

                return (CallMultiExpenseMode)_multiExpenseMode;
            }
        }

        public void InitCallMultiExpense()
        {
            var callMultiExpenseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallMultiExpenseService>();

            // The results are appended to MultiExpenses without clearing it first.
            var newMultiExpenses = callMultiExpenseService.InitiMultiExpenses(this);
            MultiExpenses.AddRange(newMultiExpenses);
        }

        public RelayCommand AddMultiExpenseCommand
        {
            get
            {
                return _addMultiExpenseCommand ??= new RelayCommand(AddMultiExpense);
            }
        }

        public void AddMultiExpense()
        {
            var callMultiExpenseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallMultiExpenseService>();
            // The service may return null, and then nothing is added.
            var callMultiExpense = callMultiExpenseService.CreateMultiExpense(this);

            if (callMultiExpense != null)
            {
                MultiExpenses.Add(callMultiExpense);
            }
        }
        // Multi Expense - End

        public bool HasPendingAsyncSignatureRequest
        {
            get
            {
                // Pending means a non-blank request uuid with no signature date yet. Example: uuid
                // set and date null give true, and once the signature date is filled the result is
                // false.
                return !string.IsNullOrWhiteSpace(Call.signature_request_uuid__v) && Call.signature_date__v == null;
            }
        }

        /// <summary>
        /// Dispatches on the changed property name. The three sample card fields only re-evaluate
        /// whether signing is enabled.
        /// </summary>
        private void Call_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "sample_card__v":
                    RefreshIsSignEnabled();
                    break;
                case "sample_send_card__v":
                    RefreshIsSignEnabled();
                    break;
                case "sample_card_reason__v":
                    RefreshIsSignEnabled();
                    break;
                case "signature_date__v":
                    updateEnableSampleSelect();
                    // Once the signature date changes, each attending entity re-evaluates whether
                    // it can still be removed.
                    foreach (var entity in _attendees)
                    {
                        if (entity.Attending)
                        {
                            entity.InitEntityRemovable();
                        }
                    }
                    break;
                case "signature_request_uuid__v":
                    updateEnableSampleSelect();
                    RefreshIsSignEnabled();
                    break;
                case "call_datetime__v":
                    if (Call != null && Call.call_datetime__v != null)
                    {
                        // Back-dating is checked only for a new report or when the change comes
                        // from an MCall itself.
                        if (VMState == eObjectState.New || sender is MCall)
                        {
                            validateBackDating(Call.call_datetime__v!.Value, "call_datetime__v");
                        }
                        // Keeps call_date__v equal to the date part of the datetime. When only the
                        // time changed, for example 09:00 to 15:00 on the same day, the date is
                        // not reassigned, so the call_date__v handling is run directly through the
                        // recursive call.
                        if (Call.call_datetime__v.Value.Date != Call.call_date__v)
                        {
                            Call.call_date__v = Call.call_datetime__v.Value.Date;
                        }
                        else
                        {
                            Call_PropertyChanged(sender, new System.ComponentModel.PropertyChangedEventArgs("call_date__v"));
                        }
                    }
                    break;
                case "call_date__v":
                    if (Call != null && Call.call_date__v != null)
                    {
                        bool isValid = true;
                        if (VMState == eObjectState.New || sender is MCall)
                        {
                            // The date is validated on its own when there is no datetime, when the
                            // datetime has no error, or when call_date__v is on the layout.
                            // Otherwise the datetime's back-date error decides validity, so one
                            // bad value does not put errors on both fields.
                            if (Call.call_datetime__v == null
                                || !FieldErrors.ContainsKey("call_datetime__v")
                                || MetadataProvider.IsFieldOnLayout("call2__v", Call.object_type__v, "call_date__v", false))
                            {
                                isValid = validateBackDating((DateTime)Call.call_date__v, "call_date__v");
                            }
                            else
                            {
                                isValid = !HasFieldError("call_datetime__v", _msgBackDate);
                            }
                        }
                        // Objectives and sample limits refresh only for a valid date. The conflict
                        // banner, documented interests, action items and commercial insights
                        // refresh for every date change.
                        if (isValid)
                        {
                            ChangeCallObjectiveSectionIfNecessary();
                            VMCallUtils.UpdateSampleLimitsAndQuantities(this);
                        }
                        if (MetadataProvider.GetObjectControl("call2__v", "call_conflict_status__v") != null)
                        {
                            RaisePropertyChanged(nameof(HasConflict)); // refresh CallConflict banner when Call Date is changed.
                        }
                        RefreshDocumentedInterestList();
                        InitCallActionItems();
                        if (MetadataProvider.IsControlSectionOnPageLayout("call2__v", RecordTypeId,
                            global::Metadata.ControlSectionType.commercial_insights_section__v))
                        {
                            UpdateCommercialInsightsDate();
                        }
                    }
                    break;
                case "parent_address__v":
                    UpdateCallAddress();
                    break;
                case "local_currency__sys":
                    //change currency for all entry amounts
                    if ((sender is SObject) && !String.IsNullOrEmpty(((SObject)sender).local_currency__sys))
                    {
                        ChangeCallEntryCurrency(((SObject)sender).local_currency__sys);
                    }
                    break;
                case "medical_event__v":
                    // Copies the call's medical event onto every medical discussion so that they
                    // stay in line with the call.
                    foreach (VMMedicalDiscussion md in MedicalDiscussions)
                    {
                        md.Discussion.medical_event__v = Call.medical_event__v;
                    }
                    break;
                case "remote_meeting__v":
                    updateIsRemoteMeetingScheduledWithAttendees();
                    break;
            }
        }

        /// <summary>
        /// Pushes the new currency to attendee child calls and to multi-expense rows.
        /// </summary>
        private void ChangeCallEntryCurrency(String updatedCurrency)
        {
            //change currency for all entries
            if (Attendees != null && Attendees.Count > 0)
            {
                foreach (var attendeeVM in Attendees)
                {
                    if (attendeeVM.AttendeeCall != null)
                    {
                        if (attendeeVM.AttendeeCall.Call != null)
                        {
                            // PopulateCurrencyChange is turned off only for this assignment and is
                            // set back to true afterwards.
                            attendeeVM.AttendeeCall.Call.PopulateCurrencyChange = false;
                            attendeeVM.AttendeeCall.Call.local_currency__sys = updatedCurrency;
                            attendeeVM.AttendeeCall.Call.PopulateCurrencyChange = true;
                        }
                    }
                }
            }

            foreach (var multiExpense in MultiExpenses)
            {
                // The amount is parsed from its current text before the row's currency changes.
                decimal? amount = multiExpense.ConvertStringAmountToDecimal(multiExpense.StrAmount);
                // Takes the currency from Model, not from updatedCurrency.
                multiExpense.Model.local_currency__sys = Model.local_currency__sys;
                // A parsed amount is reformatted in the new currency. Text that cannot be parsed
                // is kept as typed and flagged invalid.
                if (amount.HasValue)
                {
                    multiExpense.IsAmountFormatInvalid = false;
                    multiExpense.StrAmount = Tortenex.CrmDesktop.Common.Localization.ValueFormatter.ValueToCurrency(amount, multiExpense.CurrencyIsoCode);
                }
                else
                {
                    multiExpense.IsAmountFormatInvalid = true;
                }
            }
        }

        /// <summary>
        /// Sets or clears only the _msgBackDate error on the given field and returns whether the
        /// date passed the back-dating check.
        /// </summary>
        private bool validateBackDating(DateTime date, string field)
        {
            if (!VMCallUtils.IsCallBackDatingValid(date))
            {
                SetFieldError(field, _msgBackDate);
                return false;
            }
            else
            {
                ClearFieldError(field, _msgBackDate);
                return true;
            }
        }

        internal void UpdateChildCallDates(DateTime? date)
        {
            // Runs only for group-unique calls and touches only attending entities that have a
            // child call. Both date fields are copied from this report's Call, and the date
            // argument is used only for detaching objectives.
            if (IsGroupUnique)
            {
                foreach (VMCallEntity entity in Attendees)
                {
                    if (entity.Attending && entity.AttendeeCall != null && entity.AttendeeCall.Call != null)
                    {
                        entity.AttendeeCall.Call.call_date__v = Call.call_date__v;
                        entity.AttendeeCall.Call.call_datetime__v = Call.call_datetime__v;
                        // Trigger ChildCallReport's PropertyChanged event of call_date__v & call_datetime__v to update all child entities
                        if (entity.ChildVmCallReport?.Call != null)
                        {
                            entity.ChildVmCallReport.Call.call_date__v = Call.call_date__v;
                            entity.ChildVmCallReport.Call.call_datetime__v = Call.call_datetime__v;
                        }
                        else
                        {
                            // Without a child report view model, one is created from the entity's
                            // CallReport instead of pushing the dates into it.
                            entity.InitChildVMCallReport(entity.CallReport);
                        }
                        // Runs for every qualifying attendee, whichever branch above was taken.
                        entity.AttendeeCall.DetachSelectedCallObjectives(date);
                    }
                }
            }
        }
    }
}
