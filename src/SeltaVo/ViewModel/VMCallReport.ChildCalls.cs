/*
 * Keeps a call report's attendees, locations, expenses and samples consistent with one another,
 * and builds the child call view models that hang off each attendee. Account relationships are
 * loaded from RepoCallReports into shared fields: initParentAccounts fills _parentAccounts, which
 * initChildAccount then reads to build _childAccounts. UpdateCallLocation uses _childAccounts
 * together with _affiliatedAccounts to rebuild the attendee list when the location changes.
 * Attendees whose ids are in _idsInChildCalls are kept or skipped consistently across these
 * methods. Territory changes re-run the initializers before navigating back, and Cleanup tears
 * down nested view models.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using CommonServiceLocator;
using Newtonsoft.Json;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.Common.Logging.PendoLog;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Logging.PendoLog;
using SeltaVo.Metadata;
using SeltaVo.Metadata.StaticSchema;
using SeltaVo.Model;
using SeltaVo.Model.Call2Person;
using SeltaVo.Model.Model_2._0;
using SeltaVo.Model.SchemaAttribute;
using SeltaVo.Model.SchemaUtil;
using SeltaVo.Navigation.Interfaces;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Services.MobilePubSub;
using SeltaVo.Settings;
using SeltaVo.Signature.Model;
using SeltaVo.Signature.Repository;
using SeltaVo.Signature.UIHelpers;
using SeltaVo.Signature.Utils;
using SeltaVo.Utils;
using static SeltaVo.Utils.AppMessage;
using SeltaVo.Utils.FileUtils;
using SeltaVo.View.Sections.Email;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Metric;

namespace SeltaVo.ViewModel;

public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
{
    /// <summary>
    ///     Updates expense entities based on the current Attendees list and the selected shipping/location entity.
    /// </summary>
    public void InitExpenseEntities()
    {
        // Returns before touching anything when there is no expense entity list or attendees are
        // not shown in edit, so _expenses is also left as it is in that case.
        if (ExpenseEntities == null || !ShowAttendeesInEdit())
            return;

        //remove items
        for (int i = ExpenseEntities.Count - 1; i > 0; i--)
        {
            // The loop stops before index 0, so the first entry is never removed, and inserts
            // below use i + 1 to place receivers after it. Example: entities [X, A, B] with
            // receivers [A, C] become [X, A] here and then [X, A, C].
            if (!_availableReceivers.Contains(ExpenseEntities[i]))
                ExpenseEntities.RemoveAt(i);
        }

        // add unique entities
        for (int i = 0; i < _availableReceivers.Count; i++)
        {
            // Inserting at i + 1 keeps the added receivers in the same relative order as
            // _availableReceivers, after the preserved first entry.
            if (!ExpenseEntities.Contains(_availableReceivers[i]))
                ExpenseEntities.Insert(i + 1, _availableReceivers[i]);
        }

        // if there were no entities in the available receivers list, we want to delete
        // any existing expenses - this could occur if all attendees are deleted
        for (int i = _expenses.Count - 1; i >= 0; i--)
        {
            // Iterates backwards so that removing an expense does not shift the indexes still to
            // be visited.
            var expenseEntity = _expenses[i];
            // An expense survives only when some remaining expense entity has the id stored in its
            // entity_reference_id__v.
            if (ExpenseEntities.FirstOrDefault(x => x.Entity.id == expenseEntity.Expense.entity_reference_id__v) != null)
                continue;

            // The expense is flagged IsDeleted before it leaves _expenses, so the record still
            // carries the deletion flag after it is dropped from the list.
            expenseEntity.Expense.IsDeleted = true;
            _expenses.Remove(expenseEntity);
        }
    }

    public void UpdateCallLocation(VMCallEntity selected, bool initializing)
    {
        // Choosing the location that is already selected is a no-op, so none of the attendee,
        // ship-to or follow-up refreshes below run again.
        if (_selectedLocation == selected)
            return;
        
        CallLocation = selected;
        foreach (VMCallEntity location in _locations)
        {
            // Exactly one location, the selected one, ends up marked as attending; every other
            // location is cleared.
            location.Attending = location == selected;
        }

        if (EnableMyScheduleCallLocation)
        {
            // This is a bit of double work because of the mys stuff
            initCallAddress();

            var address = getControlledDefaultAddress();
            // When no controlled default address is found, the parent address is set to an empty
            // string rather than left pointing at the old location's address.
            _call.parent_address__v = address == null ? string.Empty : address.id;
        }
        
        // Attendee pruning happens only when a business professional object type is active and the
        // child account feature is off.
        if (MetadataProvider.GetActiveBusinessProfessionalObjectTypeId() != string.Empty 
            && !TortenexSettings.EnableChildAccount)
        {
            // Walk through the attendees and make sure they are all affiliated with this new location
            List<VMCallEntity> removedAccount = new List<VMCallEntity>();
            foreach (VMCallEntity attendee in Attendees)
            {
                // Only account attendees are dropped; person and user attendees stay. Accounts
                // already covered by a child call are kept.
                if (attendee.IsAccount && !_idsInChildCalls.Contains(attendee.Entity.id))
                {
                    attendee.Attending = false;
                    removedAccount.Add(attendee);
                }
            }

            // Removal is done in a second pass so Attendees is not modified while it is being
            // enumerated above.
            foreach (VMCallEntity removed in removedAccount)
            {
                Attendees.Remove(removed);
            }

            //add new affiliated account to attendee list with insert by order
            //We can avoid sort to improve performance since attendee list is already sorted
            IEnumerable<MAccount> accounts = _affiliatedAccounts.Union(_childAccounts.Keys);
            // Candidates are the union of affiliated accounts and child account keys, sorted;
            // toAddAttendee decides which ones become new attendees, and InsertByOrder places each
            // one in order.
            foreach (var acct in MAccount.Sort(accounts))
            {
                if (toAddAttendee(acct))
                {
                    _attendees.InsertByOrder(new VMCallEntity(this, acct));
                }
            }

            UpdateAttendees();
        }

        InitShipToLocations();
        InitShipToAddresses();

        // The call objective section is not switched during initialization, only on a later user
        // change of location.
        if (!initializing)
        {
            ChangeCallObjectiveSectionIfNecessary();
        }
        
        // For a person account on a top-level call, the child account is looked up again from the
        // new location id and the account id, so it follows the location.
        if (_entity != null && _entity.IsPersonAccount && !IsChildCallMode && _selectedLocation != null)
        {
            // Update for new Call2 location
            _entity.ChildAccount = MChildAccount.GetChildAccount(_selectedLocation.Entity.id, Account.id);
        }

        UpdateCallFollowups();
        InitCallActionItems();

        // Reset CI picklist entries explicitly here, instead of relying on TSF changes. This is due to mis-synced products
        // from the remote method for hosted and control group users that results in the remote knowing about products that
        // are no longer on the local product list.
        ResetCommercialInsightsPicklistEntries();

        // Listeners are told the location changed only after ship-to, follow-ups, action items and
        // picklists have been refreshed.
        CallLocationChangedMessage.Send(new BoolMessage(true));

        // Raised explicitly so bindings re-read the state distributor address flags, which can
        // differ for the new location.
        RaisePropertyChanged("IsStateDistribAddrAllowed");
        RaisePropertyChanged("IsStateDistribAddrEnabled");
    }

    public void UpdateStateDistribAddress(MAddress address, bool fromInit)
    {
        // During initialization only the selected address is recorded; the call's stored state
        // distributor fields are left as loaded.
        StateDistribAddress = address;
        if (fromInit)
            return;

        Call.state_distributor_address_id__v = StateDistribAddress.id;
        // The AddressNone entry gets an empty first line, while its id and remaining fields are
        // still copied onto the call like any other address.
        if (address != MAddress.AddressNone)
            Call.state_distributor_address_line_1__v = StateDistribAddress.name__v;
        else
            Call.state_distributor_address_line_1__v = string.Empty;
        Call.state_distributor_address_line_2__v = StateDistribAddress.street_address_2_cda__v;
        Call.state_distributor_city__v = StateDistribAddress.city_cda__v;
        Call.state_distributor_state__v = StateDistribAddress.state_province__v;
        Call.state_distributor_zip__v = StateDistribAddress.postal_code_cda__v;
        Call.state_distributor_zip_4__v = StateDistribAddress.zip_4__v;
    }

    /// <summary>
    /// Re-points each sample to its SavedAccount if that account is still an available receiver,
    /// otherwise to an empty account id.
    /// </summary>
    private void updateOtherCallSamples()
    {
        var defaultAccount = String.Empty;

        //swap
        foreach (var callPromotion in _callPromotions)
        {
            var account = _availableReceivers.FirstOrDefault(x => x.Entity.id == callPromotion.SavedAccount);
            callPromotion.Sample.account__v = account == null ? defaultAccount : account.Entity.id;
        }

        foreach (var callPromotion in _callOtherSamples)
        {
            var account = _availableReceivers.FirstOrDefault(x => x.Entity.id == callPromotion.SavedAccount);
            callPromotion.Sample.account__v = account == null ? defaultAccount : account.Entity.id;
        }

        // Only the first high-value promotion is updated, and the same recipient id is also stored
        // in HVPromoRecipientId.
        if (_callHVPromotions.Count > 0)
        {
            var account = _availableReceivers.FirstOrDefault(x => x.Entity.id == _callHVPromotions[0].SavedAccount);
            _callHVPromotions[0].Sample.account__v = HVPromoRecipientId = account == null ? defaultAccount : account.Entity.id;
        }
    }

    /// <summary>
    /// Recipient priority is the chosen sample receiver, then the first available receiver, then an
    /// empty string when neither exists.
    /// </summary>
    internal string GetDefaultRecipientId()
    {
        if (SampleReceiver != null)
        {
            return SampleReceiver.Entity.id;
        }
        if (AvailableReceivers.Count > 0)
        {
            return AvailableReceivers[0].Entity.id;
        }
        return string.Empty;
    }

    private void initAffiliatedAccounts()
    {
        var parentIdSet = new HashSet<string>();
        // The set is handed to LoadAffiliations for the call's account and then used to load the
        // affiliated account details.
        RepoCallReports.LoadAffiliations(_call.account__v, parentIdSet);

        _affiliatedAccounts = RepoCallReports.LoadAccountDetail(parentIdSet);
    }

    private void initParentAccounts()
    {
        if (Account == null)
            return;

        // Child accounts are cleared here, so they are rebuilt by initChildAccount after the
        // parent accounts are loaded.
        _childAccounts.Clear();

        var idSet = new HashSet<string>();
        if (Account.ispersonaccount__v)
        {
            // The returned dictionary is keyed by parent account id and supplies the value for
            // each parent account below; the flag passed is the negation of EnableChildAccount.
            var idDictionary = RepoCallReports.LoadParentAccounts(_call.account__v, idSet, !TortenexSettings.EnableChildAccount);
            if (Account.IsBussinesProfessional)
            {
                // For a business professional, the parent set is narrowed to just the account's
                // primary parent, so it ends up with at most that one id.
                idSet.IntersectWith(new HashSet<string> { Account.primary_parent__v });
            }

            _parentAccounts = RepoCallReports.LoadAccountDetail(idSet)
                .ToDictionarySafe(x => x, x => idDictionary[x.id]);
        }
        else
        {
            // A business account is treated as its own parent; this branch leaves _parentAccounts
            // as it was.
            idSet.Add(Account.id);
        }
    }

    private void initChildAccount()
    {
        if (Account == null)
            return;
        HashSet<string> parentIds = new HashSet<string>();
        if (Account.ispersonaccount__v)
        {
            // Person accounts look up children under each parent loaded by initParentAccounts, so
            // that method must run first.
            parentIds = new HashSet<string>(this._parentAccounts.Keys.Select(x => x.id));
        }
        else
        {
            parentIds.Add(Account.id);
        }

        Dictionary<string, List<MChildAccount>> affiliationId = new Dictionary<string, List<MChildAccount>>();
        // Fills affiliationId with the child account records found for the parent ids, grouped
        // under each child's account id.
        RepoCallReports.LoadChildAccounts(parentIds, affiliationId);
        // Child candidates combine the child account records with the affiliations of every
        // parent.
        HashSet<string> childIdSet = new HashSet<string>(affiliationId.Keys);
        foreach (string parentId in parentIds)
        {
            RepoCallReports.LoadAffiliations(parentId, childIdSet);
        }

        // The call's own account is never treated as its own child.
        childIdSet.Remove(Account.id);
        foreach (MAccount account in RepoCallReports.LoadAccountDetail(childIdSet))
        {
            // Only person accounts become child accounts; business accounts found here are
            // ignored.
            if (account.ispersonaccount__v)
            {
                if (TortenexSettings.EnableChildAccount)
                {
                    MChildAccount primaryChildAccount = null;
                    MChildAccount otherChildAccount = null;
                    if (affiliationId.ContainsKey(account.id) && affiliationId[account.id].Count > 0)
                    {
                        List<MChildAccount> childAccountList = affiliationId[account.id];
                        // Sorting by furigana makes the fallback choices below, index 0,
                        // deterministic.
                        childAccountList.Sort(MChildAccount.CompareByFurigana);
                        if (Account.ispersonaccount__v)
                        {
                            // Primary selection order: the location defaulted from a child
                            // account, then the call's saved location when it has a child account,
                            // otherwise any primary record or the first sorted one. In the first
                            // two cases no match leaves the account out of _childAccounts.
                            if (!string.IsNullOrEmpty(_defaultedLocationFromCA))
                            {
                                primaryChildAccount = childAccountList.FirstOrDefault(x => x.parent_account__v == _defaultedLocationFromCA && x.IsPrimary());
                            }
                            else if (!string.IsNullOrEmpty(this.Call?.child_account_id__v) && !string.IsNullOrEmpty(this.Call?.location_id__v))
                            {
                                primaryChildAccount = childAccountList.FirstOrDefault(x => x.parent_account__v == this.Call.location_id__v && x.IsPrimary());
                            }
                            else
                            {
                                primaryChildAccount = childAccountList.FirstOrDefault(x => x.IsPrimary());
                                if (primaryChildAccount == null)
                                {
                                    primaryChildAccount = childAccountList[0];
                                }
                            }

                            // The swap candidate for a person account is always the first sorted
                            // record, whichever primary was chosen.
                            otherChildAccount = childAccountList[0];
                        }
                        else
                        {
                            // For a business account, primary is recognized by comparing
                            // primary__v with the localized "Yes" text, and only records whose
                            // parent is this account qualify.
                            string primaryString = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
                            primaryChildAccount = childAccountList.FirstOrDefault(x => x.parent_account__v == Account.id && x.primary__v == primaryString);
                            otherChildAccount = childAccountList.FirstOrDefault(x => x.parent_account__v == Account.id);
                        }
                    }

                    if (primaryChildAccount != null)
                    {
                        _childAccounts.Add(account, primaryChildAccount);
                    }
                    if (otherChildAccount != null)
                    {
                        _childAccountsForSwap.Add(account, otherChildAccount);
                    }
                }
                else
                {
                    // With child accounts disabled, only the key matters; the null value still
                    // lets UpdateCallLocation pick up these accounts as attendee candidates.
                    _childAccounts.Add(account, null);
                }
            }
        }
    }

    private void initEventAttendees()
    {
        ISet<string> personIdSet = new HashSet<string>();
        ISet<string> userIdSet = new HashSet<string>();
        // Without a medical event the id sets stay empty, and the person and user loads below
        // receive empty sets.
        if (!string.IsNullOrEmpty(Call.medical_event__v))
        {
            List<MEventAttendee> eventAttendees =
            RepoMedicalEvents.getEventAttendeesForCallReport(Call.medical_event__v);
            foreach (MEventAttendee medEventAtt in eventAttendees)
            {
                // Event users are collected only when user attendees are shown.
                if (!string.IsNullOrEmpty(medEventAtt.user__v) && Attendees_ShowUser)
                {
                    userIdSet.Add(medEventAtt.user__v);
                }
                if (!string.IsNullOrEmpty(medEventAtt.account__v))
                {
                    // The account and child account come from the attendee's references rather
                    // than from separate lookups.
                    MAccount acct = (medEventAtt != null && medEventAtt.References != null && medEventAtt.References.ContainsKey("account__vr")) ? medEventAtt.References["account__vr"] as MAccount : null;
                    MChildAccount childAccnt = (medEventAtt != null && medEventAtt.References != null && medEventAtt.References.ContainsKey("child_account__vr")) ? medEventAtt.References["child_account__vr"] as MChildAccount : null;
                    // Accounts already attending through a child call are skipped, and only person
                    // accounts are added.
                    if (acct != null && !string.IsNullOrEmpty(acct.id) && !_idsInChildCalls.Contains(acct.id))
                    {
                        if (acct.ispersonaccount__v)
                        {
                            // With child accounts enabled, a person account without a child
                            // account reference is skipped entirely; continue also skips this
                            // attendee's person__v check below.
                            if (TortenexSettings.EnableChildAccount && (childAccnt == null || string.IsNullOrEmpty(childAccnt.id)))
                                continue;
                            _attendees.InsertByOrder(new VMCallEntity(this, acct, childAccnt));
                        }
                    }
                }
                if (!string.IsNullOrEmpty(medEventAtt.person__v))
                {
                    personIdSet.Add(medEventAtt.person__v);
                }
            }
        }

        // Persons and users are loaded in one batch each, then filtered against child call ids
        // before being inserted in order.
        IList<MPerson> persons = RepoCallReports.LoadPersonDetail(personIdSet);
        foreach (MPerson person in persons)
        {
            if (!_idsInChildCalls.Contains(person.id))
            {
                _attendees.InsertByOrder(new VMCallEntity(this, person));
            }
        }

        IList<MUser> users = RepoCallReports.LoadUserDetail(userIdSet);
        foreach (MUser user in users)
        {
            if (!_idsInChildCalls.Contains(user.id))
            {
                _attendees.InsertByOrder(new VMCallEntity(this, user));
            }
        }
    }

    public void SwapEntityForPAA(string newEntityId, VMCallEntity orgAccount)
    {
        // Removes the attendee that already has the new id, then appends an attending entity built
        // from orgAccount's entity and child account.
        VMCallEntity newAccEntity = Attendees.FirstOrDefault(x => x.Entity.id.Equals(newEntityId));

        if (newAccEntity != null)
        {
            if (newAccEntity.Attending)
            {
                newAccEntity.Attending = false;
            }

            // A removed attendee whose attendee call is already saved is kept in RemovedAttendee.
            if (newAccEntity.AttendeeCall != null && newAccEntity.AttendeeCall.Call.IsNew_vod == false)
            {
                RemovedAttendee = newAccEntity;
            }

            _attendees.Remove(newAccEntity);
        }

        // Added with Add rather than InsertByOrder, so the swapped account goes to the end of the
        // list.
        _attendees.Add(new VMCallEntity(this, orgAccount.Entity, orgAccount.ChildAccount) { Attending = true });
    }

    public VMCallReport CreateChildCallVM(VMCallEntity callEntity, bool toSign = false, bool clearEntityErrors = true)
    {
        VMCallReport childCallVM = null;

        if (clearEntityErrors)
        {
            // Entity errors are cleared by default; callers pass false to keep validation errors
            // visible.
            callEntity.Errors.Clear();
        }

        if (callEntity.AttendeeCall == null)
        {
            // The attendee call is created lazily the first time a child view model is requested
            // for it.
            callEntity.InitAttendeeCall();
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("account__v", callEntity.Entity.id);
        if (VMState != eObjectState.View)
        {
            // The channel formula is evaluated on the parent call and copied to the attendee call
            // before that call is cloned as the child's model, so the child starts with the
            // parent's channel.
            Call.SetCallChannelFormulaValue();
            callEntity.AttendeeCall.Call.call_channel__v = Call.call_channel__v;
            SObject callmodel = callEntity.AttendeeCall.Call.Clone();
            parameters.Add("Model", callmodel);
            TortenexNavigationState navigationState = new TortenexNavigationState(this, typeof(View.VerticalSectionPage), true);
            parameters.Add("NavigationState", navigationState);
            // A saved attendee call opens in Edit; an unsaved one opens as New.
            eObjectState savedState = callEntity.AttendeeCall.IsSavedCall ? eObjectState.Edit : eObjectState.New;
            childCallVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", RecordTypeId, savedState, parameters) as VMCallReport;
            childCallVM.IsCallLaunchedFromCLM = callEntity.IsNewChildCallFromCLM;
            childCallVM.ParentVM = this;
            childCallVM.IsChildCallMode = true;
            childCallVM.PostInitInstance();
            if (childCallVM.Entity != null && callEntity.ChildAccount != null)
            {
                childCallVM.Entity.ChildAccount = callEntity.ChildAccount;
            }
            // Discussions that have no VM fields, either a zero or a null count, get edit fields
            // built for their object type before the child is shown.
            foreach (var cd in childCallVM.CallDisucssions.Where(callDiscussion => callDiscussion?.VMFields?.Count == 0 || callDiscussion?.VMFields?.Count == null))
            {
                var vmFields =
                    VMBaseUtil.GetVMFieldsForEdit(
                        "call2_discussion__v", cd.Model.object_type__v,
                        "information_vod__c");
                cd.SetVMFields(vmFields);
            }
        }
        else
        {
            // In View state the child is opened by the attendee call's id with the parent's own
            // state instead of a supplied model.
            parameters.Add("ObjectId", callEntity.AttendeeCall.Call.id);
            childCallVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(callEntity.AttendeeCall.Call.id, "call2__v", RecordTypeId, VMState, parameters) as VMCallReport;
            childCallVM.ParentVM = this;
            childCallVM.IsChildCallMode = true;
            childCallVM.PostInitInstance();
        }
        // Signees and signature type are refreshed only after PostInitInstance has run, when the
        // child is being opened for signing.
        if (toSign)
        {
            childCallVM.UpdateAvailableSignees();
            childCallVM.InitSignatureType();
        }

        return childCallVM;
    }

    internal VMCallReport CreateChildCallVMAfterSave(eObjectState vmState)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        if (ReturnState != null)
        {
            parameters.Add("NavigationState", ReturnState);
        }

        // Builds an Edit-state child over this view model's own Call, reusing ReturnState when
        // present and sharing this view model's ParentVM.
        parameters.Add("Model", Call);

        VMCallReport childCallVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", RecordTypeId, eObjectState.Edit, parameters) as VMCallReport;
        childCallVM.IsChildCallMode = true;
        childCallVM.ParentVM = this.ParentVM;
        return childCallVM;
    }

    internal void SetSupervisorPhysicianForSwapSignee(MAccountAuthorization selectedSupervisingPhysician)
    {
        if (EnableSupvisingPhysician)
        {
            // With no selection, or a selection without a supervising account, the call's
            // supervising physician is cleared.
            if (selectedSupervisingPhysician == null || string.IsNullOrEmpty(selectedSupervisingPhysician.supervising_account__v))
            {
                _call.supervising_physician__v = string.Empty;
                return;
            }
            
            // The stored id is that of the matching record in _supervisingdAccounts, found by
            // supervising account, not the id of the record passed in.
            MAccountAuthorization defaultComplianceDetails =
                _supervisingdAccounts.FirstOrDefault(idQ => idQ.supervising_account__v == selectedSupervisingPhysician.supervising_account__v);
            if (defaultComplianceDetails != null)
            {
                _call.supervising_physician__v = defaultComplianceDetails.id;
            }
            else
            {
                _call.supervising_physician__v = string.Empty;
            }
        }
    }

    /// <summary>
    /// Re-initialize VMCallReport fields external to entities.
    /// This method is invoked on TSF after entity changes are saved.
    /// </summary>
    internal void TerritoryChanged()
    {
        Entity.InitZvodTSFFields(this.Call);

        // Group-unique calls take a shorter path that re-creates every attendee call; otherwise
        // call details, samples, key messages, clickstreams, discussions and signed products are
        // all reloaded.
        if (IsGroupUnique)
        {
            Entity.InitAllowedProductsOnTSF();
            initMySetup();
            Repository.RepoVMCallReport.InitCallProducts(this);
            if (Attendees_AttendeeTargetField)
            {
                initAttendees();
            }

            foreach (var attendee in _attendees)
            {
                attendee.InitAttendeeCall();
                attendee.InitAllowedProductsOnTSF();
            }
        }
        else
        {
            Entity.InitAllowedProductsOnTSF();
            initMySetup();
            Repository.RepoVMCallReport.InitCallProducts(this);
            initKeyMessages();

            if (Attendees_AttendeeTargetField)
            {
                initAttendees();
            }

            loadCallDetails();
            loadCallSamples();
            loadCallKeyMessages();
            loadCallClickstreams();
            initCallDiscussion();
            initProductsInSignedCall();

            foreach (var attendee in _attendees)
            {
                attendee.InitAllowedProductsOnTSF();
                // TSF fields are re-initialized only for attending attendees that already have an
                // attendee call with a call record.
                if (attendee.Attending && attendee.AttendeeCall != null && attendee.AttendeeCall.Call != null)
                {
                    attendee.InitZvodTSFFields(attendee.AttendeeCall.Call);
                }
            }
            foreach (VMCallEntity location in _locations)
            {
                location.InitAllowedProductsOnTSF();
            }
            // Locations and the ship-to entity also refresh their allowed products so product
            // lists match the new territory.
            _shipToLocationEntity?.InitAllowedProductsOnTSF();
        }

        // After re-initializing, the call report page is shown again with this view model.
        NavigationService.Navigate("VCallReportPage", this);
    }

    #region IDisposable

    public override void Cleanup()
    {
        base.Cleanup();

        // Captured signature requests are cleared only by a top-level call view model; a child
        // call cleans up without clearing them.
        if (!IsChildCallMode)
        {
            SignatureUtils.ClearCapturedSignatureRequests();
        }

        if (VMCallUtils.IsEnableLocationServicesActive)
        {
            GeolocatorUtils.stopLocationServices();
        }

        RemoteMeetingVM?.Cleanup();
        CallAsyncSignatureBanner?.Cleanup();

        // Each attendee is cleaned up along with the nested remote meeting, async signature banner
        // and action item view models.
        foreach (VMCallEntity attendee in Attendees)
        {
            attendee.Cleanup();
        }

        VMCallActionItems?.Cleanup();
    }

    #endregion IDisposable

    /// <summary>
    /// A call counts as planned only when its status is exactly planned__v.
    /// </summary>
    public bool IsPlannedCall => _call != null && _call.call2_status__v == "planned__v";

    /// <summary>
    /// Applies only to a planned call in View state; the address is copied onto the call only when
    /// one is given, while the location is set either way.
    /// </summary>
    public void PlannedCallViewModeUpdate(VMCallEntity location, MAddress addr)
    {
        if (VMState != eObjectState.View)
            return;
        if (IsPlannedCall)
        {
            if (addr != null)
            {
                CallAddress = addr;
                _call.References["parent_address__vr"] = addr;
                _call.address_line_1__v = addr.name__v;
                _call.address_line_2__v = addr.street_address_2_cda__v;
                _call.city__v = addr.city_cda__v;
                // The call's state uses the address's StateProvinceLabel, unlike the state
                // distributor fields, which copy state_province__v.
                _call.state_province__v = addr.StateProvinceLabel;
                _call.zip_4__v = addr.zip_4__v;
                _call.zip__v = addr.postal_code_cda__v;
                _call.address__v = addr.ToString();
            }
            CallLocation = location;
        }
    }

    #region IEmailReceiptVM

    public AccountEmailInfo AccountEmailInfo => _AccountEmailInfo;

    /// <summary>
    /// Evaluated on every read: receipts need the setting enabled, both related objects described,
    /// and both call fields editable.
    /// </summary>
    public bool IsEmailReceiptSupported
    {
        get
        {
            // The setting defaults to 0 when absent, which disables receipts.
            var enableApprovedEmail = TortenexSettings.GetIntegerWithDefault("enable_approved_email_receipts__v", null, null, 0, "approved_email_settings__v");
            if (enableApprovedEmail == 0) // Not enabled or permission not given
                return false;

            var approvedDocMetaData = MetadataProvider.GetDescribeObjectResult("approved_document__v");
            if (approvedDocMetaData == null) // Object does not exist
                return false;

            var mrMetaData = MetadataProvider.GetDescribeObjectResult("multichannel_route__v");
            if (mrMetaData == null) // Object does not exist
                return false;

            // check call2.request_receipt
            var requestReceiptField = MetadataProvider.GetObjectField("request_receipt__v", "call2__v", true);
            // The property pattern rejects both a missing field and one that exists but is not
            // editable.
            if (requestReceiptField is not {Editable: true}) // Field does not exist or permission not given
                return false;

            // check call2.receipt_email
            var receiptEmailField = MetadataProvider.GetObjectField("receipt_email__v", "call2__v", true);
            if (receiptEmailField is not {Editable: true}) // Field does not exist or permission not given
                return false;

            return true;
        }
    }
    #endregion


}
