/*
 * Handles the save-time and media-launch work of a call report view model. When a receiver is
 * swapped, it moves attendees, follow-ups and expenses to the new entity. It also stamps GPS and
 * CLM-derived fields, splits an expense booked against the all-accounts entry across the real
 * entities, and decides whether delete and sign are offered. Launching media first saves the call,
 * and for a child call it saves the parent first. It then gathers the parent call, its child
 * calls, a key-message display order and the product restriction sets into ";;"-joined strings,
 * which go to the host application's call service on the UI thread. State is shared through fields
 * such as _call, _attendees, _expenses and _followUps, and through ParentVM, which the child-call
 * paths read and save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommonServiceLocator;
using MelneDor.Common.Applications.Utils;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, Email.IEmailReceiptVM, Call.ICallReportForRemoteMeeting, Call.IModal, Tortenex.CrmDesktop.ValroNor.IHpcrVM
    {
        internal void UpdateReceiversForSwapping(Call.VMCallEntity oldEntity, Call.VMCallEntity newEntity)
        {
            // The outgoing entity has its attendee call reset to null before anything else, so it
            // no longer points at this report's call once it leaves the attendee list.
            oldEntity.InitAttendeeCall(null);
            // Any attendee already holding the new entity's id is removed first, so the Add below
            // never leaves two entries for the same entity.
            Call.VMCallEntity found = Attendees.FirstOrDefault(x => x.Entity.id == newEntity.Entity.id);
            if (found != null)
            {
                Attendees.Remove(found);
            }
            Attendees.Add(newEntity);

            // Only the first follow-up whose WhoId matches the old person is retargeted, because
            // FirstOrDefault stops at one match. Any further follow-ups for that person keep the
            // old WhoId.
            Call.VMFollowup followup = _followUps.FirstOrDefault(x => x.Followup.WhoId == oldEntity.PersonId);
            if (followup != null)
            {
                followup.Followup.WhoId = newEntity.PersonId;
            }

            foreach (Call.VMCallExpense expense in _expenses)
            {
                // An expense matches if either its account or its entity reference equals the old
                // entity id. Only the entity reference and the view model's EntityId are
                // rewritten; account__v keeps the old value.
                if (expense.Expense.account__v == oldEntity.Entity.id || expense.Expense.entity_reference_id__v == oldEntity.Entity.id)
                {
                    expense.Expense.entity_reference_id__v = newEntity.Entity.id;
                    expense.EntityId = newEntity.Entity.id;
                }
            }

            // Runs after the list, follow-up and expense changes so that it sees the swapped
            // state.
            UpdateAttendees();
        }

        private void doGPSStamping()
        {
            // Calls created from CLM are skipped here; their location is stamped into the clm_*
            // fields by doCLMGPSStamping instead.
            if (!IsCallCreatedFromCLM)
            {
                if (SeltaVo.ViewModel.Call.VMCallUtils.IsEnableLocationServicesActive == true)
                {
                    if (SeltaVo.ViewModel.Call.VMCallUtils.HasFLSToSubmitLocationFields == true)
                    {
                        // Blocks the calling thread until the async location update finishes, so
                        // the reads below see fresh values.
                        SeltaVo.Utils.AsyncHelpers.RunSync(async () => await SeltaVo.Utils.GeolocatorUtils.getLocationUpdate());

                        if (SeltaVo.Utils.GeolocatorUtils.IsLocationServiceRead == true)
                        {
                            _call.submit_location_latitude__v = SeltaVo.Utils.GeolocatorUtils.LocationServiceLatitude;
                            _call.submit_location_longitude__v = SeltaVo.Utils.GeolocatorUtils.LocationServiceLongitude;
                            // Masking the tick count with Int32.MaxValue clears the sign bit, so a
                            // wrapped (negative) tick count still converts to a non-negative
                            // number of seconds.
                            _call.submit_timestamp__v = (long)(TimeSpan.FromMilliseconds(Environment.TickCount & Int32.MaxValue)).TotalSeconds;
                        }

                    }
                    // The status is stamped whenever location services are enabled, even when
                    // field-level security blocks the coordinates or no location was read. The
                    // status field is then the only trace of why the coordinates are empty.
                    _call.submit_location_services_status__v = SeltaVo.Utils.GeolocatorUtils.LocationServiceStatus;
                }
            }
        }

        private void doCLMGPSStamping()
        {
            // Mirrors the submit stamping but writes the clm_* fields. It has no timestamp and no
            // check for a CLM-created call.
            if (SeltaVo.ViewModel.Call.VMCallUtils.IsEnableLocationServicesActive == true)
            {
                if (SeltaVo.ViewModel.Call.VMCallUtils.HasFLSToCLMLocationFields == true)
                {
                    SeltaVo.Utils.AsyncHelpers.RunSync(async () => await Utils.GeolocatorUtils.getLocationUpdate());

                    if (Utils.GeolocatorUtils.IsLocationServiceRead == true)
                    {
                        _call.clm_location_latitude__v = Utils.GeolocatorUtils.LocationServiceLatitude;
                        _call.clm_location_longitude__v = Utils.GeolocatorUtils.LocationServiceLongitude;
                    }
                }
                // As with the submit status, this is written whenever location services are
                // active, regardless of whether coordinates were stored.
                _call.clm_location_services_status__v = Utils.GeolocatorUtils.LocationServiceStatus;
            }
        }

        /// <summary>
        /// Records details for attending attendees only. The return value is always true; no path
        /// here reports failure.
        /// </summary>
        internal bool RecordDetailCalls()
        {
            foreach (Call.VMCallEntity attendee in _attendees)
            {
                if (attendee.Attending == false)
                    continue;
                attendee.RecordDetails();
                if (ParentVM != null)
                {
                    // When this report is a child call, the same entity's view model in the parent
                    // report has its unique data re-initialised, so the parent reflects the
                    // details just recorded.
                    Call.VMCallEntity attendeeInParentCall = ParentVM.Attendees.FirstOrDefault(x => x.Entity.id == attendee.Entity.id);
                    if (attendeeInParentCall != null)
                    {
                        attendeeInParentCall.InitUniqueData(false);
                    }
                }
            }
            return true;
        }

        private void processFollowups()
        {
            // The loops below assign Parent_Id and add follow-ups on the list returned for
            // "Tasks".
            List<Model.SObject> children = this.Call.GetChild("Tasks");
            foreach (Model.SObject child in children)
            {
                // Deleted tasks are still given the call's id as their parent, so they remain
                // linked to this call when the deletion is saved.
                if (child.IsDeleted == true)
                {
                    child.Parent_Id = this.Call.id;
                }
            }

            foreach (Call.VMFollowup followup in FollowUps)
            {
                // The receiver is looked up by person id among the available receivers. If none
                // matches, or the receiver is not an account, AccountId is left unchanged.
                Call.VMCallEntity receiver = _availableReceivers.FirstOrDefault(x => x.PersonId == followup.Followup.WhoId);
                if (receiver != null && receiver.IsAccount == true)
                    followup.Followup.AccountId = receiver.Entity.id;
                // The Contains check keeps a follow-up that is already among the children from
                // being added a second time on a repeat save.
                if (!children.Contains(followup.Followup))
                    children.Add(followup.Followup);
            }
        }

        private void processExpense()
        {
            // Without an entity list there is nothing to distribute, so expenses are left exactly
            // as entered.
            if (ExpenseEntities == null)
                return;

            // Matches are collected first because the second loop removes from and adds to
            // _expenses, which cannot be done while that same list is being enumerated.
            List<Call.VMCallExpense> expensesToChange = new List<Call.VMCallExpense>();

            foreach (Call.VMCallExpense expense in _expenses)
            {
                // Only expenses booked against the all-accounts entry are split, and only when
                // ExpenseEntities has more than one entry. This keeps count below at least 1 in
                // the division.
                if (expense.Expense.entity_reference_id__v == SeltaVo.Model.MAccount.AccountAll.id && ExpenseEntities.Count > 1)
                {
                    expensesToChange.Add(expense);
                }
            }

            foreach (Call.VMCallExpense expenseToBeChanged in expensesToChange)
            {
                // count is the number of entities excluding the all-accounts entry itself.
                // Example: four entries including all-accounts give count 3.
                int count = ExpenseEntities.Count - 1;
                _expenses.Remove(expenseToBeChanged);
                // Math.Round with no mode uses banker's rounding to two decimals. Example: 100 / 3
                // gives 33.33.
                decimal partial_amount = Math.Round(expenseToBeChanged.Expense.amount__v.Value / count, 2);
                // The last entity absorbs the rounding difference. Example: 100 - 33.33 × 2 gives
                // 33.34, so the parts sum back to 100.
                decimal remainder_amount = expenseToBeChanged.Expense.amount__v.Value - partial_amount * (count - 1);
                foreach (Call.VMCallEntity entities in ExpenseEntities)
                {
                    if (entities.Entity.id == SeltaVo.Model.MAccount.AccountAll.id)
                        continue;

                    // count is decremented for each real entity. With count 3, the first two
                    // entities see 2 and 1 and get new 33.33 expenses, and the third sees 0 and
                    // takes the remainder.
                    if (--count > 0) // not the last entity
                    {
                        Model.MCallExpense newExpense = SeltaVo.Model.SObjectBuilder.CreateNewInstance("call2_expense__v", expenseToBeChanged.Expense.object_type__v) as Model.MCallExpense;
                        newExpense.amount__v = partial_amount;
                        newExpense.entity_reference_id__v = entities.Entity.id;
                        newExpense.type__v = expenseToBeChanged.Expense.type__v;
                        newExpense.note__v = expenseToBeChanged.Expense.note__v;
                        newExpense.local_currency__sys = this.Model.local_currency__sys;
                        _expenses.Add(new Call.VMCallExpense(newExpense, entities));
                    }
                    else // remainder entity
                    {
                        // The remainder entity reuses the original expense record rather than
                        // creating a new one, so the original keeps its identity and is just
                        // re-pointed and re-valued.
                        expenseToBeChanged.Expense.amount__v = remainder_amount;
                        expenseToBeChanged.Expense.entity_reference_id__v = entities.Entity.id;
                        _expenses.Add(new Call.VMCallExpense(expenseToBeChanged.Expense, entities));
                    }
                }
            }
        }

        private void processMultiExpense()
        {
            // The multi-expense rules live in a service resolved from the service locator, which
            // receives this whole view model to read and change.
            var expenseService = CommonServiceLocator.ServiceLocator.Current.GetInstance<Service.ICallMultiExpenseService>();
            expenseService.ProcessMultiExpenses(this);
        }

        private void updateMCA()
        {
            try
            {
                if (_multiChannelActivity != null)
                {
                    CLM.VMCLM.UpdateMultiChannelActivitySavedForLaterfield(_multiChannelActivity, false, this.Call.id);
                }
            }
            catch (Exception)
            {
                //since Save for Later is auto-saving and does not attempt to validate data,
                //the MCA may be partially or not populated at all which may cause some exceptions due to missing data.
                //We need to catch the exception to allow the Call2 to Save for Later and not crash the application.
            }
        }

        /// <summary>
        /// Returns the relationship names whose child records are saved with the call.
        /// SendLocalCallToHostApp also passes this set when loading child calls, so both paths see
        /// the same children.
        /// </summary>
        protected override ISet<string> RelatedChildrenToSave()
        {
            return new HashSet<string>()
            {
                "call2_detail__vr",
                "call2_sample__vr",
                "call2_key_message__vr",
                "call_documented_interests__vr",
                "call2_discussion__vr",
                "call_objectives__vr",
                "call2_expense__vr",
                "expenses__vr",
                "call_clickstreams__vr",
                "medical_discussion__vr",
                "medical_inquiry_fulfillment_response__vr",
                "tasks",
                "call_followup_tasks__vr",
                "action_items__vr",
                "commercial_insights__vr"
            };
        }

        private void StampCLMDerivedFields()
        {
            // For group calls the detail strings are rebuilt first, and the CLM flag is true if
            // any attending attendee is a CLM call. For other calls, the flag is true when the
            // call has any CLM key messages.
            if (IsGroupUnique == true)
            {
                initAddDetails();
                Call.clm__v = Attendees.Any(x => x.Attending == true && x.IsCLMCall() == true);
            }
            else
                Call.clm__v = _callCLMKeyMessages.Count > 0;
            // Call type is derived from the entity, with IsGroupUniqueChild passed in. Detailed
            // products come from DetailedProductsVod, which initAddDetails fills for group calls.
            Call.call_type__v = Entity.InitCallType(IsGroupUniqueChild);
            Call.detailed_products__v = DetailedProductsVod;
        }

        private void initAddDetails()
        {
            // The helper result is computed even for group calls but only used outside them. For
            // group calls only DetailedProductsVod is rebuilt, and AddDetails is left unchanged.
            KeyValuePair<string, string> addDetailsPair = SeltaVo.ViewModel.Call.VMCallUtils.InitAddDetails(CallCLMKeyMessages, CallDetails, Call.IsNew_vod);

            if (IsGroupUnique == false)
            {
                AddDetails = addDetailsPair.Key;
                DetailedProductsVod = addDetailsPair.Value;
            }
            else
            {
                // track holds product keys already seen, so each product appears once even when
                // several attendees or messages reference it.
                var track = new HashSet<string>();
                var productNames = new List<string>();
                var res = new StringBuilder();

                foreach (Call.VMCallEntity vm in _attendees)
                {
                    if (vm.Attending == true)
                    {
                        foreach (Call.CallKeyMessage km in vm.CallCLMKeyMessages)
                        {
                            // For key messages where HasProducts returns false, the product names
                            // are taken from the message's UserProducts.
                            if (!km.KeyMessage.HasProducts())
                            {
                                foreach (Model.MProduct product in km.KeyMessage.UserProducts)
                                {
                                    string productKey = product.ProductKey;
                                    if (!track.Contains(productKey))
                                    {
                                        track.Add(productKey);
                                        productNames.Add(product.ToDetailName());
                                    }
                                }
                            }
                        }

                        foreach (Call.CallDetail cd in vm.CallDetails)
                        {
                            // Call details without a product, or with a product that has an empty
                            // id, are skipped.
                            if (cd.Product != null && string.IsNullOrEmpty(cd.Product.id) == false)
                            {
                                string productKey = cd.Product.ProductKey;
                                if (!track.Contains(productKey))
                                {
                                    track.Add(productKey);
                                    productNames.Add(cd.Product.ToDetailName());
                                }
                            }
                        }
                    }
                }

                // Names are sorted and joined with two spaces. Example: "Beta" and "Alpha" become
                // "Alpha  Beta".
                productNames.Sort();
                foreach (string s in productNames)
                {
                    if (res.Length > 0)
                        res.Append("  ");
                    res.Append(s);
                }
                DetailedProductsVod = res.ToString();
            }
        }

        public override bool ShowAddAttachment()
        {
            // The base rule is checked last, so attachments are offered only when the description
            // page control exists and its layout includes the attachment section.
            return DescrPageControl != null && DescrPageControl.IsAttachmentOnLayout == true && base.ShowAddAttachment();
        }

        private void stampingParentCallForGA()
        {
            if (IsGroupUnique == true)
            {
                // Same flag as the group branch of StampCLMDerivedFields, but without rebuilding
                // the detail strings.
                bool isClmCallForGA = Attendees.Any(x => x.Attending && x.IsCLMCall());
                Call.clm__v = isClmCallForGA;
            }
        }

        public override void Delete(bool goBack)
        {
            // The returned task is discarded, so callers of Delete do not wait for the end-call
            // prompt or the deletion, and exceptions from DeleteAsync are not observed here.
            _ = DeleteAsync(goBack);
        }

        public async Task DeleteAsync(bool goBack)
        {
            var result = await ServiceLocator.Current.GetInstance<MelneDor.HostApp.Applications.ViewModels.Interfaces.ICallModeVM>().EndCall();

            // If ending the active call mode is aborted, nothing is deleted or disassociated.
            if (result == Tortenex.CrmDesktop.Common.Features.ExecResult.Abort)
            {
                return;
            }
            if (this.CallObjectives.Count > 0)
            {
                // An objective belongs to this call if its call2__v matches the call id, or the
                // mobile id when that is set. This matters for calls whose objectives reference
                // the mobile id.
                IEnumerable<Call.VMCallObjectiveInCallReport> associatedCallObjectives = this.CallObjectives
                    .Where(x => (x.Model as Model.MCallObjective).call2__v == this.Call.id
                    || (!string.IsNullOrEmpty(this.Call.mobile_id__v) && (x.Model as Model.MCallObjective).call2__v == this.Call.mobile_id__v));
                if (associatedCallObjectives.Count() > 0)
                {
                    Utils.CallObjectiveUtils.DisassociateCallObjectives(associatedCallObjectives.Select(x => x.Model as Model.MCallObjective));
                }
            }
            // Objectives are disassociated before the base delete runs, so they are detached while
            // the call record still exists.
            base.Delete(goBack);
        }

        private void RefreshDeleteStatus()
        {
            if (VMState == Metadata.eObjectState.editState)
            {
                if (IsChildCallMode == true)
                {
                    DeleteCmdVM.IsShowing = false;
                }
                else if (IsGroupUnique == true && HasSignedAttendee == true || (IsGroupUnique && HasUUIDPopulatedAttendee == true)
                    || (IsPersonCall() && Entity.IsAsyncRemoteSignatureRequestPending == true))
                {
                    // We need to check for IsGroupUnique before HasSignedAttendee because there are times that HasSignedAttendee is true for non-group unique calls, like for example
                    // 1. Non group account call
                    // 2. Add attendees and add 'me' as an attendee later than the person who can sign on the call
                    DeleteCmdVM.IsShowing = false;
                }
                else
                {
                    // Only in the remaining edit-state case does the call's own deletability
                    // decide.
                    DeleteCmdVM.IsShowing = this.Call.IsDeleteable();
                }
            }
            else
            {
                DeleteCmdVM.IsShowing = false;
            }

            // IsDeleteEnabled always mirrors the button's visibility after each refresh.
            IsDeleteEnabled = DeleteCmdVM.IsShowing;
        }

        protected override void LaunchMediaAction()
        {
            InitiateStartMedia(false);
        }

        /// <summary>
        /// Fetches the 'Start Media' label from label catalog if set otherwise returns default value.
        /// </summary>
        /// <returns>Start media label from catalog.</returns>
        protected string GetLaunchMediaButtonLabel()
        {
            return Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_START_MEDIA,
                Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Start Media");
        }

        /// <summary>
        /// Validates all the conditions for starting a CLM session. Once validated launches media.
        /// </summary>
        /// <param name="skipValidation">Whether validation should be skipped for required samples/discussion topics while
        /// launching media. (Used by group capture call where attendees are added to different accounts, each
        /// attendee can be launched at a time and group capture is considered complete only when all attendees
        /// are accessed for CLM.)</param>
        /// <returns>Whether media is launched.</returns>
        public async Task<bool> InitiateStartMedia(bool skipValidation, bool triggerNavigation = true)
        {
            // Media can only be launched for an existing entity in edit mode; otherwise the method
            // returns false without any message.
            if (Entity != null && IsEditMode())
            {
                CLM.ErrorCode errorCode;
                if (CLM.VMCLM.CanLaunchCLM(this, skipValidation, out errorCode))
                {
                    if (IsChildCallMode)
                    {
                        // Save the child call first if it has not been saved yet.
                        // This is necessary because CLM depends on the child call to exist
                        Call.VMCallEntity childAccount = ParentVM.Attendees.FirstOrDefault(x => x.Entity.id == Entity.Entity.id);
                        if (childAccount == null)
                        {
                            // The parent save creates this child call. The flags then mark it as
                            // existing and changed, so returning to it saves an update rather than
                            // an insert.
                            ParentVM.DoSave(false);
                            // if we need to save because it is a new child call, mark it as needing an update when return to the call
                            Call.IsNew_vod = false;
                            Call.IsChanged_vod = true;
                        }
                        else
                        {
                            // The flag is set only for the duration of the parent save, so the
                            // parent skips re-saving this child while CLM prepares, and it is
                            // reset immediately afterwards.
                            childAccount.SkipSavingCallForCLM = true;
                            ParentVM.DoSave(false);
                            childAccount.SkipSavingCallForCLM = false;
                        }
                    }

                    // Media launches only if this call saves. A failed save falls through and
                    // returns false.
                    if (DoSave(false))
                    {
                        return await SendLocalCallToHostApp(triggerNavigation);
                    }
                }
                else
                {
                    CLM.VMCLM.ShowCannotLaunchMediaError(this.Account);
                }
            }

            return false;
        }

        public void BringLibraryToFront()
        {
            // The window call is marshalled onto the UI thread, so this can be called from
            // background code.
            SeltaVo.Utils.ThreadingUtil.RunOnUI(() =>
            {
                ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Views.Features.ICrmWindowProvider>().BringRootToFront();
            });
        }

        public async Task<bool> SendLocalCallToHostApp(bool triggerNavigation = true)
        {
            UpdateAllowedProducts();
            var allowedProdutsOnCall = AllowedProdutsOnCall;
            // For a child call, all shared data comes from the parent report, and this.Call is
            // used only to mark which call is selected.
            VMCallReport vmParentCallReport = this.IsChildCallMode ? this.ParentVM : this;
            if (vmParentCallReport == null)
            {
                return false;
            }
            try
            {
                var parentCallInfo = new MelneDor.Common.Applications.Models.ClmCallReportInfo()
                {
                    CallId = vmParentCallReport.Call.id,
                    AccountId = vmParentCallReport.Call.account__v,
                    RemoteMeetingType = vmParentCallReport.Call.remote_meeting_type__v,
                    IsUniqueActivitiesCall = vmParentCallReport.Call.zvod_unique_group_activities__v,
                    IsSelectedCall = this.Call.id == vmParentCallReport.Call.id
                };
                string accountName = vmParentCallReport.Call.entity_display_name__v;
                string mobileId = vmParentCallReport.Call.mobile_id__v;
                string allowedProductsString = string.Empty;
                if (allowedProdutsOnCall.Count > 0)
                {
                    // Products are joined with ";;". Example: A and B give "A;;B".
                    allowedProductsString = string.Join(";;", allowedProdutsOnCall);
                }

                HashSet<string> compileProductsOnTSF = new HashSet<string>();
                HashSet<string> compileRestrictedProducts = new HashSet<string>();
                HashSet<string> compileSegmentationProducts = new HashSet<string>();
                bool tsfActive = false;
                int minimumDisplayOrder = 0;
                string compileProductsOnTSFString;
                string compileRestrictedProductsString;
                string compileSegmentationProductsString;
                List<MelneDor.Common.Applications.Models.ClmCallReportInfo> childCallInfos;
                //CALL OBJ: setting minimum display order for key message
                if (vmParentCallReport.IsGroupUnique)
                {
                    int minDisplayOrder = 0;
                    foreach (Call.VMCallEntity attendee in vmParentCallReport.Attendees)
                    {
                        if (!attendee.IsAccount || !attendee.Attending)
                            continue;

                        // Use Max display order of all messages so we ensure all calls a live meeting can produce will have minimumDisplayOrder greater than any message
                        minDisplayOrder = Math.Max(minDisplayOrder, attendee.CallCLMKeyMessages.Max(x => x.CallKey.display_order__v) ?? 0);
                    }
                    minimumDisplayOrder = minDisplayOrder;
                }
                else
                {
                    // For a call without CLM key messages this yields 0.
                    minimumDisplayOrder = vmParentCallReport.CallCLMKeyMessages.Max(x => x.CallKey.display_order__v) ?? 0;
                }

                //initializing product to restrict
                if (vmParentCallReport.Entity.AllowedProductsOnTSF.Count > 0)
                {
                    // The parent entity's TSF products seed the allowed set and switch tsfActive
                    // on, so later attendees intersect with it rather than widen it.
                    compileProductsOnTSF.UnionWith(vmParentCallReport.Entity.AllowedProductsOnTSF);
                    tsfActive = true;
                }
                compileRestrictedProducts.UnionWith((vmParentCallReport.Entity.RestrictedProducts));
                if (vmParentCallReport.Entity.IsAccount == true)
                {
                    compileSegmentationProducts.UnionWith(((Model.MAccount)vmParentCallReport.Entity.Entity).Segmentations);
                }

                foreach (Call.VMCallEntity attendee in vmParentCallReport.Attendees)
                {
                    if (attendee.Attending == false)
                        continue;

                    // Only restrict products for group capture calls for the selected account
                    if (vmParentCallReport.IsGroupUnique && (attendee.AttendeeCallObject.id != this.Call.id))
                        continue;

                    //compile allowed products from attending attendees
                    if (attendee.AllowedProductsOnTSF.Count > 0)
                    {
                        // Once a TSF list exists, each further list narrows it. Example: {A,B}
                        // intersected with {B,C} leaves {B}. Restricted products, by contrast,
                        // always accumulate.
                        if (tsfActive)
                            compileProductsOnTSF.IntersectWith(attendee.AllowedProductsOnTSF);
                        else
                            compileProductsOnTSF.UnionWith(attendee.AllowedProductsOnTSF);

                        tsfActive = true;
                    }
                    compileRestrictedProducts.UnionWith(attendee.RestrictedProducts);
                }

                //processing the sets before producing serialized string
                compileProductsOnTSFString = string.Empty;
                if (tsfActive)
                {
                    if (compileProductsOnTSF.Count > 0)
                    {
                        compileProductsOnTSFString = string.Join(";;", compileProductsOnTSF);
                    }
                    else
                    {
                        // "NO PRODUCTS" marks the case where TSF applies but the intersection is
                        // empty. An empty string is used when TSF does not apply at all.
                        compileProductsOnTSFString = "NO PRODUCTS";
                    }
                }
                compileRestrictedProductsString = string.Empty;
                if (compileRestrictedProducts.Count > 0)
                {
                    compileRestrictedProductsString = string.Join(";;", compileRestrictedProducts);
                }
                compileSegmentationProductsString = string.Empty;
                if (compileSegmentationProducts.Count > 0)
                {
                    compileSegmentationProductsString = string.Join(";;", compileSegmentationProducts);
                }

                // Build child call info
                childCallInfos = new List<MelneDor.Common.Applications.Models.ClmCallReportInfo>();
                // Child calls are loaded from the repository by the parent id and mobile id. Each
                // is flagged as a child, and as selected when it is the call being launched.
                IEnumerable<Model.MCall> childCalls = Repository.RepoCallReports.LoadChildCall(vmParentCallReport.Call.id, mobileId, this.DataSvc, RelatedChildrenToSave());
                foreach (Model.MCall childCall in childCalls)
                {
                    var childCallInfo = new MelneDor.Common.Applications.Models.ClmCallReportInfo()
                    {
                        CallId = childCall.id,
                        AccountId = childCall.account__v,
                        IsChildCall = true,
                        IsSelectedCall = childCall.id == this.Call.id
                    };
                    childCallInfos.Add(childCallInfo);
                }

                return await this.LaunchMedia(accountName, parentCallInfo, minimumDisplayOrder, compileRestrictedProductsString, compileSegmentationProductsString, compileProductsOnTSFString, allowedProductsString, childCallInfos, triggerNavigation);
            }
            catch (Exception ex)
            {
                // Any failure while building the launch data or launching is logged and reported
                // as false rather than thrown.
                ServiceLocator.Current.GetInstance<MelneDor.Common.Wrappers.ILogWrapper>().WriteException(ex);
                return false;
            }
        }

        private async Task<bool> LaunchMedia(string accountName, MelneDor.Common.Applications.Models.ClmCallReportInfo parentCallInfo, int minimumDisplayOrder, string restricted_Product_Names_vod__x, string segmentations_vod__x, string tsf_Allowed_Products_vod__x, string allowed_Products_vod__c, List<MelneDor.Common.Applications.Models.ClmCallReportInfo> childCalls, bool triggerNavigation)
        {
            bool startOfflineMode = false;
            // The host call service runs on the UI thread. Its result is carried out through the
            // captured local, because the UI delegate itself returns nothing.
            await SeltaVo.Utils.ThreadingUtil.RunOnUIAsync(async () =>
            {
                startOfflineMode = await ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Services.ICallReportService>().ThrowIfNull().StartCallModeOffline(accountName, parentCallInfo, minimumDisplayOrder, restricted_Product_Names_vod__x, segmentations_vod__x, tsf_Allowed_Products_vod__x, allowed_Products_vod__c, childCalls, triggerNavigation);

                if (triggerNavigation)
                {
                    // The main window is brought to the front only when navigation was requested.
                    ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Views.Features.ICrmWindowProvider>().BringToFront(Tortenex.CrmDesktop.Common.Features.AppWindowType.Main, false);
                }
            });
            return startOfflineMode;
        }

        public bool RefreshIsSignEnabled()
        {
            // Many scenarios where sign does not make sense, starting with unsaved new calls
            if (this.VMState == Metadata.eObjectState.newState || _call == null)
            {
                // Each branch sets IsSignEnabled and returns the same value, so the property and
                // the return value always agree.
                IsSignEnabled = false;
                return false;
            }

            // Many scenarios where sign should be disabled because of a read-only field
            global::Metadata.SeltaVo.Metadata.VaultObject.Field signFieldDef = this.MetadataProvider.GetFieldDefn("call2__v", "signature__v", true);
            // Both the signature and signature-date fields must exist and be editable. Either one
            // being read-only disables sign.
            if (signFieldDef == null || signFieldDef.Editable == false)
            {
                IsSignEnabled = false;
                return false;
            }
            signFieldDef = this.MetadataProvider.GetFieldDefn("call2__v", "signature_date__v", true);
            if (signFieldDef == null || signFieldDef.Editable == false)
            {
                IsSignEnabled = false;
                return false;
            }

            // Medical Event only allows signing when sample only call
            if (Entity.Entity.SObjName == "medical_event__v")
            {
                // For medical events, Samples_SignOptional alone decides.
                IsSignEnabled = Samples_SignOptional;
                return Samples_SignOptional;
            }

            // [iPad] Sign is incorrectly enabled for Users as an Account
            if (Entity.Entity.SObjName == "person__sys" || Entity.Entity.SObjName == "user__sys")
            {
                IsSignEnabled = false;
                return false;
            }

            // Archived products make sign obsolete. We allow the sign button for BRCs in case there are archived BRCs.
            if (!Samples_SignOptional && (Samples_NoSamples || SampleProducts.Count == 0)
                && (Samples_NoAltSamples || AltSampleProducts.Count == 0)
                && (Samples_NoHighValuePromotions || HVPromoProducts.Count == 0)
                && (Samples_NoBRC || BRCProducts.Count == 0))
            {
                IsSignEnabled = false;
                return false;
            }

            if (!IsGroupUnique)
            {
                // disable signing on old or remote signature call
                if (DisableSignButton && _call.signature_date__v != null)
                {
                    IsSignEnabled = false;
                    return false;
                }

                if (!string.IsNullOrEmpty(_call.sample_card__v) || !string.IsNullOrEmpty(_call.sample_send_card__v))
                {
                    IsSignEnabled = false;
                    return false;
                }

                // Disable sign button only when sampling limits are configured and already signed
                if (IsSampleCall() && SeltaVo.ViewModel.Call.VMCallUtils.IsSampleLimitsConfigured() && _call.signature_date__v != null)
                {
                    IsSignEnabled = false;
                    return false;
                }

                // disable signing on call2 with captured remote signature flag = true;
                if (_call.signature_captured_remotely__v == true)
                {
                    IsSignEnabled = false;
                    return false;
                }

                if (Samples_SignOptional)
                {
                    IsSignEnabled = true;
                    return true;
                }

                // A sample call enables sign only with a sample receiver or as a high-value
                // promotion sample-only call. A non-sample call needs details and the sign-details
                // setting.
                if (IsSampleCall())
                {
                    if (SampleReceiver != null)
                    {
                        IsSignEnabled = true;
                        return true;
                    }
                    else if (IsHVPromoSampleOnlyCall())
                    {
                        IsSignEnabled = true;
                        return true;
                    }
                }
                else if (CallDetails.Count > 0 && Detailing_SignDetails)
                {
                    IsSignEnabled = true;
                    return true;
                }

                IsSignEnabled = false;
                return false;
            }
            else
            {
                // For group calls, sign is enabled as soon as one attendee allows it. Otherwise it
                // is disabled.
                foreach (Call.VMCallEntity vm in Attendees)
                {
                    if (vm.EnableSign() == true)
                    {
                        IsSignEnabled = true;
                        return true;
                    }
                }

                return IsSignEnabled = false;
            }
        }

        /// <summary>
        /// Fetches the Sign label from label catalog if set otherwise returns default value.
        /// </summary>
        /// <returns>Sign label from catalog.</returns>
        protected string GetSignButtonLabel()
        {
            return Settings.MessageManager.getMessageCatalogWithDefault(Settings.MessageCatalogConstants.MSG_TABLET_SIGN,
                Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Sign");
        }

        public void ClearSignature()
        {
            _call.ClearSignature();
            // The signature is cleared on the model first. If the save then fails, no navigation
            // happens, and the cleared values stay only in memory.
            if (DoSave(false) == false) return;
            VMCallReport clearedSignatureCall;
            if (IsChildCallMode)
            {
                // A child call returns to a stored state or to the parent if asked to. Otherwise
                // it is rebuilt in edit mode.
                if (ReturnToParentcall && ReturnState != null)
                {
                    NavigationService.NavigateTo(ReturnState);
                    return;
                }
                else if (ReturnToParentCallAfterSign)
                {
                    NavigationService.Navigate("call2__v", ParentVM);
                    return;
                }
                else
                {
                    clearedSignatureCall = CreateChildCallVMAfterSave(Metadata.eObjectState.editState);
                }
            }
            else
            {
                // A fresh edit-state view model is built by id, so the reopened report reflects
                // the saved, unsigned call.
                clearedSignatureCall = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(this.Model.id,
                    "call2__v", this.Model.object_type__v, Metadata.eObjectState.editState, CreateEmailInfoParam()) as VMCallReport;
            }
            NavigationService.Navigate("call2__v", clearedSignatureCall);
        }
    }
}
