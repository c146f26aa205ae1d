/*
 * Validates a call report before it is saved or submitted. Each check adds messages to
 * RecordErrors and sets error text or borders on the rows that caused them. The methods come in
 * pairs: input checks such as required fields, number parsing, duplicates and counts, and "Rules"
 * variants that run the configured offline validation rules. Before validating, many checks attach
 * the child record to the current Call through its CALL2 reference, so rules can read fields of
 * the parent call. ValidateSampleCall and ValidateSamplesInput decide success by comparing the
 * RecordErrors count before and after, so the checks they call must only add errors, never remove
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.WinUI.Collections;
using DataModelsShared;
using DynamicData.Binding;
using HtmlAgilityPack;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Prism;
using Prism.Events;
using ReactiveUI;
using Tortenex.CrmDesktop.Services.OfflineAPI.Interface;
using Tortenex.CrmDesktop.Services.Reports;
using Tortenex.CrmDesktop.Services.Reports.Attributes;
using Tortenex.CrmDesktop.Universal.Models;
using Tortenex.CrmDesktop.SynoTor.Calls;
using Tortenex.CrmDesktop.VqlAnalyzer;
using MelneDor.Common.Wrappers;
using SeltaVo.Analytics;
using SeltaVo.Core;
using SeltaVo.Data;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Navigation.Tabs;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.Call;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Call.Entsig;
using SeltaVo.ViewModel.Call.Handouts;
using Tortenex.CrmDesktop.ValroNor;
using UI = Microsoft.UI;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Services;
using System.Net.Mail;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, Email.IEmailReceiptVM, Call.ICallReportForRemoteMeeting, Call.IModal, IHpcrVM
    {
        /// <summary>
        /// Runs three checks in turn. First, the declared total attendee count is compared with the
        /// number of attendees who incurred an expense. Second, each expense line's amount text is
        /// parsed and either written back to the model or flagged. Third, other attendees that are
        /// not skipped must have both a first and a last name.
        /// </summary>
        private void validateExpenses()
        {
            // Precondition: DescrPageControl must be a DescribeCallPageConfig, because the result
            // of this cast is read directly on the next line.
            var descrPageConfig = DescrPageControl as DescribeCallPageConfig;
            if (descrPageConfig.TotalExpenseAttendeesCountOnLayout)
            {
                // The amount can arrive boxed as decimal, long or int. Only a positive value of
                // one of these three types turns on the count check; a zero amount, a null, or any
                // other type skips it.
                object val = Call.GetValue("expense_amount__v");
                if (val != null && ((val is decimal && (decimal)val > decimal.Zero)
                    || (val is long && (long)val > 0)
                    || (val is int && (int)val > 0)))
                {
                    //count the number of expense lines
                    int count = 0;
                    // An attending attendee always counts when IncurredExpenseInASF is off. When
                    // it is on, the attendee counts only if its child call exists and has
                    // incurred_expense__v set to true.
                    foreach (var attendee in _attendees)
                    {
                        if (attendee.Attending)
                        {
                            if (!descrPageConfig.IncurredExpenseInASF ||
                                (attendee.AttendeeCall != null
                                && attendee.AttendeeCall.Call != null
                                && attendee.AttendeeCall.Call.incurred_expense__v == true))
                            {
                                count++;
                            }
                        }
                    }
                    // count the number of other attendees that incurred expense
                    if (OtherAttendees != null)
                    {
                        // Worked example: three counted attendees plus two other attendees with
                        // IncurExpense true gives a count of 5. A declared total of 4 then adds
                        // the error, while a total of 5 or 6 passes.
                        count += OtherAttendees.Where(x => x.IncurExpense == true).Count();
                    }

                    // GetValueOrDefault makes an empty total count as 0, so any positive count
                    // fails while the total is unset.
                    if (Call.total_expense_attendees_count__v.GetValueOrDefault() < count)
                    {
                        this.RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("TOTAL_EXPENSE_ATTENDEES_ERROR", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Total # of attendees is less than the number of attendees displayed."));
                    }
                }
            }

            // The amount field definition for call2_expense__v gives the parser below the rules
            // for this field.
            global::Metadata.SeltaVo.Metadata.VaultObject.Field expenseFld = MetadataProvider.GetFieldDefn("call2_expense__v", CallRepositoryConstants.AMOUNT__v);
            // Each expense line is first tied to its entity, to the report's local currency and to
            // this call. This happens before the amount check, so custom validations see the
            // linked record.
            foreach (var eadc in _expenses)
            {
                // Unless explicitly changed by the user, expenses that are added to the callreport are added to current call
                eadc.Expense.entity_reference_id__v = eadc.EntityId;
                eadc.Expense.local_currency__sys = this.Model.local_currency__sys;
                eadc.Expense.References[CallRepositoryConstants.CALL2__VR] = this.Call;

                // validate expense amount
                if (eadc.StrAmount == null && eadc.Expense.amount__v != null)
                {
                    // If the user never typed any text but the model already holds an amount, the
                    // amount is formatted as "n2" in the app culture so the parse below has input.
                    // For example, 1234.5 becomes "1,234.50" under an en-US culture. Any exception
                    // leaves StrAmount null, which the parse then treats as missing.
                    try
                    {
                        if (eadc.Expense.amount__v != null)
                        {
                            eadc.StrAmount = ((Decimal)eadc.Expense.amount__v).ToString("n2", LocalizationUtils.Culture);
                        }
                    }
                    catch (Exception ) { }
                   }

                Nullable<decimal> value;
                // ToDecimalFieldInput returns an error message on failure and an empty result on
                // success, with the parsed number in value.
                string amountErrorMessage = NumberUtils.ToDecimalFieldInput(eadc.StrAmount, expenseFld, eadc.Expense.GetCultureInfo(), out value);
                // The branches are tried in order: a parse error, then no value (for example blank
                // text), then a negative value. Only zero or a positive amount is stored and
                // clears the field error, so 0 passes and -1 gets ErrInvalidNumber.
                if (!string.IsNullOrEmpty(amountErrorMessage))
                {
                    eadc.SetFieldError(CallRepositoryConstants.AMOUNT__v, amountErrorMessage);
                    this.RecordErrors.Add(amountErrorMessage);
                }
                else if (!value.HasValue)
                {
                    eadc.SetFieldError(CallRepositoryConstants.AMOUNT__v, MessageManager.ErrFieldRequired);
                    this.RecordErrors.Add(MessageManager.ErrFieldRequired);
                }
                else if (value.Value < 0)
                {
                    eadc.SetFieldError(CallRepositoryConstants.AMOUNT__v, MessageManager.ErrInvalidNumber);
                    this.RecordErrors.Add(MessageManager.ErrInvalidNumber);
                }
                else
                {
                    eadc.Expense.amount__v = value;
                    eadc.ClearFieldError(CallRepositoryConstants.AMOUNT__v);
                }

                // custom expense validation / validation rules
                eadc.CustomValidations();
                // CustomValidations fills the line's own RecordErrors. A message already in the
                // report's list is skipped, so the same message from two lines appears only once.
                foreach (string m in eadc.RecordErrors)
                {
                    if (!this.RecordErrors.Contains(m))
                    {
                        this.RecordErrors.Add(m);
                    }
                }
            }

            if (OtherAttendees != null)
            {
                // One shared required-field message is used for both the first-name and last-name
                // markers.
                string fieldRequiredErrMsg = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
                // required becomes true if any row that is not skipped lacks a name. That leads to
                // a single summary error for the whole section, however many rows are incomplete.
                bool required = false;
                foreach (var att in OtherAttendees)
                {
                    // Skipped rows have their name errors cleared, so markers from an earlier run
                    // do not stay on screen.
                    if (att.ShouldBeSkipped)
                    {
                        att.ErrFirstName = att.ErrLastName = string.Empty;
                    }
                    else
                    {
                        // IsNullOrEmpty lets a name made only of spaces pass.
                        if (string.IsNullOrEmpty(att.FirstName))
                        {
                            att.ErrFirstName = fieldRequiredErrMsg;
                            required = true;
                        }
                        else
                        {
                            att.ErrFirstName = string.Empty;
                        }

                        if (string.IsNullOrEmpty(att.LastName))
                        {
                            att.ErrLastName = fieldRequiredErrMsg;
                            required = true;
                        }
                        else
                        {
                            att.ErrLastName = string.Empty;
                        }

                    }
                }

                if (required)
                {
                    // The summary message is formatted with the label of the attendee_list field
                    // on call2, and falls back to "Other Non-HCP Attendees" when no label is
                    // found.
                    this.RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_REQUIRED_FIELDS_WITH_CONTEXT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Required fields missing: {0}", MetadataProvider.GetObjectFieldLabel(CallRepositoryConstants.ATTENDEE_LIST__v, CallRepositoryConstants.CALL2__v, "Other Non-HCP Attendees")));
                }
            }
        }
        /// <summary>
        /// Validate multiple/single expenses
        /// </summary>
        private void validateMultiExpenses()
        {
            // If metadata has no amount field for expense__v, the whole method returns without
            // clearing or adding any errors.
            global::Metadata.SeltaVo.Metadata.VaultObject.Field amountFld = MetadataProvider.GetFieldDefn("expense__v", CallRepositoryConstants.AMOUNT__v);
            if (amountFld == null)
            {
                return;
            }

            foreach (var multiExpense in MultiExpenses)
            {
                // Every row's errors and borders are reset first, so a row the user has fixed
                // loses its old markers.
                multiExpense.ClearFieldError(CallRepositoryConstants.AMOUNT__v);
                multiExpense.ClearFieldError(CallRepositoryConstants.EXPENSE_TYPE__v);
                multiExpense.AmountBorder = false;
                multiExpense.ExpenseTypeBorder = false;

                // Single-expense rows skip the amount and type checks, but their own RecordErrors
                // are still merged below.
                if (!multiExpense.IsSingleExpense)
                {                  
                    // validate amount
                    if (string.IsNullOrEmpty(multiExpense.StrAmount))
                    {
                        // Messages are prefixed with the row's label, for example the amount label
                        // + ": " + the required text. This lets the user tell which field failed
                        // in the combined list.
                        multiExpense.SetFieldError(CallRepositoryConstants.AMOUNT__v, MessageManager.ErrFieldRequired);
                        string amountRequiredFieldErrorMsg = multiExpense.AmountLabelText + ": " + MessageManager.ErrFieldRequired;
                        this.RecordErrors.Add(amountRequiredFieldErrorMsg);
                        multiExpense.AmountBorder = true;
                    }
                    // This is checked separately from the empty-amount test, so one row can add
                    // both messages.
                    if (multiExpense.IsAmountFormatInvalid)
                    {
                        multiExpense.SetFieldError(CallRepositoryConstants.AMOUNT__v, multiExpense.InvalidNumberFormatText);
                        string amountRequiredFieldErrorMsg = multiExpense.AmountLabelText + ": " + multiExpense.InvalidNumberFormatText;
                        this.RecordErrors.Add(amountRequiredFieldErrorMsg);
                        multiExpense.AmountBorder = true;
                    }

                    // validate expense type
                    if (string.IsNullOrEmpty(multiExpense.Expense.expense_type__v))
                    {
                        // A blank expense_type__v is reported the same way as the amount: a field
                        // error, a labelled record error and the type border.
                        multiExpense.SetFieldError(CallRepositoryConstants.EXPENSE_TYPE__v, MessageManager.ErrFieldRequired);
                        string expenseTypeRequiredFieldErrorMsg = multiExpense.ExpenseTypeLabelText + ": " + MessageManager.ErrFieldRequired;
                        this.RecordErrors.Add(expenseTypeRequiredFieldErrorMsg);
                        multiExpense.ExpenseTypeBorder= true;
                    } 
                }
                // Errors the row collected itself are copied in without repeating messages the
                // report already holds.
                foreach (string m in multiExpense.RecordErrors)
                {
                    if (!this.RecordErrors.Contains(m))
                    {
                        this.RecordErrors.Add(m);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the linking and amount parsing of validateExpenses but adds no errors. Only a
        /// parsed, non-negative amount is written back, so invalid text leaves the model's amount
        /// unchanged. The base validation runs first.
        /// </summary>
        public override void PreSaveCloneValidation()
        {
            base.PreSaveCloneValidation();

            global::Metadata.SeltaVo.Metadata.VaultObject.Field expenseFld = MetadataProvider.GetFieldDefn("call2_expense__v", CallRepositoryConstants.AMOUNT__v);
            foreach (var eadc in _expenses)
            {
                // These are the same links as in validateExpenses, so the saved lines point at
                // this call and carry the report's currency.
                eadc.Expense.entity_reference_id__v = eadc.EntityId;
                eadc.Expense.local_currency__sys = this.Model.local_currency__sys;
                eadc.Expense.References[CallRepositoryConstants.CALL2__VR] = this.Call;

                // validate expense amount
                if (eadc.StrAmount == null && eadc.Expense.amount__v != null)
                {
                    try
                    {
                        if (eadc.Expense.amount__v != null)
                        {
                            // This only fills missing text from the stored amount. Text the user
                            // has typed is never replaced here.
                            eadc.StrAmount = ((Decimal)eadc.Expense.amount__v).ToString("n2", LocalizationUtils.Culture);
                        }
                    }
                    catch (Exception ) { }
                   }

                Nullable<decimal> value;
                string amountErrorMessage = NumberUtils.ToDecimalFieldInput(eadc.StrAmount, expenseFld, eadc.Expense.GetCultureInfo(), out value);
               // Both a parse failure and a negative value are ignored here. No error is recorded
               // and the old amount stays in place.
               if (string.IsNullOrEmpty(amountErrorMessage))
                {
                    if (value.HasValue && value.Value >= 0)
                    {
                        eadc.Expense.amount__v = value;
                    }
                }
            }
        }

        /// <summary>
        /// Links and parses each expense line as validateExpenses does, but clears the amount error
        /// only on a good parse, and then runs the offline validation rules for each line.
        /// usePageLayout is passed straight through to those rules.
        /// </summary>
        private void validateExpenseRules(bool usePageLayout = false)
        {
            global::Metadata.SeltaVo.Metadata.VaultObject.Field expenseFld = MetadataProvider.GetFieldDefn("call2_expense__v", CallRepositoryConstants.AMOUNT__v);
            foreach (var eadc in _expenses)
            {
                // Unless explicitly changed by the user, expenses that are added to the callreport are added to current call
                eadc.Expense.entity_reference_id__v = eadc.EntityId;
                eadc.Expense.local_currency__sys = this.Model.local_currency__sys;
                eadc.Expense.References[CallRepositoryConstants.CALL2__VR] = this.Call;

                // validate expense amount
                if (eadc.StrAmount == null && eadc.Expense.amount__v != null)
                {
                    try
                    {
                        if (eadc.Expense.amount__v != null)
                        {
                            eadc.StrAmount = ((Decimal)eadc.Expense.amount__v).ToString("n2", LocalizationUtils.Culture);
                        }
                    }
                    catch (Exception ) { }
                   }

                Nullable<decimal> value;
                string amountErrorMessage = NumberUtils.ToDecimalFieldInput(eadc.StrAmount, expenseFld, eadc.Expense.GetCultureInfo(), out value);
               if (string.IsNullOrEmpty(amountErrorMessage))
                {
                    if (value.HasValue && value.Value >= 0)
                    {
                        // A valid amount is stored before the rules run, so rules that read
                        // amount__v see the parsed number and not the stale one.
                        eadc.Expense.amount__v = value;
                        eadc.ClearFieldError(CallRepositoryConstants.AMOUNT__v);
                    }
                }

                eadc.RunOfflineValidationRules(usePageLayout);
            }
        }
        /// <summary>
        /// Validate the rules on the mulitple/single expenses
        /// </summary>
        private void validateMultiExpenseRules(bool usePageLayout = false)
        {
            // For each multi-expense row, the old field errors are cleared, its offline rules are
            // run, and its messages are merged into the report without duplicates.
            foreach (var eadc in MultiExpenses)
            {
                // The collection is cleared before the rules run, so each run reports only current
                // failures.
                eadc.ClearFieldErrorCollection();
                eadc.RunOfflineValidationRules(usePageLayout);
                foreach (string m in eadc.RecordErrors)
                {
                    if (!this.RecordErrors.Contains(m))
                    {
                        this.RecordErrors.Add(m);
                    }
                }
            }
        }
        private void validateCallObjectives()
        {
            // Only selected objectives are checked. Unselected ones never add errors, even if
            // their data is incomplete.
            foreach (var item in CallObjectives)
            {
                // Call objective rules
                if (item.Selected)
                {
                    item.CustomValidations();
                    foreach (string m in item.RecordErrors)
                    {
                        if (!this.RecordErrors.Contains(m))
                        {
                            this.RecordErrors.Add(m);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links each selected objective to this call, then runs its offline rules and merges their
        /// messages.
        /// </summary>
        private void validateCallObjectivesRules(bool usePageLayout = false)
        {
            foreach (var item in CallObjectives)
            {
                if (item.Selected)
                {
                    // An objective with no parent id gets the call's id, or an empty string while
                    // the call has no id yet. An id that is already set is kept.
                    if (string.IsNullOrEmpty(item.Objective.call2__v))
                    {
                        item.Objective.call2__v = this.Call.id ?? string.Empty;
                    }
                    // The CALL2 reference lets the rules read fields of the parent call.
                    item.Model.References[CallRepositoryConstants.CALL2__VR] = this.Call;
                    item.RunOfflineValidationRules(usePageLayout);
                    foreach (string m in item.RecordErrors)
                    {
                        if (!this.RecordErrors.Contains(m))
                        {
                            this.RecordErrors.Add(m);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to add Supervising Required Error if supervising is set but supervisor is absent.
        /// </summary>
        internal void validateSupervisingRequired(bool isSwapping)
        {
            // CallDataSamples performs the check. A non-empty result is the single error to add,
            // and isSwapping is passed through unchanged.
            string err = CallDataSamples.ValidateSupervisingRequired(isSwapping);
            if (!string.IsNullOrEmpty(err))
            {
                AddRecordError(err);
            }
        }

        private void validateKeyMessagesRules()
        {
            // The rule check covers both the CLM and the regular key-message collections together
            // with the call details. Each returned message becomes a record error.
            foreach (var error in VMCallUtils.ValidateKeyMessagesRule(this, _callCLMKeyMessages, _callKeyMessages, CallDetails, _call))
            {
                AddRecordError(error);
            }
        }

        private void validateKeyMessages()
        {
            // This is the input-level counterpart of validateKeyMessagesRules, with the same
            // collections. Each message is added through AddRecordError.
            foreach (var error in VMCallUtils.ValidateKeyMessages(this, _callCLMKeyMessages, _callKeyMessages, CallDetails, _call))
            {
                AddRecordError(error);
            }
        }

        private void validateEntitiesRules()
        {
            // Only attending attendees are checked. Their errors are cleared first, so only
            // results from this run remain.
            foreach (var attendee in _attendees)
            { 
                if (attendee.Attending)
                {
                    attendee.Errors.Clear();
                    attendee.ValidateRules();
                    // For a group call that is not in mass-detail mode, an attendee with errors
                    // adds one message that names that attendee. Otherwise every individual error
                    // is added.
                    if (IsGroupUnique && !IsMassDetailMode)
                    {
                        if (attendee.Errors.Count > 0)
                            AddRecordError(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CHILD_CALL_ERROR, MessageCatalogConstants.MSG_CAT_CALLREPORT, "There are errors for {0}", attendee.DisplayName));
                    }
                    else
                    {
                        foreach (string error in attendee.Errors)
                        {
                            AddRecordError(error);
                        }
                    }
                }
            }

            // Validate Call Location
            if (this.CallLocation != null)
            {
                // The call location is validated the same way, but its errors go straight into
                // RecordErrors.
                this.CallLocation.Errors.Clear();
                this.CallLocation.ValidateRules();
                foreach (string error in this.CallLocation.Errors)
                {
                    this.RecordErrors.Add(error);
                }
            }

            // The call's own entity is checked last, after its old errors are cleared.
            _entity.Errors.Clear();
            _entity.ValidateRules();
            foreach (string error in _entity.Errors)
            {
                AddRecordError(error);
            }
        }

        private void validateEntities()
        {
            // Counts attending attendees while validating them, for the limits checked below.
            int attendingCount = 0;
            foreach (VMCallEntity attendee in _attendees)
            {
                if (attendee.Attending)
                {
                    ++attendingCount;
                    // Validate(false) fills attendee.Errors, which the following branch turns into
                    // report errors.
                    attendee.Validate(false);
                    if (IsGroupUnique && !IsMassDetailMode)
                    {
                        if (attendee.Errors.Count > 0)
                            AddRecordError(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CHILD_CALL_ERROR, MessageCatalogConstants.MSG_CAT_CALLREPORT, "There are errors for {0}", attendee.DisplayName));
                    }
                    else
                    {
                        foreach (string error in attendee.Errors)
                        {
                            AddRecordError(error);
                        }
                    }
                }
            }

            // The upper limit is 100: a count of 100 passes and 101 adds "Too many attendees".
            if (attendingCount > 100)
            {
                this.RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_TOO_MANY_ATTENDEES, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Too many attendees"));
            }
            else if (attendingCount == 0)
            {
                // No attendees is an error only when attendees are required or the command is
                // Sign. It also needs HasZvodAttendees to be true and the call not to be a person
                // call.
                if (!Attendees_AttendeeOptional || CommandName == KnownCommand.Sign)
                {
                    if (HasZvodAttendees && !IsPersonCall())
                    {
                        this.RecordErrors.Add(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_NO_ATTENDEE, MessageCatalogConstants.MSG_CAT_TABLET, "At least one attendee must be selected."));
                    }
                }
            }

            // Validate Call Location
            if (this.CallLocation != null)
            {
                this.CallLocation.Validate(false);
                foreach (string error in this.CallLocation.Errors)
                {
                    this.RecordErrors.Add(error);
                }
            }

            _entity.Validate(false);

            // The call date is always checked against the entity.
            _entity.ValidateCallDate(this.Call.call_date__v);
            // The date part of the datetime is checked as well when there is no call date, or when
            // it falls on a different day. For example, a call date of the 3rd with a datetime on
            // the 4th checks both days, while the same day is checked once.
            if ((this.Call.call_datetime__v != null) &&
                (this.Call.call_date__v == null ||
                 (this.Call.call_date__v != null && this.Call.call_date__v.Value.Date.CompareTo(this.Call.call_datetime__v.Value.Date) != 0)))
            {
                _entity.ValidateCallDate(this.Call.call_datetime__v.Value.Date);
            }

            // Errors from the entity's Validate and from both date checks are added together here.
            foreach (string error in _entity.Errors)
            {
                AddRecordError(error);
            }

            // For a group call, the samples of all attending attendees are pooled, so sample
            // limits apply across the group as a whole.
            if (IsGroupUnique)
            {
                List<CallSample> samples = new List<CallSample>();
                foreach (VMCallEntity attendee in _attendees)
                {
                    if (attendee.Attending)
                    {
                        samples.AddRange(attendee.SampleVM.GetSamplesForSLCalc());
                    }
                }

                if (samples.Count > 0)
                {
                    // The limit check receives the call date and whether the command is Submit. A
                    // null result means no errors.
                    List<string> sampleLimitErrors = VMCallUtils.GetSampleLimitErrors(samples, null, this.Call.call_date__v, CommandName == KnownCommand.Submit, false);
                    if (sampleLimitErrors != null)
                    {
                        foreach (string s in sampleLimitErrors)
                        {
                            AddRecordError(s);
                        }
                    }
                }

                // Parent Call inventory validation for Group Call
                ValidateParentCallInventory(Equals(CommandName, KnownCommand.Submit));
            }
        }

        internal void validateSampleCallRules()
        {
            // Rule validation for samples covers only the product rules on every sample
            // collection.
            ValidateSampleProductRule();
        }

        private void ValidateSampleProductRule()
        {
            // All six sample collections are checked against the same rule set.
            ValidateSampleProductRule(_callBRCSamples);
            ValidateSampleProductRule(_callSamples);
            ValidateSampleProductRule(_callAltSamples);
            ValidateSampleProductRule(_callHVPromotions);
            ValidateSampleProductRule(_callPromotions);
            ValidateSampleProductRule(_callOtherSamples);
        }

        private void ValidateSampleProductRule(ICollection<CallSample> samples)
        {
            // The call2_sample__v rules are loaded on first use and cached in _sampleRules for
            // later runs.
            if (_sampleRules == null)
                _sampleRules = RepoValidationRules.GetValidationRules("call2_sample__v");

            foreach (CallSample cs in samples)
            {
                // Every rule runs against every sample, and a result that is not blank is an
                // error. Setting the CALL2 reference first lets a rule read fields of the parent
                // call.
                foreach (Validation.ValidationRule vr in _sampleRules)
                {
                    cs.Sample.References[CallRepositoryConstants.CALL2__VR] = this.Call;
                    string result = Validation.ValidationHelpers.RunValidationRule(vr, cs.Sample);
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        AddRecordError(result);
                    }
                }
            }
        }

        internal bool ValidateSampleCall()
        {
            // The input checks run first. If any of them failed, false is returned before
            // CallDataSamples runs.
            if (!ValidateSamplesInput())
            {
                return false;
            }

            // Success means no new errors were added. Errors that were already in the list do not
            // make this return false.
            int previousErrorCount = this.RecordErrors.Count;
            // The receiver's sample address is set before CallDataSamples.Validate, so that check
            // sees the current address.
            setReceiverSampleAddress();
            CallDataSamples.Validate(false);
            return this.RecordErrors.Count == previousErrorCount;
        }

        /// <summary>
        /// Method to perform validation on the user input.
        /// Returns true if no errors
        /// </summary>
        /// <returns></returns>
        private bool ValidateSamplesInput()
        {
            // Every input check always runs, even after one has failed, so the user sees all
            // problems at once.
            int previousErrorCount = this.RecordErrors.Count;
            validateSampleProduct();
            validateSampleQuantity();
            validateRecipient();
            validateShipToAddress();
            ValidateShipToLocation();
            validateLots();
            validateSampleSendCard();
            validateSampleCard();
            return this.RecordErrors.Count == previousErrorCount;
        }

        /// <summary>
        /// Check for:
        ///     Two promotion samples have the same account value and same product set, display error.
        ///     A promotion sample does not have an account value set, display error.
        /// </summary>
        private void validateRecipient()
        {
            // foundDuplicate makes sure the duplicate summary is added at most once, however many
            // groups repeat.
            bool foundDuplicate = false;
            string duplicateRecipientMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DUPLICATE_RECIPIENT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Duplicate Recipient");

            global::Metadata.SeltaVo.Metadata.VaultObject.Field AccountField = MetadataProvider.GetObjectField(CallRepositoryConstants.ACCOUNT__v, CallRepositoryConstants.CALL2_SAMPLE__v);
            string missingRecipient = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);

            // Promotions and other samples without an account need a recipient. HV promotions are
            // not part of this check.
            IEnumerable<CallSample> guestSamples = _callPromotions.Union(_callOtherSamples).Where(x => string.IsNullOrEmpty(x.Sample.account__v));
            // If any recipient is missing, one summary error is added and each such sample is
            // marked. The duplicate check is then skipped until the recipients are filled in.
            if (guestSamples.Count() > 0)
            {
                if (AccountField != null)
                {
                    RecordErrors.Add(AccountField.Label + ": " + missingRecipient);
                }
                else
                {
                    RecordErrors.Add(missingRecipient);
                }
                foreach (var sample in guestSamples)
                {
                    sample.ErrorRecipient = missingRecipient;
                }
            }
            else
            {
                // Duplicates are grouped by the account id joined with the product id, and this
                // grouping includes HV promotions. For example, two samples with account "A1" and
                // product "P9" share the key "A1P9" and are both marked.
                var groups = _callPromotions.Union(_callOtherSamples).Union(_callHVPromotions).GroupBy(x => x.Sample.account__v + x.Sample.product__v);
                foreach (var group in groups)
                {
                    var dupArray = group.ToArray();
                    bool foundGroupDup = dupArray.Length > 1;
                    if (foundGroupDup && !foundDuplicate)
                    {
                        foundDuplicate = true;
                        if (AccountField != null)
                        {
                            RecordErrors.Add(AccountField.Label + ": " + duplicateRecipientMessage);
                        }
                        else
                        {
                            RecordErrors.Add(duplicateRecipientMessage);
                        }
                    }
                    foreach (CallSample sample in dupArray)
                    {
                        // Samples in groups of one have their marker cleared, so fixing a
                        // duplicate removes the old message.
                        sample.ErrorRecipient = foundGroupDup ? duplicateRecipientMessage : string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Check to make sure all samples have a lot
        /// </summary>
        private void validateLots()
        {
            bool foundMissingLot = false;
            // Only the regular sample collection must have a lot. A sample whose lot is blank or
            // only spaces gets the missing-lot marker.
            foreach (CallSample sample in _callSamples)
            {
                if (string.IsNullOrWhiteSpace(sample.Sample.lot__v))
                {
                    sample.ErrorLot = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_MISSING_LOT, MessageCatalogConstants.MSG_CAT_TABLET);
                    // The missing-lot summary is added once, even when several samples lack a lot.
                    if (!foundMissingLot)
                    {
                        foundMissingLot = true;
                        global::Metadata.SeltaVo.Metadata.VaultObject.Field LotField = MetadataProvider.GetObjectField(CallRepositoryConstants.LOT__v, CallRepositoryConstants.CALL2_SAMPLE__v);
                        if (LotField != null)
                        {
                            RecordErrors.Add(LotField.Label + ": " + sample.ErrorLot);
                        }
                        else
                        {
                            RecordErrors.Add(sample.ErrorLot);
                        }
                    }
                }
                else
                {
                    sample.ErrorLot = string.Empty;
                }
            }

            // The flag is reset and reused for the duplicate pass, so the duplicate summary is
            // also added at most once.
            foundMissingLot = false;
            string duplicateLotErrorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_DUPLICATE_LOT, MessageCatalogConstants.MSG_CAT_TABLET, "Duplicate Lot");
            // Samples are grouped by product and lot, for example "P1:L5". Samples of the same
            // product with blank lots also share a key, such as "P1:".
            foreach (var group in _callSamples.GroupBy(x => x.Sample.product__v + ":" + x.Sample.lot__v))
            {
                var dupArray = group.ToArray();
                bool foundGroupDup = dupArray.Length > 1;
                if (foundGroupDup && !foundMissingLot)
                {
                    foundMissingLot = true;
                    global::Metadata.SeltaVo.Metadata.VaultObject.Field LotField = MetadataProvider.GetObjectField(CallRepositoryConstants.LOT__v, CallRepositoryConstants.CALL2_SAMPLE__v);
                    if (LotField != null)
                    {
                        RecordErrors.Add(LotField.Label + ": " + duplicateLotErrorMessage);
                    }
                    else
                    {
                        RecordErrors.Add(duplicateLotErrorMessage);
                    }
                }
                foreach (CallSample sample in dupArray)
                {
                    if (foundGroupDup)
                    {
                        // A sample that already carries an error, such as missing lot, keeps that
                        // message instead of getting the duplicate one.
                        if (string.IsNullOrEmpty(sample.ErrorLot))
                        {
                            sample.ErrorLot = duplicateLotErrorMessage;
                        }
                    }
                    else
                    {
                        // Only the duplicate message is cleared here, so a missing-lot message set
                        // earlier stays in place.
                        if (sample.ErrorLot == duplicateLotErrorMessage)
                        {
                            sample.ErrorLot = string.Empty;
                        }
                    }
                }
            }
        }


        private void validateShipToAddress()
        {
            // The ship-to address is needed only when there are BRC samples, and the error text is
            // stored on the first BRC sample only.
            if (_callBRCSamples.Count > 0)
            {
                // AddressNone is the value that means no address has been chosen.
                if (_shipToAddress != MAddress.AddressNone)
                {
                    _callBRCSamples[0].ErrorShipToAddress = String.Empty;
                }
                else
                {               

                    _callBRCSamples[0].ErrorShipToAddress = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
                    global::Metadata.SeltaVo.Metadata.VaultObject.Field ShipToAddresssField = MetadataProvider.GetObjectField(CallRepositoryConstants.SHIP_TO_ADDRESS__v, CallRepositoryConstants.CALL2__v);
                    if (ShipToAddresssField != null)
                    {
                        RecordErrors.Add(ShipToAddresssField.Label + ": " + _callBRCSamples[0].ErrorShipToAddress);
                    }
                    else
                    {
                        RecordErrors.Add(_callBRCSamples[0].ErrorShipToAddress);
                    }
                }
            }
        }

        private void ValidateShipToLocation()
        {
            // The check runs only with BRC samples and a real ship-to location, not null and not
            // AccountNone.
            if (_callBRCSamples.Count > 0
                && ShipToLocation != null
                && ShipToLocation != MAccount.AccountNone)
            {
                // The cached location entity is rebuilt only when the selected location object
                // changes, which is tested by reference.
                if (!ReferenceEquals(_shipToLocationEntity?.Entity, ShipToLocation))
                {
                    _shipToLocationEntity = new VMCallEntity(this, ShipToLocation, false);
                }

                foreach (CallSample cs in _callBRCSamples)
                {
                    // The parent product's name is read through null-conditional steps. A sample
                    // without one is skipped.
                    string prName = cs?.Product?.Product?.GetParentProduct()?.name__v;
                    if (!string.IsNullOrEmpty(prName)
                        && _shipToLocationEntity.IsProductRestricted(prName))
                    {
                        // Each restricted sample adds its own message, naming the location and the
                        // product.
                        RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RESTRICT_DROPPED_PRODUCT, MessageCatalogConstants.MSG_CAT_CALLREPORT,
                            "{0} is unable to receive the selected product {1}", ShipToLocation.DisplayName, prName));
                    }
                }
            }
        }

        /// <summary>
        /// Check samples for missing product and also for duplicate product requests for 
        /// BRC samples.
        /// </summary>
        private void validateSampleProduct()
        {
            // Each collection is checked separately for a missing product before the BRC duplicate
            // check.
            validateSampleProduct(_callBRCSamples);
            validateSampleProduct(_callSamples);
            validateSampleProduct(_callAltSamples);
            validateSampleProduct(_callHVPromotions);
            validateSampleProduct(_callPromotions);
            validateSampleProduct(_callOtherSamples);

            // check for duplicate BRC requests            
            bool foundDuplicate = false;
            // BRC requests are grouped by product id. Every request in a repeated group is marked,
            // and one summary message is added for all such groups.
            foreach (var group in _callBRCSamples.GroupBy(x => x.Sample.product__v))
            {
                var dupArray = group.ToArray();
                if (dupArray.Length > 1)
                {
                    string duedReqErrDesc = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DUPLICATE_BRC, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Duplicate Sample Request");

                    if (!foundDuplicate)
                    {
                        foundDuplicate = true;

                        global::Metadata.SeltaVo.Metadata.VaultObject.Field ProductField = MetadataProvider.GetObjectField(CallRepositoryConstants.PRODUCT__v, CallRepositoryConstants.CALL2_SAMPLE__v);
                        if (ProductField != null)
                        {
                            RecordErrors.Add(ProductField.Label + ": " + duedReqErrDesc);
                        }
                        else
                        {
                            RecordErrors.Add(duedReqErrDesc);
                        }
                    }
                    foreach (CallSample sample in dupArray)
                    {
                        sample.ErrorProduct = duedReqErrDesc;
                    }
                }
            }
        }
    }
}
