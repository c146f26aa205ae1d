/*
 * Builds, filters and refreshes the call objectives offered on a call report, keeps account tactic
 * links and per-product discussion flags in step, and supplies the clone and validation hooks the
 * report's base class calls. getCallObjectives picks candidate objectives by VMState, drops
 * agreement and contract partner objectives that may not be shown, wraps each one in a view model
 * and runs them through EnhancedCallObjectiveFilters. reLoadCallObjectives merges that fresh list
 * into CallObjectives and then re-marks selections. Validation collects errors in RecordErrors,
 * and success means it is empty. ValidateParentCall validates a deep clone of the report rather
 * than the report itself.
 */
namespace SeltaVo.ViewModel {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using System.Linq;
    using Microsoft.UI.Xaml.Controls;
    using SQLite;
    using SeltaVo.Utils;
    using SeltaVo.Model;
    using SeltaVo.Service;
    using SeltaVo.Repository;
    using SeltaVo.Settings;
    using SeltaVo.ViewModel.Call;
    using SeltaVo.ViewModel.Interfaces;
    using SeltaVo.UI;
    using Windows.UI.Popups;
    using SeltaVo.View;
    using SeltaVo.View.PresentationPlus.Helper;
    using SeltaVo.View.Call;
    using SeltaVo.ViewModel.VQL;
    using SeltaVo.ViewModel.Email;
    using SeltaVo.Loader;
    using SeltaVo.Metadata;
    using CommonServiceLocator;
    using Tortenex.CrmDesktop.Services.Init;
    using Tortenex.CrmDesktop.Views.Call;
    using Tortenex.CrmDesktop.Services;
    using Tortenex.CrmDesktop.Services.Data.DataMgmt;
    using Tortenex.CrmDesktop.Common;
    using Tortenex.CrmDesktop.Common.Enums.Database;
    using Tortenex.CrmDesktop.Common.Enums.Modules;
    using Tortenex.CrmDesktop.Common.Interfaces.Data.Repository;
    using Tortenex.CrmDesktop.Common.Models.Data;
    using Tortenex.CrmDesktop.Common.Models.Data.Repository;
    using Tortenex.CrmDesktop.Common.Models.General;
    using Tortenex.CrmDesktop.Common.Utilities;
    using Tortenex.CrmDesktop.ValroNor;
    using SeltaVo.Service.Olfactory.Cache;

    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM {

        #region Call Objective Area

        /// <summary>
        /// Rebuilds CallObjectives so that it holds only objectives still returned by
        /// getCallObjectives. Existing entries whose objective id is still offered are listed
        /// first, so Union keeps them and skips any fresh entry that VMCOCompare treats as equal.
        /// Fresh entries with no match are appended. Example: existing A and B with fresh B' and C
        /// gives B and C when the comparer matches B and B', and A is dropped.
        /// </summary>
        private void reLoadCallObjectives() {
            List<VMCallObjectiveInCallReport> coInCallReport = getCallObjectives().ToList();

            // CallObjectives.ToList() is evaluated as soon as the query is built, so the snapshot
            // still holds the old items when the collection is cleared below and the query is
            // enumerated.
            var tempCallObjectives = (from i in CallObjectives.ToList()
                                     where coInCallReport.Any(y => y.Objective.id == i.Objective.id)
                                     select i).Union(coInCallReport, new VMCOCompare());
            CallObjectives.Clear();
            foreach (VMCallObjectiveInCallReport item in tempCallObjectives)
            {
                CallObjectives.Add(item);
            }

            // Selections are reapplied after the rebuild: associated objectives first, then the
            // preselected one.
            MarkAssociatedCallObjectivesAsSelected();
            MarkPreSelectedCallObjectiveAsSelected();            
        }

        /// <summary>
        /// Returns an empty list unless call objectives may be shown and the call has an account.
        /// Create and Clone use every associated objective for the first location. Edit and Submit
        /// use the objectives inside the call's date range and may add the preselected objective.
        /// Any other state leaves the candidate list empty.
        /// </summary>
        private IList<VMCallObjectiveInCallReport> getCallObjectives() {
            List<VMCallObjectiveInCallReport> coInCallReport = new List<VMCallObjectiveInCallReport>();

            if (CallObjectiveUtils.IsAllowToShowCallObjectives() && !string.IsNullOrEmpty(Call.account__v)) {

                List<MCallObjective> coList = new List<MCallObjective>();

                string selectedLocationId = string.Empty;
                // A new or cloned call takes its location from the first entry of Locations, if
                // that entry has an entity.
                if (VMState == eObjectState.Create || VMState == eObjectState.Clone) {
                    if (Locations.Count > 0 && Locations[0].Entity != null) {
                        selectedLocationId = Locations[0].Entity.id;
                    }
                    coList = CallObjectiveUtils.AllAssociatedCallObjective(Call, selectedLocationId);
                } else if (VMState == eObjectState.Edit || VMState == eObjectState.Submit) {
                    // An existing call takes the location the user selected, or none.
                    selectedLocationId = (_selectedLocation != null) ? _selectedLocation.Entity.id : string.Empty;
                    coList = CallObjectiveUtils.CallObjectivesWithinDateRange(Call, VMState, selectedLocationId);

                    // if there is a preselected Objective Id, check to see if it is in the list. If not, add it.
                    if (!string.IsNullOrEmpty(PreSelectedCallObjectiveId) && VMCallUtils.CALL_BACKDATE_THRESHOLD < 0) {
                        bool shouldAddPreSelectedCO = false;
                        // We do not have any objective.
                        if (coList == null || coList.Count == 0) {
                            shouldAddPreSelectedCO = true;
                        } else if (coList.Count(x => x.id == PreSelectedCallObjectiveId) == 0) {
                            shouldAddPreSelectedCO = true;
                        }
                        if (shouldAddPreSelectedCO) {
                            MCallObjective mObjective = DataServiceUtils.GetObjectFromId("call_objective__v", PreSelectedCallObjectiveId, CallObjectiveUtils.AllFields) as MCallObjective;
                            if (mObjective != null) {
                                bool shouldAddPreESelctedCOToList = true;
                                // The preselected objective is left out when the call's date falls
                                // outside its window, comparing dates only. An objective whose
                                // to_date is the day before the call date is dropped, while one
                                // ending on the call date is kept. A missing bound, or a missing
                                // call datetime, skips that side of the check.
                                if ((mObjective.to_date__v != null && 
                                    (Call.call_datetime__v != null && DateTime.Compare(mObjective.to_date__v.Value.Date, Call.call_datetime__v.Value.Date) < 0)) ||
                                    (mObjective.from_date__v != null && 
                                    (Call.call_datetime__v != null && DateTime.Compare(mObjective.from_date__v.Value.Date, Call.call_datetime__v.Value.Date) > 0))) {
                                    shouldAddPreESelctedCOToList = false;
                                }
                                
                                if (shouldAddPreESelctedCOToList) {
                                    if (coList == null) {
                                        coList = new List<MCallObjective>();
                                    }
                                    coList.Add(mObjective);
                                }
                            }
                        }
                    }
                }

                // With no candidates there is nothing to wrap, so the empty list is returned.
                if (coList == null || coList.Count == 0) {
                    return coInCallReport;
                }

                // Each view model is built as Edit for Edit and Submit, and as Create for every
                // other state.
                eObjectState objState = (VMState == eObjectState.Edit || VMState == eObjectState.Submit) ? eObjectState.Edit : eObjectState.Create;

                List<VMCallObjectiveInCallReport> coInCallReportTemp = new List<VMCallObjectiveInCallReport>();
                // Both object type ids are looked up once, before the loop, and then compared
                // against every objective's object_type__v.
                var agreementObjectType = MetadataProvider.GetObjectTypeIdByApi("contract__v", "call_objective__v");
                var contractPartnerTypeId = MetadataProvider.GetObjectTypeIdByApi("contract_partner__v", "call_objective__v");                
                foreach (MCallObjective co in coList) {
                    // Agreement objectives are skipped for group calls and for calls in child call
                    // mode.
                    if(co.object_type__v.Equals(agreementObjectType)) {
                        if(IsGroupCall() || IsChildCallMode) {
                            //Agreements are not available for Group calls
                            continue;
                        }
                    }
                    //Don't show contract partners those have been signed already
                    if (co.object_type__v.Equals(contractPartnerTypeId)) {
                        // A contract partner objective with no partner id is never shown.
                        if (String.IsNullOrEmpty(co.contract_partner__v))
                            continue;

                        MContractPartner mcptr = RepoContract.GetContractPartner(co.contract_partner__v);
                        // A partner objective is hidden when its partner has a signature time or
                        // an acceptance id and the objective belongs to another call. It counts as
                        // another call when call2__v matches neither the call id nor a non-empty
                        // mobile id. Objectives tied to this call stay visible after signing, and
                        // so does any objective whose partner record is not found.
                        if (mcptr != null && co.call2__v != Call.id && 
                                (string.IsNullOrEmpty(Call.mobile_id__v) || co.call2__v != Call.mobile_id__v) &&
                                    (mcptr.hasSignatureDateTime() || mcptr.hasAcceptanceId())) {
                            continue;
                        }
                    }
                    MContract agreement = null;
                    if (co.object_type__v.Equals(agreementObjectType)) {
                        // For recurring agreements the agreement is looked up by the parent's id:
                        // the parent uses its own id, and a child uses parent_objective__v.
                        if(co.IsRecurringParent || co.IsRecurringChild) {
                            agreement = CallObjectiveUtils.GetExistingAgreement(co.IsRecurringParent ? co.id : co.parent_objective__v);
                        } else {
                            agreement = CallObjectiveUtils.GetExistingAgreement(co.id);
                        }
                    }
                    
                    // Each objective gets its own view model from the IViewModelBuilder registered
                    // with the service locator, in the state chosen above.
                    VMCallObjectiveInCallReport cobj = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(co.id,
                        "call_objective__v", co.object_type__v, objState) as VMCallObjectiveInCallReport;
                    // Init links the objective view model back to this report before it is
                    // filtered.
                    cobj.Init(this);
                    if(agreement != null) {
                        cobj.Agreement = agreement;
                    }
                    coInCallReportTemp.Add(cobj);
                }

                // The filter gets the fully built list plus the report state, and only what it
                // returns reaches the caller.
                var enhancedCallObjectiveFilter = new EnhancedCallObjectiveFilters(coInCallReportTemp, VMState);

                IEnumerable<VMCallObjectiveInCallReport> coFilteredInCallReport = enhancedCallObjectiveFilter.GetFilteredResult();

                foreach (VMCallObjectiveInCallReport obj in coFilteredInCallReport) {
                    coInCallReport.Add(obj);
                }
            }
            return coInCallReport;
        }

        /// <summary>
        /// The Conditional attribute means calls to this method are omitted from builds that lack
        /// the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private void ShowCallObjectiveInfoForDebugging(MCallObjective co)
        {
            var cot = MetadataProvider.GetObjectTypeById(co.object_type__v, "call_objective__v");
        }

        /// <summary>
        /// Order matters here: objectives associated through the call date are disassociated before
        /// the reload, so the reload sees the new date. The UI is refreshed afterwards, and account
        /// tactics on discussions are reset last.
        /// </summary>
        private void ChangeCallObjectiveSectionIfNecessary()
        {
            // Only disassociate those call objectives that were associated based on the call date.
            CallObjectiveUtils.DisassociateCallObjectives(CallObjectives, Call.call_date__v);
            reLoadCallObjectives();
            RefreshCallObjectivesUI();
            ResetAccountTacticField();
        }

        /// <summary>
        /// Resets the account tactic on every call discussion and medical discussion.
        /// </summary>
        private void ResetAccountTacticField()
        {
            if (CallDisucssions.Count > 0)
            {
                foreach (VMCallDiscussion cd in CallDisucssions)
                {
                    cd.ResetAccountTactics();
                }
            }

            if (MedicalDiscussions.Count > 0)
            {
                foreach (VMMedicalDiscussion md in MedicalDiscussions)
                {
                    md.ResetAccountTactics();
                }
            }
        }

        /// <summary>
        /// Raises a change notification for the RefreshCallObjectives property so bound views can
        /// redraw the objective section.
        /// </summary>
        public void RefreshCallObjectivesUI() {
            RaisePropertyChanged(nameof(RefreshCallObjectives));
        }

        /// <summary>
        /// Counts call and medical discussions together whose account tactic equals the given id,
        /// and returns true only when more than one matches. One call discussion plus one medical
        /// discussion with the same tactic gives 2, so the result is true. A single match gives
        /// false, and so does an empty id.
        /// </summary>
        public bool HasAccountTacticAlreadySelected(string accountTacticId) {
            if (string.IsNullOrEmpty(accountTacticId))
                return false;

            int atCount = 0;
            foreach (VMCallDiscussion cd in CallDisucssions) {
                MCallDiscussion cdModel = cd.Model as MCallDiscussion;
                if (cdModel != null && !string.IsNullOrEmpty(cdModel.account_tactic__v) && cdModel.account_tactic__v == accountTacticId)
                    atCount++;
            }

            foreach (VMMedicalDiscussion md in MedicalDiscussions) {
                MMedicalDiscussion mdModel = md.Model as MMedicalDiscussion;
                if (mdModel != null && !string.IsNullOrEmpty(mdModel.account_tactic__v) && mdModel.account_tactic__v == accountTacticId)
                    atCount++;
            }

            if (atCount > 1)
                return true;

            return false;
        }

        /// <summary>
        /// Clears the tactic relation on every objective linked to the given tactic and deselects
        /// it through its launch action. The flag stays true until the first match, so the UI is
        /// refreshed once, and only when something changed.
        /// </summary>
        public void RemoveAccountTacticRelationOnCallObjective(string accountTacticId) {
            if (string.IsNullOrEmpty(accountTacticId))
                return;

            bool haventRelaodedCOsUI = true;
            foreach (var co in CallObjectives) {
                MCallObjective coModel = co.Model as MCallObjective;
                if (coModel.account_tactic__v == accountTacticId)
                {
                    haventRelaodedCOsUI = false;
                    co.RelatedToAccountTacticText = string.Empty;
                    co.ShowAccountTacticRelation = false;
                    co.LaunchAction.SelectionChangedAction(false);
                }
            }
            if (!haventRelaodedCOsUI)
            {
                RefreshCallObjectivesUI();
            }
        }

        /// <summary>
        /// Counts call discussions per ProductKey, then sets ProductOnlyOneDiscussion on each
        /// discussion whose key occurs exactly once. Keys P, P and Q give counts of P=2 and Q=1, so
        /// only the Q discussion gets true.
        /// </summary>
        internal void UpdateCallDiscProdReadOnly() {
            Dictionary<string, int> fullMap = new Dictionary<string, int>();
            int prodCount = 0;
            foreach (var cd in CallDisucssions) {

                if (!fullMap.TryGetValue(cd.Discussion.ProductKey, out prodCount)) {
                    fullMap.Add(cd.Discussion.ProductKey, 1);
                }
                else {
                    fullMap[cd.Discussion.ProductKey]++;
                }
            }
            foreach (var cd in CallDisucssions) {
                cd.ProductOnlyOneDiscussion = fullMap[cd.Discussion.ProductKey] == 1;
            }
        }

        /// <summary>
        /// Returns false when any attending attendee cannot be removed, or has completed call
        /// objectives. Otherwise it returns true.
        /// </summary>
        internal bool CanUpdateChildCallDates(DateTime? range) {            
            //- If child call has one or more attendees, adding/removing should fail.
            if (Attendees.Where(x => x.Attending == true && x.Removable == false).Count() > 0)
                return false;
            //- If child call has one or more attendees with completed call objective should fail.
            if (Attendees.Where(x => x.Attending == true && x.HasCompletedCallObjectives()).Count() > 0)
                return false;
            return true;
        }

        /// <summary>
        /// Splits the setup products into two lists. Allowed holds products that are allowed and
        /// not restricted, and restricted holds every restricted product, whether or not it is
        /// allowed. A product that is both allowed and restricted therefore lands only in
        /// restricted. Both lists are empty when no setup products are loaded.
        /// </summary>
        public void CallObjectiveAllowedAndNotRestrictedProduct(out List<MProduct> allowed,
                                                                out List<MProduct> restricted)
        {
            if (_mySetupProducts != null)
            {
                allowed =
                    _mySetupProducts.Where(x => x.IsAllowed == true && x.IsRestricted == false)
                    .Select(y => y.Product)
                    .ToList();
                restricted =
                    _mySetupProducts.Where(x => x.IsRestricted == true)
                    .Select(y => y.Product)
                    .ToList();
            }
            else
            {
                allowed = new List<MProduct>();
                restricted = new List<MProduct>();
            }
        }

        #endregion

        /// <summary>
        /// Returns a new set on each call, naming the relationships this report excludes as
        /// children.
        /// </summary>
        public override HashSet<string> ChildrenToExclude() {
            return new HashSet<string>() {
                "call_objectives__vr",
                "call2_expense__vr",
                "action_items__vr",
                "commercial_insights__vr",
            };
        }

        /// <summary>
        /// After base cleanup, walks the cloned objects: sample view models drop their record error
        /// references, call entities clean up their clone references, and any cloned report loses
        /// its Account.
        /// </summary>
        public override void CleanUpClone(CloneReferenceLookup objectMap) {
            base.CleanUpClone(objectMap);
            foreach (var note in objectMap.Values)
            {
                if (note is VMCallReportSamples)
                {
                    ((VMCallReportSamples)note).CleanRecordErrorReference();
                }
                else if (note is VMCallEntity)
                {
                    ((VMCallEntity)note).CleanUpCloneReferences();
                }
                else if (note is VMCallReport)
                {
                    ((VMCallReport)note).Account = null;
                }
            }
        }

        /// <summary>
        /// The map's keys are the originals and its values are the clones. Error fields that
        /// validation set on the cloned samples, key messages, other attendees and reports are
        /// copied back onto the originals, so the errors show on the originals.
        /// </summary>
        protected override void ExtraCloneValidation(CloneReferenceLookup objectMap)
        {
            base.ExtraCloneValidation(objectMap);

            foreach (var note in objectMap.Keys)
            {
                if (note is CallSample)
                {
                    CallSample neww = (CallSample) objectMap[note];
                    CallSample old = (CallSample) note;
                    old.ErrorLimit = neww.ErrorLimit;
                    old.ErrorLot = neww.ErrorLot;
                    old.ErrorProduct = neww.ErrorProduct;
                    old.ErrorRecipient = neww.ErrorRecipient;
                    old.ErrorQuantity = neww.ErrorQuantity;
                    old.ErrorShipToAddress = neww.ErrorShipToAddress;
                }
                else if (note is CallKeyMessage)
                {
                    CallKeyMessage neww = (CallKeyMessage) objectMap[note];
                    CallKeyMessage old = (CallKeyMessage) note;
                    old.ErrorReaction = neww.ErrorReaction;
                    old.ErrorVehicle = neww.ErrorVehicle;
                }
                else if (note is OtherAttendee)
                {
                    OtherAttendee neww = (OtherAttendee) objectMap[note];
                    OtherAttendee old = (OtherAttendee) note;
                    old.ErrFirstName = neww.ErrFirstName;
                    old.ErrLastName = neww.ErrLastName;
                }
                else if (note is VMCallReport)
                {
                    VMCallReport neww = (VMCallReport) objectMap[note];
                    VMCallReport old = (VMCallReport) note;
                    old._prevRemoteUserContactError = neww._prevRemoteUserContactError;
                    old._prevRemoteNewAccountError = neww._prevRemoteNewAccountError;
                }
            }
        }

        /// <summary>
        /// Unlike ObjectsToSkipForClone, this skips every attendee, attending or not, so a parent
        /// call clone shares the attendee objects instead of copying them.
        /// </summary>
        public ReferenceObjectLookup ParentCallObjectsToSkipForClone() {
            var objects = base.ObjectsToSkipForClone();
            foreach (var entity in Attendees) {
                objects.Add(entity);
            }
            return objects;
        }

        /// <summary>
        /// Adds only non-attending attendees to the base skip set, checking Contains first so no
        /// entity is added twice.
        /// </summary>
        public override ReferenceObjectLookup ObjectsToSkipForClone()
        {
            var objects = base.ObjectsToSkipForClone();
            foreach (var entity in Attendees)
            {
                if (entity.Attending == false)
                {
                    if (objects.Contains(entity)==false)
                    {
                        objects.Add(entity);
                    }
                }
            }
            return objects;
        }

        /// <summary>
        /// Details are initialised first, and the rich text products value is copied onto the call
        /// before base validation runs. The result comes from RecordErrors being empty, not from
        /// the base call's return value.
        /// </summary>
        public override bool Validate(bool usePageLayout=false, bool useCloneValidation=true) {
            initAddDetails();
            
            //Need to save RTF data, otherwise the user could loss it in case he goes to any other screen (i.e. To check the objectives) before saving.
            Call.detailed_products__v = DetailedProductsVod;
            
            base.Validate(usePageLayout, useCloneValidation);
            return RecordErrors.Count == 0;
        }

        /// <summary>
        /// The sample card reason field is always exempt from the required check, even when the
        /// page layout marks it required.
        /// </summary>
        public override bool SkipFieldRequiredCheck(VMField field)
        {
            //Sample Card Reason field would be required on the page layout, but it is not required at all
            if (field.DescribeControl.DefnField.Name == "sample_card_reason__v")
                return true;

            return base.SkipFieldRequiredCheck(field);
        }

        /// <summary>
        /// Runs the base rules and then every section's rule set, each adding to RecordErrors. The
        /// call succeeds only if no section added an error.
        /// </summary>
        public override bool RunOfflineValidationRules(bool usePageLayout = false) {
            base.RunOfflineValidationRules(usePageLayout);

            validateCallDiscussionRules(usePageLayout);
            validateMedicalDiscussionRules(usePageLayout);
            ValidateCallFollowupRules(usePageLayout);            
            validateKeyMessagesRules();
            validateEntitiesRules();
            validateSampleCallRules();
            validateDetailsRules();
            validateCallObjectivesRules(usePageLayout);
            validateExpenseRules(usePageLayout);
            validateMultiExpenseRules(usePageLayout);
            validateASFRules(usePageLayout);
            validateMIFRules(usePageLayout);
            ValidateCallCommercialInsightsRules(usePageLayout);
            validateSampleCardReasonRequiredRules();
            ValidateCallActionItemRules();
            validateCallChannel();
            
            return RecordErrors.Count == 0;
        }

        /// <summary>
        /// A parent call is checked only against base rules, objectives, expenses, multi-expenses
        /// and commercial insights, always without the page layout.
        /// </summary>
        public bool RunOfflineValidationRulesForParentCall() {
            base.RunOfflineValidationRules(false);            
            validateCallObjectivesRules(false);
            validateExpenseRules(false);
            validateMultiExpenseRules(false);
            ValidateCallCommercialInsightsRules(false);
            return RecordErrors.Count == 0;
        }

        /// <summary>
        /// Runs the base checks and then the custom check for each section in turn, all adding to
        /// the shared error list.
        /// </summary>
        public override void CustomValidations() {
            base.CustomValidations();
            validateSupervisingRequired(false);
            validateRequireDiscussions();
            validateCallDiscussion();
            ValidateMedicalDiscussionRequired();
            validateMedicalDiscussion();
            validateKeyMessages();
            validateEntities();            
            ValidateSampleCall();
            validateDetails();
            validateCallObjectives();
            validateExpenses();
            validateMultiExpenses();
            validateASF();
            validateMedicalInquiry();
        }

        /// <summary>
        /// Does nothing while the required call channel setting is disabled. On Submit without
        /// field-level access, the selection is cleared first, so it counts as empty. The view is
        /// told false when nothing is selected and true when an option is selected. With no channel
        /// view model, the call's own value is checked instead. Commands other than Submit only
        /// send true.
        /// </summary>
        private void validateCallChannel()
        {
            if (CallChannelUtils.IsRequiredCallChannelSettingDisabled)
                return;

            bool isCallChannelEmpty = false;
            if (CommandName == KnownCommand.Submit)
            {
                if (CallChannelVM != null && !CallChannelUtils.HasCallChannelFLS)
                {
                    CallChannelVM.SelectedOption = null;
                }

                // Validate the Call Channel
                if (CallChannelVM != null && CallChannelVM.SelectedOption == null)
                {
                    isCallChannelEmpty = true;
                    AppMessage.CallChannelValidateMessage.Send(new AppMessage.BoolMessage(false));
                }
                else if (CallChannelVM != null && CallChannelVM.SelectedOption != null)
                {
                    AppMessage.CallChannelValidateMessage.Send(new AppMessage.BoolMessage(true));
                }
                else if (CallChannelVM == null && Call != null && Call.IsCallChannelValueNotSet())
                {
                    isCallChannelEmpty = true;
                }
            }
            else if (CallChannelVM != null)
            {
                AppMessage.CallChannelValidateMessage.Send(new AppMessage.BoolMessage(true));
            }
            if (isCallChannelEmpty)
            {
                // An empty channel on Submit adds the catalogue message, or its default text, to
                // the record errors and writes the same text to the activity log.
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("Call_Channel_Required", "CALL_PRIVATE", "Channel selection is required.", [] ));
                ActivityLog.updateActionLog("Call", "call2__v", "Channel selection is required.", Call?.id, MetadataProvider.GetUserInfo()?.userId, "", "", "");
            }
        }

