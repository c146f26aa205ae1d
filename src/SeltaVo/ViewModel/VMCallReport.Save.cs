/*
 * Validates and saves a call report, then navigates away once the save succeeds. Save sets the
 * call status from the command, validates, and puts the old status back if validation fails. For
 * planned or new calls it then fills in a default territory and hands off to DoSave. DoSave stamps
 * the call's fields, saves related records, and builds one save list holding the call, the
 * attendee and location calls, and any removed calls. A child call passes its entity to the parent
 * through SaveFromChildCall; every other call writes VTrans files and saves through DataSvc,
 * sharing the status, CommandName and VM state set along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, Email.IEmailReceiptVM, Call.ICallReportForRemoteMeeting, Call.IModal, IHpcrVM
    {
        /// <summary>
        /// Checks each sample lot against its available quantity for unique group calls. Lot
        /// quantity errors go on the matching receiver, and each offending entity also gets one
        /// record-level error. Returns false only when at least one entity was tagged.
        /// </summary>
        private bool ValidateParentCallInventory(bool aggregateChildQuantities = true)
        {
            // The check applies only to unique group calls with negative-sample prevention turned
            // on. It is skipped when samples are enabled on save or on sign save.
            if(!IsGroupUnique)
            {
                return true;
            }

            if (_isPreventNegSampleEnabled == false)
            {
                return true;
            }
            if (EnableSamplesOnSignSave || EnableSamplesOnSave)
                return true;

            // The template is formatted with three values: the child's quantity, the lot display
            // name and the remaining quantity.
            string negSampleValidationMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_NEG_SAMPLE_ERROR_MSG,
                MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEFAULT_CALLREPORT_NEG_SAMPLE_ERROR_MSG);
            // Flattens every receiver's samples into (owner, receiver, sample) tuples and groups
            // them by SelectedLot. The totals below are then taken per lot across all receivers.
            var distributedProductGroups = AvailableReceivers
                                            .SelectMany(ac => ac.Samples.Select(s => (VMParentCallSamples: this, Entity: ac, CallSample: s)))
                                            .GroupBy(x => x.CallSample.SelectedLot)
                                            .ToList();


            var childCalls = distributedProductGroups.SelectMany(sampleLotGroup => sampleLotGroup.Select(sample => sample.VMParentCallSamples)).Distinct();
            HashSet<Call.VMCallEntity> tagEntity = new HashSet<Call.VMCallEntity>();
            foreach (var productGrouping in distributedProductGroups)
            {
                int allocatedViaChildQuantity = 0;
                var lotKeyMsg = productGrouping.Key;
                var firstSample = productGrouping.First();
                var prod = firstSample.CallSample.Product;
                // A lot of a signable product is left out of the check once any receiver in its
                // group has signed.
                if(prod.IsSignable)
                {
                    if(productGrouping.Any(call => call.Entity.IsSigned()))
                    {
                        continue;
                    }
                }
                string lotDisplayName = lotKeyMsg.name__v;
                // Products of type brc__v are checked against the lot's allocated quantity; all
                // other products use the lot's calculated quantity.
                long lotQty = string.Equals(prod.Product.product_type__v, "brc__v") ? lotKeyMsg.allocated_quantity__v : lotKeyMsg.CalculatedQuantity;
                string productDisPlayName = prod.Product?.name__v;
                // A lot with no name, or the placeholder lot "No_Lot_vod", is reported under the
                // product's name instead.
                if (string.IsNullOrEmpty(lotDisplayName) || lotDisplayName == "No_Lot_vod")
                {
                    lotDisplayName = productDisPlayName;
                }
                foreach (var childCall in childCalls.Where((cc) => cc != this))
                {
                    int childAllocatedViaChildQuantity =
                        productGrouping
                        .Where(s => s.VMParentCallSamples == childCall)
                        .Select(s => s.CallSample)
                        .Sum(sample => sample.Sample.quantity__v);
                    allocatedViaChildQuantity += childAllocatedViaChildQuantity;
                }
                foreach (var childCall in childCalls.Where((cc) => cc != this))
                {
                    int childAllocatedViaChildQuantity =
                        productGrouping
                        .Where(s => s.VMParentCallSamples == childCall)
                        .Select(s => s.CallSample)
                        .Sum(sample => sample.Sample.quantity__v);
                    if (childAllocatedViaChildQuantity >= 1)
                    {
                        // With aggregation on, earlier allocations to the lot count against it.
                        // For example, lotQty 10 with 4 already allocated leaves 6 via the parent,
                        // and the child's own 3 is tested as 7 against 10.
                        long quantityViaParent = lotQty;
                        int tempChildAllocated = childAllocatedViaChildQuantity;
                        if (aggregateChildQuantities)
                        {
                            quantityViaParent = lotQty - allocatedViaChildQuantity;
                            tempChildAllocated = childAllocatedViaChildQuantity + allocatedViaChildQuantity;
                        }

                        // rem is the remaining quantity shown in the message, floored at the
                        // smaller of 0 and lotQty. For example, lotQty 10 with quantityViaParent
                        // -2 gives rem 0, and lotQty -3 with quantityViaParent -5 gives rem -3.
                        long min = Math.Min(0,lotQty);
                        long rem = Math.Max(quantityViaParent, min);
                        if(tempChildAllocated > lotQty)
                        {
                            // The error goes on the receiver that equals the child's parent
                            // entity; if no receiver matches, nothing is added, but the entity is
                            // still tagged.
                            AvailableReceivers.Where(entity => entity == childCall.ParentVM.Entity).FirstOrDefault()?.Errors.Add(string.Format(negSampleValidationMsg, childAllocatedViaChildQuantity, lotDisplayName, rem));
                            tagEntity.Add(childCall.Entity);
                        }
                        else
                        {
                            // Allocations that fit are added to the running total, so later
                            // children in the same lot are checked against less stock.
                            allocatedViaChildQuantity += childAllocatedViaChildQuantity;
                        }
                    }
                }

                
            }
            foreach (var item in tagEntity)
            {
                // Each tagged entity produces one message naming it, and the Contains check stops
                // the same text from being added twice across repeated validations.
                string errorMsg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_CHILD_CALL_ERROR, MessageCatalogConstants.MSG_CAT_CALLREPORT, "There are errors for {0}", item.DisplayName);
                if (!RecordErrors.Contains(errorMsg))
                    RecordErrors.Add(errorMsg);
            }
            return !tagEntity.Any();
        }
        /// <summary>
        /// Validation rules are turned off in mass detail mode and run for every other call.
        /// </summary>
        internal override bool RunValidationRules()
        {
            return !this.IsMassDetailMode;
        }
        /// <summary>
        /// business_account__v is treated specially: the selected location must exist, and the
        /// "None" location, which has an empty id, counts as missing when None is disabled or its
        /// display name is the catalog None string. Every other field falls back to the base rule.
        /// </summary>
        internal override bool HasRequiredValue(string fieldName)
        {

            if (fieldName == "business_account__v")
            {
                if (_selectedLocation == null || _selectedLocation.Entity == null)
                {
                    return false;
                }

                // Note that attendee call reports end up here, where Location is None but not required!

                if (_selectedLocation.Entity.id == string.Empty)
                {
                    if (DisableCallLocationNone || _selectedLocation.DisplayName == MessageManager.StringNone)
                    {
                        return false;
                    }
                }
                
                return true;
            }

            return base.HasRequiredValue(fieldName);
        }

        #region Save
        /// <summary>
        /// Sets the status from CommandName, validates, fills a default territory for new or
        /// planned calls, then saves through DoSave and navigates on success. If validation fails,
        /// the earlier status is restored and nothing is saved.
        /// </summary>
        public override void Save(bool validate = true, bool allowAutoSend = true)
        {
            // A Teams external id takes priority over an Engage external id; with neither,
            // RemoteMeetingType keeps its current value.
            if (!string.IsNullOrWhiteSpace(this.RemoteMeetingVM?.RemoteMeeting?.ms_teams_meeting_external_id__v))
            {
                this._call.RemoteMeetingType = RemoteMeetingType.MicrosoftTeams;
            }
            else if (!string.IsNullOrWhiteSpace(this.RemoteMeetingVM?.RemoteMeeting?.vexternal_id__v))
            {
                this._call.RemoteMeetingType = RemoteMeetingType.Engage;
            }

            // The status from before this save is kept so it can be restored on validation
            // failure, and so territory defaulting is limited to calls that were new or planned.
            string curStatus = _call.call2_status__v;
            if(this.CommandName == KnownCommand.Submit)
            {
                // Submitting a call that is already submitted skips validation and saving and only
                // navigates away.
                if ("submitted__v" == _call?.call2_status__v)
                {
                    OpenSuccessPill(this.CommandName);
                    if(this.ReturnState != null)
                    {
                        this.NavigationService.NavigateTo(this.ReturnState);
                    }
                    else
                    {
                        this.NavigationService.GoBack();
                    }
                    return;
                }

                _call.call2_status__v = "submitted__v";
            }
            else
            {
                _call.call2_status__v = "saved__v";
            }

            // Perform validation
            if (validate && !Validate(false, true))
            {
                // On failure the status is put back and the command becomes Save, so the next
                // attempt saves instead of submitting.
                _call.call2_status__v = curStatus;
                // Reset back to save in case we are resaving
                this.CommandName = KnownCommand.Save;
                return;
            }

            // When territory is on the edit layout the user picks it, so the default below is
            // applied only when it is not.
            bool E2RMode = MetadataProvider.IsFieldOnEditLayout("call2__v", this._call.object_type__v, "territory__v");
            if (curStatus == null || curStatus == "planned__v")
            {
                //Check if Territory is editable, if so allow editing of Territory on save even during call submit if not already slected
                if (!E2RMode)
                {
                    // The account's territories for the user are used when the call has an
                    // account; if there is no account or the list is empty, the user's own
                    // territories are used instead.
                    var territories = this._call.account__v != null ? Repository.RepoTerritory.GetAccountTerritoriesForUser(this._call.account__v, false) : null;
                    if (territories == null || territories.Count == 0)
                    {
                        territories = Repository.RepoTerritory.GetUserTerritories(false);
                    }

                    var defaultTerritoryObject = territories.FirstOrDefault();
                    bool territoryExists = territories.Exists(x => x.Name == this._call.territory__v);

                    // The first territory replaces the call's territory only when the current
                    // value is not a name in the list. For example, territory "" with list [T1,
                    // T2] becomes T1, while T2 stays T2.
                    if (defaultTerritoryObject != null && !territoryExists)
                    {                        
                        this._call.territory__v = defaultTerritoryObject.Name;
                    }
                }
            }

            // After a successful save, a ReturnState takes priority. Otherwise a media page opened
            // from accounts pops one extra page before going back, and its flag is cleared.
            if (DoSave(allowAutoSend))
            {
                OpenSuccessPill(this.CommandName);
                if (this.ReturnState != null)
                {
                    this.NavigationService.NavigateTo(this.ReturnState);
                    return;
                }
                var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Services.ICallReportService>();
                if (!callReportService.IsMediaPageFromAccounts)
                {
                    this.NavigationService.GoBack();
                }
                else
                {
                    this.NavigationService.Pop();
                    this.NavigationService.GoBack();
                }
                callReportService.ClearMediaPageFromAccountsFlag();

            }
        }

        void OpenSuccessPill(KnownCommand commandName)
        {
           
        }

        #region Sample Opt In

        /// <summary>
        /// Creates a call sample for the given product. Negative sample prevention is not applied to a child call
        /// of a unique group call when samples are enabled on save or on sign save.
        /// </summary>
        /// <param name="sample">The sample for which we create a call sample object</param>
        /// <param name="prod">The product for which this sample is being distributed</param>
        /// <returns>A call sample object for the given sample and product</returns>
        public Call.CallSample CreateCallSample(MCallSample sample, Call.CallProduct prod)
        {
            // A child call of a unique group parent that has samples enabled on save or on sign
            // save creates its samples without negative-sample prevention.
            bool signatureShouldBeRequired = this.IsChildCallMode && (this.ParentVM?.IsGroupUnique ?? false) && (EnableSamplesOnSignSave || EnableSamplesOnSave);
            return new Call.CallSample(sample, prod, _isPreventNegSampleEnabled && !signatureShouldBeRequired);
        }

        #endregion

        // Do the save - this is the part that differs per VM and varies from call to call
        public override bool DoSave(bool allowAutoSend = true)
        {
            // Mass detail mode records its detail calls and skips the rest of the save.
            if (IsMassDetailMode)
                return RecordDetailCalls();

            // The status is set again from CommandName because DoSave can be reached from Save or
            // from an override path, and it must match the command either way.
            if (this.CommandName == KnownCommand.Submit)
                _call.call2_status__v = "submitted__v";
            else
                _call.call2_status__v = "saved__v";

            // Stamp child values in model
            initAddDetails();

            // The call type depends on whether this call is a child of a unique group call.
            _call.call_type__v = Entity.InitCallType(IsGroupUniqueChild);

            // The CLM flag is only ever set here, never cleared, so a call that once had key
            // messages keeps it.
            if (_callCLMKeyMessages.Count > 0)
            {
                _call.clm__v = true;
            }

            // GA only for calls
            stampingParentCallForGA();

            // handle negative inventory
            processExpense();

            // handle Multichannel Negative Inventory
            processMultiExpense();

            // save followups
            processFollowups();

            // save call followups
            processCallFollowups();

            // save insights
            ProcessCommercialInsights();

            updateCallSampleAccount();

            // GPS
            doGPSStamping();

            stampMedicalDiscussionField();

            SaveCallActionItems();
            SaveDocumentedInterests();

            // Put everything into a list.
            var saveList = new List<SObject>();
            // The parent call goes into the list first, ahead of the attendee, location and
            // removed calls.
            saveList.Add(_call);

            // Create Call Channel Formula value for the calls that are not saved
            if(CallChannelUtils.IsRequiredCallChannelPickerEnabled &&
                CallChannelUtils.IsCallChannelFormulaEnabled &&
                Entity.AttendeeCall?.Call != null )
            {
                Entity.AttendeeCall.Call.SetCallChannelFormulaValue();
            }

            // Attendees
            foreach (var entity in _attendees.Union(_locations))
            {
                if (!entity.SkipSavingCallForCLM)
                {
                    entity.SaveCall(IsGroupUnique);

                    if (entity.AttendeeCall != null && entity.AttendeeCall.Call != null)
                    {
                        saveList.Add(entity.AttendeeCall.Call);
                    }

                    
                }
                
            }

            // Stamping runs after the attendee and location calls are built, so those calls can be
            // stamped as well as the parent.
            StampAgenticCallEnabled();

            // The remote meeting is synced with the server and the code blocks until it finishes;
            // this is skipped during clone validation.
            if (!InCloneValidation &&
                PerformRemoteMeetingActionsOnCallSave &&
                this.RemoteMeetingVM != null)
            {
                var result = AsyncHelpers.RunSync(() => this.RemoteMeetingVM.UpdateRemoteMeetingWithServerAsync());
                var meetingScheduled = result.RemoteMeetingScheduled;
                if (!meetingScheduled
                    && this.Call != null
                    && this.Call.RemoteMeetingType != RemoteMeetingType.None)
                {
                    // A failed schedule shows a Teams or Engage message, but the save still goes
                    // ahead.
                    var errorTitle = this.Call.RemoteMeetingType == RemoteMeetingType.MicrosoftTeams
                        ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULING_FAILED,
                            MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Scheduling Failed")
                        : MessageManager.getMessageCatalogWithDefault(nameof(DefaultMessages.meeting_not_scheduled_title__v),
                            MessageCatalogConstants.MSG_CAT_ENGAGE__V, "Engage Meeting Not Scheduled");
                    var message = this.Call.RemoteMeetingType == RemoteMeetingType.MicrosoftTeams
                        ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_REMOTE_MEETING_SCHEDULING_FAILED_MS_TEAMS,
                            MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Microsoft Teams meeting failed to schedule. Please try again.")
                        : MessageManager.getMessageCatalogWithDefault(nameof(DefaultMessages.engage_meeting_not_scheduled__v),
                            MessageCatalogConstants.MSG_CAT_ENGAGE__V, "Engage Meeting could not be scheduled");
                    var messageBox = new View.Controls.TortenexMessageOK(errorTitle, message);
                    messageBox.Show();
                }
            }

            // handle any removed calls
            if (RemovedAttendee != null && RemovedAttendee.AttendeeCall != null)
            {
                // A removed attendee saves its call with a unique-group flag of false and is added
                // to the list.
                RemovedAttendee.SaveCall(false);
                saveList.Add(RemovedAttendee.AttendeeCall.Call);
            }
            // Removed calls whose id is already in the list are not added twice; the rest are
            // marked deleted and linked to this call's id before being saved.
            foreach (var removedCall in RemovedCalls)
            {
                // do not add if already in the save list
                if (saveList.FirstOrDefault(x => x.id == removedCall.id) == null)
                {
                    removedCall.IsDeleted = true;
                    removedCall.Parent_Id = _call.id;
                    saveList.Add(removedCall);
                }
            }

            //if Is channel Applicable on entity then save entity
            //- for call Agenda account, If channel field policy is there then entity need to save.
            Entity.SaveCall(false);

            // Don't save VTrans files or sample data in PreSave mode.
            if (InCloneValidation)
                return true;

            // Save records
            bool ret = false;
            // A child call hands its entity to the parent VM, which saves parent and child
            // together; VTrans files, photos, formula fields and updateMCA are then left to the
            // parent.
            if (IsChildCallMode && ParentVM != null)
            {
                ret = ParentVM.SaveFromChildCall(Entity);
            }
            else
            {
                // Create VTrans files
                Utils.VTransUtil.CreateVTransFile(saveList, RelatedChildrenToSave(), DataSvc);

                // Photos are saved after the VTrans files are created and before formula fields
                // are calculated and the records are saved.
                SavePhotoAttachmentsIfNeeded();

                // do Call Formula Fields
                CalculateFormulaFields(saveList);

                // Do Save
                ret = DataSvc.Save(saveList, RelatedChildrenToSave());

                // Sample limits and non-related objects are updated only after a successful save.
                // Limits are updated for attendees and locations, non-related objects only for
                // attendees.
                if (ret == true)
                {
                    Entity.UpdateSampleLimits();
                    Entity.UpdateNonRelatedObjects();
                    foreach (var entity in _attendees.Union(_locations)) entity.UpdateSampleLimits();
                    foreach (var entity in _attendees) entity.UpdateNonRelatedObjects();
                }
                // updateMCA runs whether or not the save succeeded.
                updateMCA();
            }

            // Record action log
            if (ret == true)
            {
                // Success and failure each write an action log entry with the command name and
                // call id.
                Service.ActivityLog.updateActionLog(
                    this.CommandName.ToString(),
                    "call2__v",
                    $"{CommandName.ToString()} Call {this._call.id}");

                // Only a top-level call sends the receipt email, triggers auto-send and notifies
                // the call report service.
                if (!IsChildCallMode)
                {
                    AutoSendSubmit(allowAutoSend);
                    var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Services.ICallReportService>();
                    callReportService.AfterCallReportSave();
                }

                // A call saved while in Loaded state moves to Refresh; other states are left
                // alone.
                if (VMState == eObjectState.Loaded)
                {
                    //Change VMState to Refresh once call is saved in Load mode.
                    VMState = eObjectState.Refresh;
                }

            }
            else
            {
                Service.ActivityLog.updateActionLog(
                    this.CommandName.ToString(),
                    "call2__v",
                    $"failed to {CommandName.ToString()} Call {this._call.id}");
            }

            return ret;
        }
        /// <summary>
        /// The receipt email is sent only for Submit, and auto-send runs when allowAutoSend is
        /// true, for both Save and Submit.
        /// </summary>
        protected async Task AutoSendSubmit(bool allowAutoSend)
        {
            if (this.CommandName == KnownCommand.Submit)
            {
                await SaveReceiptEmail();
            }

            if (allowAutoSend)
            {
                AutoSendSave();
            }
        }
        protected override void AutoSendSave()
        {
            SeltaVo.Sync.RealTimeSyncUtils.TriggerAutoSend();
        }
        private void stampMedicalDiscussionField()
        {
            // Runs only when the layout has a medical discussion section; discussions without a
            // product are skipped.
            if (this.MetadataProvider.IsControlSectionOnPageLayout("call2__v", this.Call.object_type__v, global::Metadata.ControlSectionType.medical_discussion_section__v))
            {
                List<string> medicalDiscussionDetals = new List<string>();
                foreach (var medicalDiscussion in MedicalDiscussions)
                {
                    if (medicalDiscussion.Product != null)
                    {
                        // A product in a detail group is written with its group in parentheses,
                        // for example "ProdA(GroupX)".
                        string discussionDetails = (medicalDiscussion.Product.HasDetailGroup) ? $"{medicalDiscussion.Product.name__v}({medicalDiscussion.Product.ProductGroup.name__v})" : medicalDiscussion.Product.name__v;
                        medicalDiscussionDetals.Add(discussionDetails);

                    }
                }
                // Entries are sorted and then joined by two spaces, so ["B", "A(G)"] becomes "A(G)
                // B"; with no entries the field is set to an empty string.
                medicalDiscussionDetals.Sort();
                var stringBuilder = new StringBuilder();
                for (int index = 0; index < medicalDiscussionDetals.Count; index++)
                {
                    stringBuilder.Append(medicalDiscussionDetals[index]);
                    if (index != medicalDiscussionDetals.Count - 1)
                        stringBuilder.Append("  ");
                }
                this.Call.medical_discussions__v = stringBuilder.ToString();

            }
        }
        private void StampAgenticCallEnabled()
        {
            // Nothing is stamped unless the call qualifies for the current setting; once it does,
            // the parent call and every attendee and location call are stamped.
            if (!AgenticCallStamping.QualifiesToStamp(_call, AgenticCallStamping.IsAgenticCallEnabled()))
            {
                return;
            }

            AgenticCallStamping.StampAgenticCallEnabled(_call);

            // Stamp agentic_call_enabled__v on all call records (parent and attendees)
            foreach (var entity in _attendees.Union(_locations))
            {
                AgenticCallStamping.StampAgenticCallEnabled(entity.AttendeeCall?.Call);
            }
        }
        /// <summary>
        /// Saves the parent call as saved__v, whatever the command, together with the child's call
        /// merged into the matching attendee. After a successful save, the parent is re-queried
        /// from the data service.
        /// </summary>
        internal bool SaveFromChildCall(Call.VMCallEntity childEntity)
        {
            _call.call2_status__v = "saved__v";

            // save followups
            processFollowups();

            // save call followups
            processCallFollowups();

            // save action items
            SaveCallActionItems();

            // save insighrs
            ProcessCommercialInsights();

            // GPS
            doGPSStamping();

            StampAgenticCallEnabled();

            // Put everything into a list.
            var saveList = new List<SObject>();
            saveList.Add(_call);

            if (childEntity != null)
            {
                // The child is matched to an attendee by entity id. With no match, only the parent
                // call and its related data are saved.
                var attendeeEntity = _attendees.FirstOrDefault(x => x.Entity.id == childEntity.Entity.id);
                if (attendeeEntity != null)
                {
                    attendeeEntity.InitAttendeeCall(childEntity.AttendeeCall.Call);
                    // The child's sample opt-in replaces the attendee's only when it is valid, and
                    // its consent status display is then hidden.
                    if (childEntity.SampleOptInStatusVM.HasValidSampleOptIn)
                    {
                        attendeeEntity.SampleOptInStatusVM = childEntity.SampleOptInStatusVM;
                        attendeeEntity.SampleOptInStatusVM.ShowSampleOptInConsentStatus = false;
                    }
                    attendeeEntity.SyncWithParentCall();
                    attendeeEntity.IsNewChildCallFromCLM = false;
                    saveList.Add(attendeeEntity.AttendeeCall.Call);
                }
            }

            // The call type is always set as for a unique group child here.
            _call.call_type__v = Entity.InitCallType(true);

            initAddDetails();

            // GA only for calls
            stampingParentCallForGA();

            Entity.SaveCall(false);


            // Create VTrans files
            Utils.VTransUtil.CreateVTransFile(saveList, RelatedChildrenToSave(), DataSvc);

            // Save records
            bool ret = DataSvc.Save(saveList, RelatedChildrenToSave());

            // Record action log
            if (ret == true)
            {

                // Stamp objects with sample limits that need updating
                if (childEntity != null)
                {
                    childEntity.UpdateSampleLimits();
                    childEntity.UpdateNonRelatedObjects();
                }

                // updateMCA runs only when the multichannel activity belongs to a different call
                // than this one.
                if (_multiChannelActivity != null && _multiChannelActivity.call__v != this.Call.id)
                {
                    updateMCA();
                }

                // Record action log
                Service.ActivityLog.updateActionLog(
                    this.CommandName.ToString(),
                    "call2__v",
                    $"{CommandName.ToString()} Call {this._call.id}");

                // Requery and update display fields
                DataSvc.SetBindVariables(new List<object>() { _call.id });
                // The saved call is reloaded by its id. When a row comes back, the new object
                // becomes Model and Call, the entity's attendee call points to it, and the
                // property-change handler is attached to it.
                DataSvc.Execute(true);

                var callList = DataSvc.GetSObjects();
                if (callList.Count > 0)
                {
                    Model = this.Call = callList[0] as MCall;
                    Entity.AttendeeCall.Call = this.Call;
                    this.Call.PropertyChanged += Call_PropertyChanged;
                }

                // Set VM State
                VMState = eObjectState.Refresh;

                // Only the success path re-queries the call and sets Refresh; a failed save logs
                // the failure and returns false with the VM unchanged.
                return ret;
            }

            Service.ActivityLog.updateActionLog(
                this.CommandName.ToString(),
                "call2__v",
                $"failed to {CommandName.ToString()} Call {this._call.id}");

            return ret;
        }
        #endregion
    }
}
