/*
 * Backs a call report screen by handling several concerns over the shared call state (Call/Model,
 * Attendees, _childCalls, RelatedOrders, CommercialInsights). It opens the share-link dialog,
 * joins a remote meeting, matches the call's address against the location's addresses and picks a
 * default business location for new person calls. It builds the attendee lists for medical insight
 * and inquiry, can switch a saved call to editable, and works out the client signature status. It
 * loads the call's top-level orders and opens one only after the call saves, and it stamps open
 * remote CLM session details onto the calls. It also manages commercial insights;
 * InitCommercialInsights fills the list before refreshing the account picklist, which clears
 * account values that are no longer offered.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views.Windows;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement;
using DataModelsShared.RemoteSignature;
using static DataModelsShared.RemoteSignature.CheckForSignatureCaptureResult;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {
        /// <summary>
        /// Awaits the share dialog built from the link, user id and call id; any exception is
        /// logged and turns into false, so a caller cannot tell a failure from a false dialog
        /// result.
        /// </summary>
        public async Task<bool> ShowShareLinkWindow(string userId, string callId, string link, WindowBase parentWindow)
        {
            bool retVal;

            try
            {
                retVal = await ShareLinkWindow.ShowDialog(new ShareLinkProperties(link, userId, callId), parentWindow);
            }
            catch (Exception ex)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error(ex);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only when RemoteMeetingVM exists, reports CanJoinMeeting, and the join
        /// completes without throwing; a failed join is logged with the call id rather than
        /// rethrown.
        /// </summary>
        public async Task<bool> JoinMeeting()
        {
            bool retVal = false;

            try
            {
                if (RemoteMeetingVM?.CanJoinMeeting == true)
                {
                    await RemoteMeetingVM.JoinRemoteMeetingAsync();
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                RemoteMeetingUtils.LogAction("Join Meeting", "Join failed: " + ex.Message, Call.id);
            }

            return retVal;
        }

        /// <summary>
        /// Gets the call address (CallLocation.Addresses) as the internal AddressID is what identifies the address (not the order).
        /// </summary>
        public MAddress GetMatchedCallLocationAddress()
        {
            // Group and child calls skip matching entirely and return CallAddress unchanged.
            if (IsGroupCall() || IsChildCallMode)
            {
                return CallAddress;
            }

            // Matching runs only when the location, its address list and a real call address (not
            // AddressNone) are all present; otherwise AddressNone is returned at the end.
            if (CallLocation != null && CallLocation.Addresses != null && CallAddress != null && CallAddress != MAddress.AddressNone)
            {
                // When a state distributor address is allowed it wins before any text matching is
                // tried.
                if (IsStateDistribAddrAllowed) return StateDistribAddress;

                // The first pass takes the first location address that SameText reports as
                // matching the call address.
                var address = CallLocation.Addresses.FirstOrDefault(x => CallAddress.SameText(x));

                // Use Address with SameTextWithOutAddressLine2 incase address line 2 becomes a normalized address
                if (address == null)
                {
                    address = CallLocation.Addresses.FirstOrDefault(x =>
                             CallAddress.SameTextWithoutAddressLine2(x) && string.IsNullOrEmpty(x.street_address_2_cda__v));
                }

                // This can be null when neither pass matches, which callers see differently from
                // the AddressNone returned below.
                return address;
            }

            return MAddress.AddressNone;
        }

        private void SetDefaultBusinessAccountLocationIfNeeded()
        {
            // Defaulting applies only while the call is new, so reopening a saved call never moves
            // its location.
            if (VMState != eObjectState.New)
                return;

            // Requires a person call with no child account, the business-account feature flag, and
            // at least one location to choose from.
            if (Entity?.ChildAccount == null && HasZvodBusinessAccount && IsPersonCall() && Locations.Count > 0)
            {
                // The territory/account row supplies the preferred account; nothing changes when
                // no row exists or its preferred account fails the IsSomething(true) check.
                var tsf = RepoTSF.GetTSFRow(Call.territory__v, Call.account__v);

                if (tsf != null && tsf.preferred_account__v.IsSomething(true))
                {
                    var preferredLocation = Locations.FirstOrDefault(x => x.Account?.id == tsf.preferred_account__v);
                    if (preferredLocation != null)
                    {
                        // DoNotCall is read through a null-conditional, so a location without an
                        // account yields null and is skipped just like a do-not-call account; only
                        // an explicit false proceeds.
                        bool? doNotCall = preferredLocation.Account?.DoNotCall();
                        if (doNotCall == false)
                        {
                            UpdateCallLocation(preferredLocation, false); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always starts with Entity, even for calls that are neither person nor group calls.
        /// Attending non-user attendees are added for group calls, and for person calls only when
        /// the describe config enables person account attendees.
        /// </summary>
        public IReadOnlyList<VMCallEntity> AccountsForMedicalInsight
        {
            get
            { 
                var result = new List<VMCallEntity>() { Entity };
                if (IsPersonCall())
                {
                    if ((DescrPageControl as DescribeCallPageConfig)?.Attendees_PersonAccountAttendees == true)
                    {
                        result.AddRange(Attendees.Where(i => i.Attending && i.EntityType != eCallEntityType.User));
                    }
                }
                else if (IsGroupCall())
                {
                    result.AddRange(Attendees.Where(i => i.Attending && i.EntityType != eCallEntityType.User));
                }
                // Sorts by formatted account name with a missing account or name treated as an
                // empty string, so such entries sort first.
                result.Sort((a1, a2) => (a1.Account?.FormattedName ?? string.Empty).CompareTo(a2.Account?.FormattedName ?? string.Empty));
                return result;
            } 
        }

        /// <summary>
        /// Unlike AccountsForMedicalInsight, Entity is included only for person calls, so a call
        /// that is neither person nor group yields an empty list.
        /// </summary>
        public IReadOnlyList<VMCallEntity> AccountsForMedicalInquiry
        {
            get
            {
                var result = new List<VMCallEntity> { };
                if (IsPersonCall())
                {
                    result.Add(Entity);
                    if ((DescrPageControl as DescribeCallPageConfig)?.Attendees_PersonAccountAttendees == true)
                    {
                        result.AddRange(Attendees.Where(i => i.Attending && i.EntityType != eCallEntityType.User));
                    }
                }
                else if (IsGroupCall())
                {
                    result.AddRange(Attendees.Where(i => i.Attending && i.EntityType != eCallEntityType.User));
                }
                // Sorts with the default comparer of VMCallEntity rather than the formatted-name
                // comparison used for medical insight.
                result.Sort();
                return result;
            }
        }


        /// <summary>
        /// Promotes a saved call to editable only if the call object is editable in metadata, the
        /// model is a call, the user owns it and it is not submitted.
        /// </summary>
        public static void ChangeViewModeToEditForCall(VMBase result)
        {
            // Note that there is no permission set for call edit in the Zvod metadata 
            // Changing disabled call permission should not enable edit on a Cal with restricted access
            var callDescribe = GetMetadataProvider().GetDescribeObjectResult("call2__v");
            // A missing describe result for call2__v is treated the same as a non-editable object.
            if (callDescribe == null || !callDescribe.Editable) return;
            
            if (result.Model != null)
            {
                // Any non-call model leaves the view model's state untouched.
                if (result.Model is not MCall call) return;
                string currentUserId = GetMetadataProvider().GetUserInfo()?.userId;
                
                // Ownership is enforced only when both the owner id and the current user id are
                // known; if either is empty the check is skipped.
                if (!String.IsNullOrEmpty(call.ownerid__v) && !String.IsNullOrEmpty(currentUserId)
                    && call.ownerid__v != currentUserId)
                {
                    return;
                }
                
                // Only the Saved state becomes Editable; submitted calls and calls in other states
                // are left as they are.
                if (call.call2_status__v != "submitted__v" && result.VMState == eObjectState.Saved)
                {
                    result.VMState = eObjectState.Editable;
                }
            }
        }

        /// <summary>
        /// A request uuid without a signature date means Captured or Sent, a signature date means
        /// Finalized whatever the uuid holds, and neither means NoSignature. For example, uuid set,
        /// no date, local flag false and stored request status signature_captured__v gives
        /// Captured.
        /// </summary>
        public SignatureStatus ClientSignatureStatus
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Call.signature_request_uuid__v) && !Call.signature_date__v.HasValue)
                {
                    // The local captured flag is checked first; the stored signature request is
                    // looked up only when that flag is false.
                    if (VmRemoteSignature.Value.IsSignatureCaptured || SignatureUtils.GetSignatureRequest(Call.signature_request_uuid__v)?.signature_request_status__v == "signature_captured__v")
                        return SignatureStatus.SignatureCaptured;
                    return SignatureStatus.SignatureSent;
                }
                else if (Call.signature_date__v.HasValue)
                    return SignatureStatus.SignatureFinalized;

                return SignatureStatus.NoSignature;
            }
        }

        /// <summary>
        /// Check if any attendee has signature_uuid__v populated
        /// </summary>
        public bool HasUUIDPopulatedAttendee =>
            Attendees.Any(a => a.Attending && a.HasSignatureUUIDPopulated);

        /// <summary>
        /// Check if any attendee needs to collect a signature
        /// </summary>
        public bool HasAsyncSignaturePendingAttendee =>
            Attendees.Any(a => a.Attending && a.AsyncSignaturePending);

        /// <summary>
        /// Check if any attendee has signature captured
        /// </summary>
        public bool HasAsyncSignatureCaputuredAttendee =>
            Attendees.Any(a => a.Attending && a.AsyncSignatureReceived);

        /// <summary>
        /// Check if any attendee has signature accepted
        /// </summary>
        public bool HasAsyncSignatureAcceptedAttendee =>
            Attendees.Any(a => a.Attending && a.AsyncSignatureAccepted);

        /// <summary>
        /// A flag to indicate if we should just return to Parent VM after AsyncFinalize 
        /// when navigating to sign page from a Child Call
        /// </summary>
        public bool ReturnToParentCallAfterSign { get; set; }

        /// <summary>
        /// Banner for async sign
        /// </summary>
        public VmCallAsyncSignatureRequestBanner CallAsyncSignatureBanner { get; set; }

        /// <summary>
        /// Opens a related order from the call report, saving the call first and choosing editable
        /// or review mode from the order's lock.
        /// </summary>
        private void OpenRelatedOrder(VMCallRelatedOrder relatedOrder)
        {
            if (relatedOrder == null)
            {
                return;
            }

            // save the call
            if (!ImplicitSave())
            {
                // When the implicit save fails the order is not opened, so navigation never leaves
                // unsaved call changes behind.
                return;
            }

            // if order is locked we need to open in review mode
            eObjectState orderState = eObjectState.Editable;
            // Locked orders open in the Saved (review) state instead of Editable.
            if (relatedOrder.IsLocked)
            {
                orderState = eObjectState.Saved;
            }

            var extraState = new Dictionary<string, object>();
            // Records this report and its VerticalSectionPage as navigation state, passed to the
            // order in the extra-state dictionary.
            TortenexNavigationState currentState = new TortenexNavigationState(this, typeof(VerticalSectionPage), true);
            extraState["NavigationState"] = currentState;
            // A child call hands over its ParentVM, so the order is always tied to the top-level
            // call report.
            extraState["ParentCallReport"] = IsChildCallMode ? ParentVM : this;
            
            // The builder may return null, in which case nothing is navigated.
            VMBase order = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(relatedOrder.OrderId,
                "order__v",
                null,
                orderState,
                extraState);
            
            if (order != null)
            {
                if (orderState == eObjectState.Saved)
                {
                    // Review mode disables links on the order.
                    order.DisableLink = true;
                }
                else
                {
                    ((VMOrder)order).OpenHelicopterFromReviewOrder = true;
                    // The editable path casts to VMOrder, relying on the builder returning that
                    // type for order__v, and opens the order with order lines as its related
                    // object.
                    order.RelatedObjToDisplay = "order_line__v";
                }
                NavigationService.Navigate("order__v", order);
            }
        }

        /// <summary>
        /// Clears RelatedOrders first, so every early return leaves the list empty rather than
        /// stale.
        /// </summary>
        private void InitRelatedOrders()
        {
            RelatedOrders.Clear();
            // Calls without an account, accounts without a default order type, and child calls
            // show no related orders.
            if (Account == null || Account.DefaultOrderType == null || IsChildCallMode)
            {
                return;
            }
            DescribeObjectResult orderDescribeObject = MetadataProvider.GetDescribeObjectResult("order__v");
            if (orderDescribeObject == null)
            {
                return;
            }
            IDataService orderDataService = DataServiceFactory.GetInstance();
            orderDataService.ObjectName = "order__v";
            orderDataService.SelectFields = new HashSet<string>
                 {"id", "name__v", "object_type__v", "created_date__v", "order_status__v", "lock__v"};
            orderDataService.ResultType = SObjectBuilder.GetModelType("order__v");
            // Matches only top-level orders (empty parent_order__v) linked to the call by either
            // bind value.
            orderDataService.WhereClause =
                "(call2__v = :1 OR call2__v = :2) AND parent_order__v = ''";
            // The second bind falls back to the id when there is no mobile id, so both binds are
            // then equal.
            orderDataService.SetBindVariables(new List<object>
            {
                Model.id,
                string.IsNullOrEmpty(Model.mobile_id__v)? Model.id : Model.mobile_id__v,
            });
            // Ascending creation date fixes the numbering below, so the oldest order is number 1.
            orderDataService.OrderByClause = "ORDER BY created_date__v ASC";
            // get fields to query for contract and campaign so we can populate links to those objects
            foreach (Field field in orderDescribeObject.Fields)
            {
                // Contract and campaign lookups are queried as parents so each order carries the
                // id and name needed for its links.
                if (field.Name == "contract__v" || field.Name == "order_campaign__v")
                {
                    IDataService parentDataService = DataServiceFactory.GetInstance();
                    parentDataService.ObjectName = field.ReferenceTo;
                    parentDataService.ResultType = SObjectBuilder.GetModelType(parentDataService.ObjectName);
                    parentDataService.SelectFields = new HashSet<string>
                    {
                        "id",
                        "name__v",
                        "object_type__v"
                    };
                    // The parents are added under RelationshipOutboundName, while the reads below
                    // use contract__vr and order_campaign__vr.
                    orderDataService.AddParent(field.RelationshipOutboundName, parentDataService);
                }
            }
            orderDataService.Execute(true);
            int orderNumber = 1;
            // The status field definition is fetched once and reused for every order's picklist
            // label.
            Field orderStatusField = MetadataProvider.GetFieldDefn("order__v", "order_status__v", true);

            foreach (MOrder order in orderDataService.GetSObjects().Cast<MOrder>())
            {
                VMCallRelatedOrder relatedOrder = new VMCallRelatedOrder();
                relatedOrder.OrderId = order.id;
                relatedOrder.ObjectTypeId = order.object_type__v;
                relatedOrder.ObjectTypeLabel = MetadataProvider.GetObjectTypeLabelById(order.object_type__v, "order__v");
                relatedOrder.Status = order.order_status__v;
                // StatusLabel stays unset when the status is empty or the field definition was not
                // found.
                if (!string.IsNullOrEmpty(order.order_status__v) && orderStatusField != null)
                {
                    relatedOrder.StatusLabel = ValueFormatter.ValueToPicklistLabel(order.order_status__v, orderStatusField);
                }

                relatedOrder.IsLocked = order.IsOrderLocked();

                SObject contract = order.GetParent("contract__vr");
                if (contract != null)
                {
                    relatedOrder.ContractId = contract.id;
                    relatedOrder.ContractLabel = contract.name__v;
                }

                SObject campaign = order.GetParent("order_campaign__vr");
                if (campaign != null)
                {
                    relatedOrder.CampaignId = campaign.id;
                    relatedOrder.CampaignLabel = campaign.name__v;
                }
                
                // Titles join the object label and a 1-based counter, e.g. "Order 1", "Order 2";
                // only the first gets IsFirst.
                relatedOrder.Title = $"{orderDescribeObject.Label} {orderNumber}";
                relatedOrder.IsFirst = orderNumber == 1;
                orderNumber += 1;
                RelatedOrders.Add(relatedOrder);
            }
        }

        /// <summary>
        /// Copies the presenter URL, participant URL, pin and session UUID of an open remote CLM
        /// session onto the call; a null call, missing service, missing session or closed session
        /// leaves it unchanged.
        /// </summary>
        private void UpdateRemoteClmInfo(MCall call)
        {
            if (call != null && _remoteClmService != null)
            {
                IRemoteClmSession remoteSession = _remoteClmService.GetSession();
                if (remoteSession != null && remoteSession.IsOpen)
                {
                    call.remote_clm_presenter_url__v = remoteSession.SessionInfo.presenterUrl;
                    call.remote_clm_participant_url__v = remoteSession.SessionInfo.participantUrl;
                    call.remote_clm_id__v = remoteSession.SessionInfo.pin;
                    call.remote_clm_uuid__v = remoteSession.SessionInfo.sessionUUID;
                }
            }
        }

        /// <summary>
        /// The event argument is ignored; the service's own open flag decides whether the calls are
        /// stamped.
        /// </summary>
        private void OnRemoteClmSessionOpen(bool obj)
        {
            if (_remoteClmService != null && _remoteClmService.IsRemoteClmSessionOpen)
            {
                GetCallsForRemoteCLMStamping().ForEach(x => UpdateRemoteClmInfo(x));
            }
        }

        /// <summary>
        /// Unique-group-activity calls stamp only their child calls, not the parent; other calls
        /// stamp themselves plus their children when isGroupCall holds.
        /// </summary>
        private List<MCall> GetCallsForRemoteCLMStamping()
        {
            List<MCall> callList = new List<MCall>();
            if (Call == null)
            {
                return callList;
            }

            if(Call.zvod_unique_group_activities__v)
            {
                if (_childCalls != null)
                {
                    callList.AddRange(_childCalls);
                }
            }
            else
            {
                callList.Add(Call);
                if (isGroupCall(Call, _childCalls))
                {
                    callList.AddRange(_childCalls);
                }
            }

            return callList;
        }

        private bool isGroupCall(MCall call, IEnumerable<MCall> childCalls)
        {
            // A call counts as a group call here when it has an account and at least one child
            // call.
            return call.account__v != null && childCalls != null && childCalls.Count() > 0;
        }

        /// <summary>
        /// Created once and cached; it can run only while there are fewer than 25 commercial
        /// insights, so at 25 adding is disabled until one is removed.
        /// </summary>
        public ICommand CommandAddCommercialInsight
        {
            get
            {
                return _commandAddCommercialInsight
                    ?? (_commandAddCommercialInsight = ReactiveCommand.Create(
                            () => { AddCommercialInsight(); }, this.WhenAnyValue(vm => vm.CommercialInsights.Count,
                                (count) => count < 25)));
            }
        }
        
        private void AddCommercialInsight()
        {
            // Each added insight starts in the New state and is initialised from this call before
            // it joins the list.
            var vmCommercialInsight = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance<VMCommercialInsight>(eObjectState.New);
            vmCommercialInsight.InitFromCall(this);
            CommercialInsights.Add(vmCommercialInsight);
        }

        public ICommand CommandRemoveCommercialInsight
        {
            get
            {
                // The remove command takes the insight view model to remove as its parameter.
                return _commandRemoveCommercialInsight
                    ?? (_commandRemoveCommercialInsight = ReactiveCommand.Create<VMCommercialInsight>((vm) => { RemoveCommercialInsight(vm); }));
            }
        }

        private void RemoveCommercialInsight(VMCommercialInsight vm)
        {
            CommercialInsights.Remove(vm);
        }

        /// <summary>
        /// Group-unique child calls skip loading. Otherwise each non-deleted commercial insight
        /// record becomes a view model in the call's current state, with the record passed through
        /// as its Model. Reset replaces the collection in one step before the picklist is rebuilt.
        /// </summary>
        private void InitCommercialInsights()
        {
            if (IsGroupUniqueChild)
            {
                return;
            }

            var commercialInsights = new List<VMCommercialInsight>();
            foreach (var medicalInsight in _call.GetChild("commercial_insights__vr"))
            {
                if (!medicalInsight.IsDeleted)
                {
                    var medicalInsightVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance<VMCommercialInsight>(
                        VMState,
                        medicalInsight.id,
                        medicalInsight.object_type__v,
                        new Dictionary<string, object> { { "Model", medicalInsight } });

                    medicalInsightVM.InitFromCall(this);
                    commercialInsights.Add(medicalInsightVM);
                }
            }

            CommercialInsights.Reset(commercialInsights);
            ResetCommercialInsightsPicklistEntries();
        }

        /// <summary>
        /// The picklist always starts with a None entry, then the call account, the location
        /// account and attending attendees' accounts. These are deduplicated by id (the first
        /// occurrence is kept) and sorted by label, so an account that is both call and location
        /// account appears once.
        /// </summary>
        private void ResetCommercialInsightsPicklistEntries()
        {
            var entries = new List<TortenexPicklistEntry>
            {
                new TortenexPicklistEntry(MessageManager.StringNone)
            };

            var possibleCIAccounts = new List<TortenexPicklistEntry>();
            if (Account != null)
            {
                possibleCIAccounts.Add(new TortenexPicklistEntry(Account.FormattedName, Account.id));
            }

            if (CallLocation?.Account != null)
            {
                possibleCIAccounts.Add(new TortenexPicklistEntry(CallLocation.Account.FormattedName, CallLocation.Account.id));
            }

            var attendingAccounts = Attendees
                .Where(x => x.Attending && x.Account != null)
                .Select(x => x.Account);

            possibleCIAccounts.AddRange(attendingAccounts.Select(attendingAccount => new TortenexPicklistEntry(attendingAccount.FormattedName, attendingAccount.id)));

            entries.AddRange(possibleCIAccounts.DistinctBy(x => x.Value).OrderBy(x => x.Label));

            // The valid-value set comes from the undeduplicated list, which gives the same set of
            // ids.
            var possibleCIAccountsValues = possibleCIAccounts.Select(x => x.Value).ToHashSet();

            CommercialInsightAccountPicklistEntries.Reset(entries);

            // Only editable insights are checked, so read-only insights keep a stored account even
            // if it is no longer offered.
            foreach (VMCommercialInsight commercialInsight in CommercialInsights.Where(x => x.IsEditable()))
            {
                // CI Account is no longer a valid value, reset.
                if (commercialInsight.CommercialInsight != null && !possibleCIAccountsValues.Contains(commercialInsight.CommercialInsight.account__v))
                {
                    commercialInsight.CommercialInsight.account__v = string.Empty;
                }

                // Raised for every editable insight after the entries are replaced, so bound
                // selections refresh against the new list.
                commercialInsight.CommercialInsight.RaisePropertyChangedForSelectedCallAccount();
            }
        }

    }
}