        /// <summary>
        /// Builds a new list on every read. It puts the report's _attendees field in front of the
        /// normal ignore list, so a parent call clone does not copy the attendee list.
        /// </summary>
        public List<string> ParentCallCloneIgnoreFields
        {
            get
            {
                var fields = new List<string>();
                fields.Add("VMCallReport._attendees");
                fields.AddRange(CloneIgnoreFields);
                return fields;
            }
        }

        /// <summary>
        /// Validates a deep clone so the real report is not changed. The clone skips all attendees
        /// and the _attendees field. It is flagged as in clone validation, prepared and saved with
        /// DoSave(true), then checked against the number of attending attendees on this report. The
        /// clone map is cleaned up before the clone's result is returned.
        /// </summary>
        internal bool ValidateParentCall() {
           
            CloneReferenceLookup cloneMap = new CloneReferenceLookup();
            VMCallReport childCall = DeepCloneHelper.DeepClone<VMCallReport>(
                this, cloneMap, ParentCallObjectsToSkipForClone(), CloneFieldsToKeep, ParentCallCloneIgnoreFields);
            childCall.InCloneValidation = true;
            childCall.PreSaveCloneValidation();
            childCall.DoSave(true);
            // The attending count comes from this report's Attendees, because the clone was made
            // without its attendee list.
            bool result = childCall.ValidateParentCallWorker(Attendees.Where(x => x.Attending == true).Count());
            CleanUpClone(cloneMap);
            return result;
        }

