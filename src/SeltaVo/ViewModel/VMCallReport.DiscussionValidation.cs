/*
 * Validation for the call report: it checks sample rows (product, quantity, card formats),
 * details, required and medical discussions, inquiry forms, follow-ups and commercial insights,
 * and collects the messages in the shared RecordErrors list. Most private and protected checks
 * only append to RecordErrors; ValidateCallSignable, ValidateSwapAddress, ValidateSwapSignee and
 * ValidateBRC (when asked) clear it first. Several child-record checks stop at the first failing
 * child and return false, while others go through every child before returning.
 * ValidateCallSignable switches CommandName to Sign for the length of the check, so validators
 * that read CommandName behave as they do for signing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        /// <summary>
        /// Sets ErrorProduct on every row, to the required-field message or to empty, but adds at
        /// most one record-level line per call. For example, three rows with no product give three
        /// flagged rows and one summary line. The line is prefixed with the call2_sample__v product
        /// label when metadata is found.
        /// </summary>
        private void validateSampleProduct(ICollection<CallSample> samples)
        {
            bool validated = false;
            foreach (var sampleChild in samples)
            {
                if (string.IsNullOrEmpty(sampleChild.Sample.product__v))
                {
                    sampleChild.ErrorProduct = MessageManager.getMessageCatalog(
                        MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED,
                        MessageCatalogConstants.MSG_CAT_TABLET);
                    // Only the first row with a missing product reaches this block; later rows
                    // still get their own ErrorProduct text.
                    if (!validated)
                    {
                        validated = true;
                        var defnField = MetadataProvider.GetObjectField("product__v", "call2_sample__v", true);
                        if (defnField != null)
                        {
                            RecordErrors.Add(defnField.Label + ": " + sampleChild.ErrorProduct);
                        }
                        else
                        {
                            RecordErrors.Add(sampleChild.ErrorProduct);
                        }
                    }
                }
                else
                {
                    // Resetting the message clears a row that was flagged on an earlier run and
                    // has since been given a product.
                    sampleChild.ErrorProduct = string.Empty;
                }
            }
        }

        /// <summary>
        /// An empty card value is not checked at all. A blank or missing pattern setting turns the
        /// format check off. IsMatch succeeds if the pattern matches any part of the value, so a
        /// pattern of \d{4} accepts "ab1234cd" unless it is anchored with ^ and $.
        /// </summary>
        private void validateSampleSendCard()
        {
            if (string.IsNullOrEmpty(_call.sample_send_card__v)) return;

            var regExp = TortenexSettings.GetTextWithDefault("sample_send_card_reg_express__v");
            if (!string.IsNullOrWhiteSpace(regExp) && !new System.Text.RegularExpressions.Regex(regExp).IsMatch(_call.sample_send_card__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_SAMPLE_SEND_CARD_ERROR_MESSAGE,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT,
                    "Sample send card value is not in the proper format."));
            }
        }

        /// <summary>
        /// Follows the same rules as validateSampleSendCard, but uses the sample card value, its
        /// own pattern setting and its own message.
        /// </summary>
        private void validateSampleCard()
        {
            if (string.IsNullOrEmpty(_call.sample_card__v)) return;

            var regExp = TortenexSettings.GetTextWithDefault("sample_card_reg_express__v");
            if (!string.IsNullOrWhiteSpace(regExp) && !new System.Text.RegularExpressions.Regex(regExp).IsMatch(_call.sample_card__v))
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_SAMPLE_CARD_ERROR_MESSAGE,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT,
                    "Sample card value is not in the proper format."));
            }
        }

        /// <summary>
        /// Runs the per-collection check on six sample and promotion collections. Each run has its
        /// own once-only flags, so every collection can add its own record line for the same kind
        /// of error.
        /// </summary>
        private void validateSampleQuantity()
        {
            validateSampleQuantity(_callBRCSamples);
            validateSampleQuantity(_callSamples);
            validateSampleQuantity(_callAltSamples);
            validateSampleQuantity(_callHVPromotions);
            validateSampleQuantity(_callPromotions);
            validateSampleQuantity(_callOtherSamples);
        }

        /// <summary>
        /// Checks each row in a fixed order: the Int32.MinValue value first, then zero or negative,
        /// then too many digits. The first condition that holds sets ErrorQuantity, and a row that
        /// passes all three has its message cleared. Each kind of error adds at most one record
        /// line per collection.
        /// </summary>
        private void validateSampleQuantity(IEnumerable<CallSample> samples)
        {
            bool validatedPositive = false;
            bool validatedNotNull = false;
            bool validatedRange = false;
            foreach (var sampleChild in samples)
            {
                // Looks up the same field definition for every row. A null result only turns off
                // the digit-count check below.
                var defnField = MetadataProvider.GetObjectField("quantity__v", "call2_sample__v", true);
                // This test has to come before the "<= 0" test, because Int32.MinValue is also
                // negative and would otherwise get the positive-quantity message instead of the
                // whole-number one.
                if (sampleChild.Sample.quantity__v == Int32.MinValue)
                {
                    sampleChild.ErrorQuantity = MessageManager.getMessageCatalog(
                        MessageCatalogConstants.MSG_CALLREPORT_WHOLE_NUM_QUANTITY,
                        MessageCatalogConstants.MSG_CAT_CALLREPORT);
                    if (!validatedNotNull)
                    {
                        validatedNotNull = true;
                        // Unlike the precision branch, this branch and the one below still add the
                        // bare message when defnField is null.
                        RecordErrors.Add((defnField != null ? defnField.Label + ": " : string.Empty) + sampleChild.ErrorQuantity);
                    }
                }
                else if (sampleChild.Sample.quantity__v <= 0)
                {
                    sampleChild.ErrorQuantity = MessageManager.getMessageCatalog(
                        MessageCatalogConstants.MSG_TABLET_POSITIVE_QTY,
                        MessageCatalogConstants.MSG_CAT_TABLET);
                    if (!validatedPositive)
                    {
                        validatedPositive = true;
                        RecordErrors.Add((defnField != null ? defnField.Label + ": " : string.Empty) + sampleChild.ErrorQuantity);
                    }
                }
                else if (defnField != null &&  sampleChild.Sample.quantity__v.ToString().Length > defnField.Precision)
                {
                    sampleChild.ErrorQuantity = MessageManager.ErrLargeNumber;
                    if (!validatedRange)
                    {
                        validatedRange = true;
                        RecordErrors.Add(defnField.Label + ": " + sampleChild.ErrorQuantity);    
                    }
                }
                else
                {
                    // Clears a message left over from an earlier run once the quantity is valid.
                    sampleChild.ErrorQuantity = string.Empty;
                }
            }
        }

        /// <summary>
        /// Skipped entirely when IsGroupUnique is set. The messages are built by VMCallUtils from
        /// the call and its details, and each one goes through AddRecordError rather than a direct
        /// Add.
        /// </summary>
        private void validateDetailsRules()
        {
            if (IsGroupUnique) return;

            IEnumerable<string> errors = VMCallUtils.ValidateDetailsRules(Call, CallDetails);

            foreach (var error in errors)
            {
                AddRecordError(error);
            }
        }

        /// <summary>
        /// Uses the same IsGroupUnique guard, but passes the whole view model to VMCallUtils rather
        /// than just the call.
        /// </summary>
        private void validateDetails()
        {
            if (IsGroupUnique) return;

            IEnumerable<string> errors = VMCallUtils.ValidateDetails(this, CallDetails);

            foreach (var error in errors)
            {
                AddRecordError(error);
            }
        }

        /// <summary>
        /// Determine if a confirmation is needed when a sample exists,
        /// and the call was not modified on a day that is different than
        /// the original day.
        /// </summary>
        private bool NeedConfirmation()
        {
            // Every condition must hold: Submit, edit mode, no record errors recorded so far, and
            // no earlier date confirmation. Because it reads RecordErrors.Count, it only returns
            // true when it is called after validation has produced no errors.
            if (CommandName == KnownCommand.Submit && IsEditMode() && RecordErrors.Count == 0 && !DefaultDateConfirmed)
            {
                // A confirmation is only considered when at least one of the two card fields has a
                // value.
                if (!String.IsNullOrEmpty(_call.sample_card__v) 
                    || !String.IsNullOrEmpty(_call.sample_send_card__v))
                {
                    // Only the date parts are compared, so 09:00 and 15:30 on the same day count
                    // as equal. If either date is missing, the result is false.
                    if (InitialCallDate.HasValue &&
                        Call.call_date__v.HasValue &&
                        DateTime.Compare(InitialCallDate.Value.Date, Call.call_date__v.Value.Date) == 0)
                    {
                        // The call's object type must have either the date field or the datetime
                        // field on its edit layout. Otherwise the user has no date to confirm and
                        // the method returns false.
                        if (MetadataProvider.IsFieldOnEditLayout(
                                "call2__v",
                                _call.object_type__v, "call_date__v") ||
                            MetadataProvider.IsFieldOnEditLayout(
                                "call2__v",
                                _call.object_type__v, "call_datetime__v"))

                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the discussions for one whose MCallDiscussion model has the detail's ProductKey.
        /// Entries with no model, with another model type, or with an empty key never match, so a
        /// list of only such entries returns false.
        /// </summary>
        private bool RequireDiscussionExist(CallDetail detail, List<VMCallDiscussion> discussions)
        {
            foreach (var item in discussions)
            {
                if (item.Model != null)
                {
                    var model = item.Model as MCallDiscussion;
                    if (model != null && !string.IsNullOrEmpty(model.ProductKey) &&
                        model.ProductKey == detail.Product.ProductKey)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Call validation for require Discussion: product for which detail is entered, must require discussion - * link to the Call Discussion 
        /// </summary>
        /// <returns>A value indicating whether there have any error. </returns>
        protected bool validateRequireDiscussions()
        {
            // Returns true without checking anything unless the command is Submit.
            bool isErrorFound = false;
            if (CommandName == KnownCommand.Submit)
            {
                // A HashSet is used so that a product with several details is named only once, and
                // every missing product goes into one combined error message.
                var productNames = new HashSet<string>();
                foreach (var detail in CallDetails)
                {
                    if (detail.Product.require_discussion__v == "yes__v" && !RequireDiscussionExist(detail, _callDiscussions))
                    {
                        productNames.Add(detail.Product.name__v);
                        isErrorFound = true;
                    }
                }
                if (productNames.Count > 0)
                {
                    AddRecordError(CallDiscussionUtil.GetRequireDiscussionErrorMessage(productNames));
                }
            }
            return !isErrorFound;
        }

        protected bool validateCallDiscussion()
        {
            // Runs each discussion's custom validations in order and copies any new messages,
            // skipping text already present. It returns false at the first discussion that has
            // errors, so the discussions after it are not validated on that pass.
            foreach (var callDiscussion in _callDiscussions)
            {
                callDiscussion.CustomValidations();
                foreach (var error in callDiscussion.RecordErrors)
                {
                    if (!this.RecordErrors.Contains(error))
                    {
                        this.RecordErrors.Add(error);
                    }
                }

                if (callDiscussion.RecordErrors.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        private bool ValidateMedicalDiscussionRequired()
        {
            // The validator is resolved from the service locator on first use and kept in the
            // field for later calls.
            if (_medicalDiscussionRequiredValidator == null)
            {
                _medicalDiscussionRequiredValidator = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportMedicalDiscussionRequiredValidator>();

            }

            // The required count comes from the require_medical_discussions__v setting. The
            // validator receives this number together with the whole report.
            var requiredAmount = TortenexSettings.GetIntegerWithDefault("require_medical_discussions__v");

            string errorMessage;
            // The validator supplies the message through the out parameter, and it is added to
            // RecordErrors only when the report is invalid.
            var isValid = _medicalDiscussionRequiredValidator.ValidateCallReport(this, requiredAmount, out errorMessage);

            if (!isValid)
            {
                RecordErrors.Add(errorMessage);
            }

            return isValid;
        }

        protected bool validateMedicalDiscussion()
        {
            // Uses the same pattern as validateCallDiscussion, applied to the medical discussions:
            // run the custom checks, copy new messages, and stop at the first discussion with
            // errors.
            foreach (var callDiscussion in _medicalDiscussions)
            {
                callDiscussion.CustomValidations();
                foreach (var error in callDiscussion.RecordErrors)
                {
                    if (!this.RecordErrors.Contains(error))
                    {
                        this.RecordErrors.Add(error);
                    }
                }
                if (callDiscussion.RecordErrors.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        protected bool validateMIFRules(bool usePageLayout = false)
        {
            // Stops at the first inquiry form whose rules fail. Forms after it are not run on this
            // pass.
            foreach (var mif in _vmMIFFs)
            {
                // Each form gets the current call under call2__vr before its rules run, so rules
                // on the form can read the parent call.
                mif.Model.References["call2__vr"] = Call;
                if (!mif.RunOfflineValidationRules(usePageLayout))
                {
                    // Any record line whose text matches one of the form's field errors is removed
                    // before the form's record errors are merged in without duplicates.
                    foreach(var error in mif.GetFieldErrors())
                    {
                        if (RecordErrors.Contains(error))
                        {
                            RecordErrors.Remove(error);
                        }
                    }
                    foreach (var error in mif.RecordErrors)
                    {
                        if (!this.RecordErrors.Contains(error))
                        {
                            this.RecordErrors.Add(error);
                        }
                    }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// If the call sample card reason field is required and the call has sample or brc cards then the sample card reason must be populated.
        /// </summary>
        protected bool validateSampleCardReasonRequiredRules()
        {
            //If the call sample card reason field is required and the call has sample or brc cards then the sample card reason must be populated.
            if (CardReasonVMField != null && CardReasonVMField.DescribeControl.Required && MetadataProvider.IsFieldOnEditLayout(
                                               "call2__v", 
                                               RecordTypeId, "sample_card_reason__v"))
            {
                // The reason is only required when a sample card or a send card is present.
                if (!string.IsNullOrWhiteSpace(_call.sample_card__v) ||
                    !string.IsNullOrWhiteSpace(_call.sample_send_card__v))
                {
                    // A Save only enforces the reason when EnableSamplesOnSave is on, while a
                    // Submit always enforces it.
                    if (CommandName == KnownCommand.Submit || (CommandName == KnownCommand.Save && EnableSamplesOnSave))
                    {
                        if (string.IsNullOrWhiteSpace(_call.sample_card_reason__v))
                        {
                            var fieldLabel = MetadataProvider.GetFieldDefn(
                                "call2__v", 
                                "sample_card_reason__v", true).Label;
                            // The message has the form "Label: required text". The Contains check
                            // stops repeated runs from adding the same line twice.
                            var error = string.Format("{0}: {1}",fieldLabel, MessageManager.ErrFieldRequired);

                            if (!RecordErrors.Contains(error))
                            {
                                RecordErrors.Add(error);
                            }
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Calls the validation rules for all call discussions.
        /// </summary>
        protected bool validateCallDiscussionRules(bool usePageLayout = false)
        {
            // Unlike validateCallDiscussion, this runs the rules on every discussion even after
            // one fails. It also appends errors without a duplicate check.
            bool noErrors = true;

            foreach (var callDiscussion in _callDiscussions)
            {
                // The call is placed under call2__vr so that each discussion's offline rules can
                // refer to the parent call.
                callDiscussion.Model.References["call2__vr"] = this.Call;

                if (!callDiscussion.RunOfflineValidationRules(usePageLayout))
                {
                    foreach (var error in callDiscussion.RecordErrors)
                    {
                        RecordErrors.Add(error);
                    }
                    noErrors = false;
                }
            }

            return noErrors;
        }

        protected bool validateMedicalDiscussionRules(bool usePageLayout = false)
        {
            // Mirrors validateMIFRules for medical discussions: set the call reference, drop
            // matching field-error text, merge record errors, and stop at the first failure.
            foreach (var medDiscussion in _medicalDiscussions)
            {
                medDiscussion.Model.References["call2__vr"] = this.Call;
                if (!medDiscussion.RunOfflineValidationRules(usePageLayout))
                {
                    foreach (var error in medDiscussion.GetFieldErrors())
                    {
                        if (RecordErrors.Contains(error))
                        {
                            RecordErrors.Remove(error);
                        }
                    }
                    foreach (var error in medDiscussion.RecordErrors)
                    {
                        if (!this.RecordErrors.Contains(error))
                        {
                            this.RecordErrors.Add(error);
                        }
                    }
                    return false;
                }
            }
            return true;
        }

        private bool ValidateCallFollowupRules(bool usePageLayout = false)
        {
            var noErrors = true;
            // Every follow-up is checked, and the errors of each failing one are appended as they
            // are. No call reference is set before the rules run.
            foreach (var callFollowup in CallFollowups)
            {
                if (!callFollowup.RunOfflineValidationRules(usePageLayout))
                {
                    foreach (var error in callFollowup.RecordErrors)
                    {
                        RecordErrors.Add(error);
                    }

                    noErrors = false;
                }
            }

            return noErrors;
        }

        private bool ValidateCallCommercialInsightsRules(bool usePageLayout = false)
        {
            var noErrors = true;
            // Only insights that are editable or whose model has changed are validated. Others are
            // skipped even if they would fail their rules.
            foreach (var commercialInsight in CommercialInsights
                         .Where(commercialInsight => commercialInsight.IsEditable() || commercialInsight.Model.IsSObjectChanged()))
            {
                commercialInsight.Model.References["call2__vr"] = Call;
                if (commercialInsight.RunOfflineValidationRules(usePageLayout))
                {
                    continue;
                }

                // Appends all of the insight's record errors with no duplicate check, then moves
                // on to the next insight.
                RecordErrors.AddRange(commercialInsight.RecordErrors);
                noErrors = false;
            }

            return noErrors;
        }

        protected bool validateMedicalInquiry()
        {
            // Uses the same pattern as validateCallDiscussion, applied to the inquiry forms:
            // custom checks, no duplicate messages, and a stop at the first form with errors.
            foreach (var medicalInqFF in _vmMIFFs)
            {
                medicalInqFF.CustomValidations();
                foreach (var error in medicalInqFF.RecordErrors)
                {
                    if (!this.RecordErrors.Contains(error))
                    {
                        this.RecordErrors.Add(error);
                    }
                }
                if (medicalInqFF.RecordErrors.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        private void updateCallSampleAccount()
        {
            // Only the BRC, regular and alternate sample rows are updated. HV promotions,
            // promotions and other samples are left untouched.
            if (SampleReceiver != null)
            {
                foreach (var sample in _callBRCSamples)
                {
                    sample.Sample.account__v = SampleReceiver.Entity.id;
                    sample.Sample.attendee_type__v = SampleReceiver.EntityType.ToEntityValue();
                }

                foreach (var sample in _callSamples)
                {
                    sample.Sample.account__v = SampleReceiver.Entity.id;
                    sample.Sample.attendee_type__v = SampleReceiver.EntityType.ToEntityValue();
                }

                foreach (var sample in _callAltSamples)
                {
                    sample.Sample.account__v = SampleReceiver.Entity.id;
                    sample.Sample.attendee_type__v = SampleReceiver.EntityType.ToEntityValue();
                }
            }
            else
            {
                // Without a receiver, the account is cleared but attendee_type__v keeps whatever
                // value it had before.
                foreach (var sample in _callBRCSamples)
                {
                    sample.Sample.account__v = string.Empty;
                }

                foreach (var sample in _callSamples)
                {
                    sample.Sample.account__v = string.Empty;
                }

                foreach (var sample in _callAltSamples)
                {
                    sample.Sample.account__v = string.Empty;
                }
            }
        }
        public bool ValidateCLMCallObjectiveProducts(HashSet<string> lstProductNames)
        {
            // Returns true when no name is restricted. An empty set also returns true.
            return !lstProductNames.Any(x => IsProductRestricted(x, true));
        }
        /// <summary>
        /// Validate if the call is signable
        /// </summary>
        /// <returns>true if signable or false if not.  </returns>
        public bool ValidateCallSignable()
        {
            // The previous command is saved so it can be restored before returning. RecordErrors
            // is cleared, so errors from any earlier validation are discarded.
            var oldCommand = CommandName;
            this.CommandName = KnownCommand.Sign;
            RecordErrors.Clear();
            // A limit of zero or less turns this check off. Only four collections are counted:
            // with a limit of 5 and counts of 2, 2, 1 and 1 the total is 6, so the
            // too-many-samples error is added.
            if (_maxSamplesAllowed > 0 && _callBRCSamples.Count + _callSamples.Count + _callAltSamples.Count + _callHVPromotions.Count > _maxSamplesAllowed)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_TOO_MANY_SAMPLES, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Cannot have more than {0} samples", _maxSamplesAllowed.ToString()));
            }

            //is the process "Call Location" enabled?
            if (EnableMyScheduleCallLocation)
            {
                //a selected location is required before signing, if one isn't set then
                //highlight the account picker, and if no other errors are listed then show it
                if (_selectedLocation == null || _selectedLocation.Entity.id == string.Empty)
                {
                    // The field error and record line are only added when the location field has
                    // no error yet and the report is not a child call.
                    if (!HasFieldError("business_account__v", null) && !IsChildCallMode)
                    {
                        SetFieldError("business_account__v", MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET));
                        RecordErrors.Add(MetadataProvider.GetObjectControlLabel("call2__v", "business_account__v", "Location") + ": " + FieldErrors["business_account__v"]);
                    }
                }
            }
            // The full Validate runs only if these signing pre-checks found nothing, so a
            // pre-check error is reported by itself.
            if (!RecordErrors.Any())
            {
                this.Validate();
            }
            CommandName = oldCommand;
            return (!RecordErrors.Any());

        }

        // the call can be signed remotely only when it holds BRC samples and no other samples
        public bool ValidateCallRemoteSignable()
        {
            // For example, 2 BRC samples and nothing else returns true, while 2 BRC samples and 1
            // regular sample returns false. Promotions and other samples are not looked at.
            return _callBRCSamples.Count > 0 && _callSamples.Count == 0 && _callAltSamples.Count == 0 && _callHVPromotions.Count == 0;
        }
        /// <summary>
        /// Validate the call when shipping or receiving address changes.
        /// </summary>
        /// <param name="validateBRC">Specifies whether to validate the BRC, or remove errors from a previous attempt</param>
        /// <param name="validateSamples">Specifies whether to validate the sample quantites, or remove errors from a previous attempt</param>
        /// <returns>false if there are one or more errors</returns>
        public bool ValidateSwapAddress(bool validateBRC, bool validateSamples)
        {
            // Clearing first removes errors from an earlier attempt, even for a check that is
            // switched off this time. The receiver address is set before either check runs so the
            // checks see the new address.
            RecordErrors.Clear();
            setReceiverSampleAddress();
            if (validateSamples) CallDataSamples.validateSample();
            if (validateBRC) CallDataSamples.validateBRC();
            return RecordErrors.Count == 0;
        }
        public bool ValidateBRC(bool clearRecordErrors)
        {
            // When the list is not cleared, any error already recorded makes this return false
            // even if the BRC check passes.
            if (clearRecordErrors)
            {
                RecordErrors.Clear();
            }
            CallDataSamples.validateBRC();
            return RecordErrors.Count == 0;
        }

        /// <summary>
        /// Validates the new sample receiver.
        /// </summary>
        /// <param name="oldVM">VMCallReport associated with the original attendee</param>
        /// <returns>false if an error has occurred</returns>
        public bool ValidateSwapSignee(VMCallReport oldVM)
        {
            // The receiver address is updated before the list is cleared and the receiver is
            // validated.
            setReceiverSampleAddress();

            RecordErrors.Clear();
            _sampleReceiver.Validate(true);
            foreach (var error in _sampleReceiver.Errors)
            {
                RecordErrors.Add(error);
            }

            // The sample-limit and supervising checks each run only while no error has been
            // recorded, so the first failure hides any later ones.
            if (RecordErrors.Count == 0)
            {
                CallDataSamples.ValidateSampleLimit(true);
            }

            if (RecordErrors.Count == 0)
            {
                var supervisingError = CallDataSamples.ValidateSupervisingRequired(true);
                if (!string.IsNullOrEmpty(supervisingError))
                {
                    AddRecordError(supervisingError);
                }
            }

            // call validation for group - New Sample Receiver is Ship to Location of the Original Attendee
            if (oldVM.ShipToLocation != null && oldVM.ShipToLocation != MAccount.AccountNone)
            {
                // Starts as false and stays false when none of the three cases applies, for
                // example a single call with no call location.
                bool isShipToLocationSelectedAtCall = false;
                if (oldVM.IsGroupCall())
                {
                    // For a group call, the location is looked for among the ship-to locations of
                    // the call's own entity.
                    isShipToLocationSelectedAtCall = oldVM.Entity.ShipToLocations.Any(x => x.id == oldVM.ShipToLocation.id);
                }
                // Note: call validation for single call
                else if (oldVM.CallLocation != null)
                {
                    isShipToLocationSelectedAtCall =
                        oldVM.CallLocation.ShipToLocations.Any(x => x.id == oldVM.ShipToLocation.id);
                }
                // hcp group call has parent, and his parent has a shiptolocation
                else if (oldVM.IsChildCallMode && oldVM.ParentVM.Entity != null)
                {
                    // For a child call, the parent report's entity supplies the ship-to locations
                    // instead.
                    isShipToLocationSelectedAtCall = oldVM.ParentVM.Entity.ShipToLocations
                        .Any(x => x.id == oldVM.ShipToLocation.id);
                }

                // When new Sample Receiver does not contain Ship To Location of original Attendee
                // and if the original Attendee's Ship To Location is selected on the call(MyAccounts list is not affected)
                if (!_sampleReceiver.ShipToLocations.Any(x => x.id == oldVM.ShipToLocation.id) &&
                    !isShipToLocationSelectedAtCall)
                {
                    var msg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SWAP_SHIP_TO_LOCATION, MessageCatalogConstants.MSG_CAT_CALLREPORT, "{0} cannot sign under the selected Ship to Location", _sampleReceiver.Entity.name__v);
                    AddRecordError(msg);
                }
            }

            return RecordErrors.Count == 0;
        }
    }
}