        /// <summary>
        /// The attendee count is written onto the call before any rule runs, so the parent call
        /// rules see the real number of attending attendees.
        /// </summary>
        private bool ValidateParentCallWorker(int attendingAttendeesCount) {
            this.Call.attendees__v = attendingAttendeesCount;
            RunOfflineValidationRulesForParentCall();
            validateCallObjectives();
            validateExpenses();
            validateMultiExpenses();
            return RecordErrors.Count == 0;
        }

        /// <summary>
        /// Skipped in mass detail mode. Otherwise it runs custom validation on the report entity's
        /// attendee call and on each attending attendee's call, and merges their errors into this
        /// report without duplicates. Field errors are taken when the attendee call shares this
        /// report's model. Record errors are taken when it was validated on a separate call.
        /// </summary>
        private void validateASF() {

            // If the call is in mass for detail mode, don't validate ASF.
            if (IsMassDetailMode) {
                return;
            }

            if (Entity.AttendeeCall != null) {
                Entity.AttendeeCall.CustomValidations();
                if (Entity.AttendeeCall.Model == Model) {
                    
                    // This is the case where attending attendee is not attending call.
                    foreach (string error in Entity.AttendeeCall.GetFieldErrors()) {
                        if (!RecordErrors.Contains(error)) {
                            RecordErrors.Add(error);
                        }
                    }
                } else {
                    // This is the case where prospective attendee is not attending call, so clone of call was validated.
                    foreach (string error in Entity.AttendeeCall.RecordErrors) {
                        if (!RecordErrors.Contains(error)) {
                            RecordErrors.Add(error);                            
                        }
                    }
                }
            }
            // Attendees that are not attending, or that have no attendee call, add no errors.
            foreach (VMCallEntity attendee in _attendees) {
                if (attendee.Attending) {
                    if (attendee.AttendeeCall != null) {
                        attendee.AttendeeCall.CustomValidations();
                        if (attendee.AttendeeCall.Model == Model) {
                            // This is the case where attending attendee is not attending call.
                            foreach (string error in attendee.AttendeeCall.GetFieldErrors()) {
                                if (!RecordErrors.Contains(error)) {
                                    RecordErrors.Add(error);
                                }
                            }
                        } else {
                            // This is the case where prospective attendee is not attending call, so clone of call was validated.
                            foreach (string error in attendee.AttendeeCall.RecordErrors) {
                                if (!RecordErrors.Contains(error)) {
                                    AddRecordError(error);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same shape as validateASF, but runs the offline validation rules, with the
        /// given page layout flag, on each attendee call instead of custom validations. The same
        /// skip in mass detail mode and the same deduplicated merge rules apply.
        /// </summary>
        private void validateASFRules(bool usePageLayout = false) {

            // If the call is in mass for detail mode, don't validate ASF.
            if (IsMassDetailMode) {
                return;
            }

            if (Entity.AttendeeCall != null) {
                Entity.AttendeeCall.RunOfflineValidationRules(usePageLayout);
                if (Entity.AttendeeCall.Model == Model) {
                    // This is the case where attending attendee is not attending call.
                    foreach (string error in Entity.AttendeeCall.GetFieldErrors()) {
                        if (!RecordErrors.Contains(error)) {
                            RecordErrors.Add(error);
                        }
                    }
                } else {
                    // This is the case where prospective attendee is not attending call, so clone of call was validated.
                    foreach (string error in Entity.AttendeeCall.RecordErrors) {
                        if (!RecordErrors.Contains(error)) {
                            RecordErrors.Add(error);
                        }
                    }
                }
            }
            // Only attending attendees with an attendee call are checked. Their field errors or
            // record errors are chosen by whether they share this report's model.
            foreach (VMCallEntity attendee in _attendees) {
                if (attendee.Attending) {
                    if (attendee.AttendeeCall != null) {
                        attendee.AttendeeCall.RunOfflineValidationRules(usePageLayout);
                        if (attendee.AttendeeCall.Model == Model) {
                            foreach (string error in attendee.AttendeeCall.GetFieldErrors()) {
                                if (!RecordErrors.Contains(error)) {
                                    RecordErrors.Add(error);
                                }
                            }
                        } else {
                            foreach (string error in attendee.AttendeeCall.RecordErrors) {
                                if (!RecordErrors.Contains(error)) {
                                    AddRecordError(error);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
