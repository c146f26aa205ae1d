/*
 * Builds the candidate lists for swapping the signee of a call report. The constructor reads the
 * call report view model to decide whether search is confined to known attendees.
 * SetDefaultAccounts fills InitialAccounts, SearchableAttendees and ExistingAttendees from the
 * call's entity, its attendees and its swap-eligible child accounts. SearchAccounts either runs
 * the base search and post-processes the results, or filters those prebuilt lists. Both paths then
 * disable entries whose address fails state distributor rules, and SelectAccount disables a chosen
 * account flagged do-not-call. SetDefaultAccounts also fills _assocAccts, which SearchAccounts
 * reads, so the unrestricted search only applies the association check once SetDefaultAccounts has
 * run.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.ViewModels;
using MelneDor.Common.Applications.Infrastructure;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    public class VMSwapSignee : VMAccountsLookup, IModal
    {
        /// <summary>
        /// Resolved from the service locator when the object is created. It is read only in the
        /// constructor, to see whether a business professional object type is active.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Supplies the entity, attendees, call location, addresses and sample flags that every
        /// non-constructor method reads.
        /// </summary>
        private VMCallReport _vm;
        /// <summary>
        /// When true, SearchAccounts filters the prebuilt lists instead of calling the base search.
        /// </summary>
        private bool _restrictedToAttendees;
        /// <summary>
        /// True when the metadata provider returns a non-empty business professional object type
        /// id.
        /// </summary>
        private bool _businessProfessionalActive;

        /// <summary>
        /// Address ids of FilterBy. When the my-schedule call location is enabled, an attendee
        /// lookup is offered as an initial account only if its controlling address is in this set.
        /// </summary>
        private ISet<string> _parentControllingAddress = new HashSet<string>();
        /// <summary>
        /// Account ids of the call location's children and affiliations. It stays null until
        /// SetDefaultAccounts runs and stays empty unless a real call location is set.
        /// </summary>
        private HashSet<string> _assocAccts;

        /// <summary>
        /// Either the group call's own entity or the call location, chosen in the constructor. It
        /// is used only to seed _parentControllingAddress.
        /// </summary>
        public VMCallEntity FilterBy { get; private set; }
        /// <summary>
        /// Holds lookups for accounts already attending the parent call in child call mode;
        /// toAccountLookup marks these by setting CallEntity.
        /// </summary>
        private ObservableCollection<VMAccountLookup> _existingAttendees = new ObservableCollection<VMAccountLookup>();
        public System.Collections.ObjectModel.ObservableCollection<VMAccountLookup> ExistingAttendees
        {
            get
            {
                return _existingAttendees;
            }
        }

        /// <summary>
        /// Holds every lookup that can be found when child accounts are enabled, which is more than
        /// InitialAccounts holds. It is sorted at the end of SetDefaultAccounts.
        /// </summary>
        private List<VMAccountLookup> _searchableAttendees = new List<VMAccountLookup>();
        public System.Collections.Generic.List<VMAccountLookup> SearchableAttendees
        {
            get
            {
                return _searchableAttendees;
            }
        }

        private VmTortenexModalControl _vmTortenexModalControl = new VmTortenexModalControl();
        public VmTortenexModalControl VmTortenexModalControl
        {
            get
            {
                return _vmTortenexModalControl;
            }
            set
            {
                _vmTortenexModalControl = value;
                this.RaisePropertyChangedTS(nameof(VmTortenexModalControl));
            }
        }

        private VMTortenexProgressModalControl _vmTortenexProgressModalControl = new VMTortenexProgressModalControl();
        public VMTortenexProgressModalControl VmTortenexProgressModalControl
        {
            get
            {
                return _vmTortenexProgressModalControl;
            }
            set
            {
                _vmTortenexProgressModalControl = value;
                this.RaisePropertyChangedTS(nameof(VmTortenexProgressModalControl));
            }
        }

        public VMSwapSignee()
        {
        }

        public VMSwapSignee(VMCallReport vm)
        {
            _vm = vm;
            // The title comes from the message catalog, with the English text as the fallback.
            Title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SWAP_SIGNEE, MessageCatalogConstants.MSG_CAT_TABLET, "Swap Signee");
            PersonOnly = true;
            // An empty type id from the metadata provider means no business professional type is
            // active.
            _businessProfessionalActive = !string.Empty.Equals(_metadataProvider.GetActiveBusinessProfessionalObjectTypeId());
            // Any one of these three settings is enough to restrict searching to attendees.
            if (_businessProfessionalActive || vm.EnableMyScheduleCallLocation || TortenexSettings.EnableChildAccount)
            {
                _restrictedToAttendees = true;
                // A group call filters by its own entity. Otherwise the call location is used, but
                // only when its entity id is non-empty; with neither, FilterBy stays null.
                if (vm.IsGroupCall())
                {
                    FilterBy = vm.Entity;
                }
                else if ((vm.CallLocation != null) && (vm.CallLocation.Entity.id != string.Empty))
                {
                    FilterBy = vm.CallLocation;
                }
                // The addresses are collected only for the my-schedule location case. In other
                // cases the set stays empty, and the check in SetDefaultAccounts short-circuits
                // before reading it.
                if (FilterBy != null && vm.EnableMyScheduleCallLocation)
                {
                    foreach (MAddress address in FilterBy.Addresses)
                    {
                        _parentControllingAddress.Add(address.id);
                    }
                }
            }

            // Sample status is shown only when the call report reports an address sample.
            ShowSampleStatus = vm.HasZvodAddressSample;
        }

        /// <summary>
        /// True only when the call report allows a state distributor address and a call location
        /// other than the AccountNone placeholder is set. The placeholder is detected by comparing
        /// display names.
        /// </summary>
        private bool IsTDDD2Enabled()
        {
            return _vm.IsStateDistribAddrAllowed && _vm.CallLocation != null && _vm.CallLocation.DisplayName != MAccount.AccountNone.name__v;
        }

        /// <summary>
        /// Adds two conditions to IsTDDD2Enabled: sample validation must be required, and
        /// validating the matched call location address against the call's samples must return
        /// something other than NoValidation.
        /// </summary>
        private bool IsTDDD2Limited()
        {
            return IsTDDD2Enabled() && _vm.CallDataSamples.RequireValidateTDDDSamples(false)
                && _vm.CallDataSamples.ToValidateTDDDSamples(_vm.GetMatchedCallLocationAddress(), _vm.CallSamples) != TDDDValidationEnum.NoValidation;
        }

        /// <summary>
        /// Rebuilds _assocAccts and appends lookups to the three lists without clearing them. The
        /// branch depends on whether the call is for a person account and whether it is in child
        /// call mode. Swap-eligible child accounts are then added, state distributor rules disable
        /// entries, and SearchableAttendees is sorted.
        /// </summary>
        internal override void SetDefaultAccounts()
        {
            // A new set is made on each run, so associations from an earlier call location do not
            // carry over.
            _assocAccts = new HashSet<string>();
            if (_vm.Entity.IsPersonAccount)
            {
                if (IsTDDD2Enabled())
                {
                    // Both loaders add ids into the same set. An attendee whose primary parent is
                    // the location is kept below only if its id is in this set.
                    RepoCallReports.LoadChildren(_vm.CallLocation.Entity.id, _assocAccts);
                    RepoCallReports.LoadAffiliations(_vm.CallLocation.Entity.id, _assocAccts);
                }

                // In child call mode the parent call's attendees are used. Lookups bound to a
                // parent attendee go only to ExistingAttendees; the others go to both
                // InitialAccounts and SearchableAttendees.
                if (_vm.IsChildCallMode)
                {
                    foreach (VMCallEntity item in _vm.ParentVM.Attendees)
                    {
                        if (item.IsPersonAccount)
                        {
                            foreach (VMAccountLookup lookup in toAccountLookup(item))
                            {
                                if (lookup.CallEntity != null)
                                {
                                    ExistingAttendees.Add(lookup);
                                }
                                else
                                {
                                    InitialAccounts.Add(lookup);
                                    SearchableAttendees.Add(lookup);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The call's own entity is always offered, once per displayed address.
                    foreach (VMAccountLookup lookup in toAccountLookup(_vm.Entity))
                    {
                        InitialAccounts.Add(lookup);
                        SearchableAttendees.Add(lookup);
                    }

                    foreach (VMCallEntity item in _vm.Attendees)
                    {
                        if (item.IsPersonAccount)
                        {
                            // An attendee is dropped only when all of these hold: a state
                            // distributor address is allowed, a real call location is set, the
                            // attendee's primary parent is that location, and the attendee is not
                            // among the location's children or affiliations. For example, with
                            // location L and an attendee whose primary parent is L but who is not
                            // in _assocAccts, no lookup is added.
                            if (!_vm.IsStateDistribAddrAllowed
                                || _vm.CallLocation == null || _vm.CallLocation.DisplayName == MAccount.AccountNone.name__v
                                || item.Account.primary_parent__v != _vm.CallLocation.Entity.id
                                || _assocAccts.Contains(item.Entity.id))
                            {
                                foreach (VMAccountLookup lookup in toAccountLookup(item))
                                {
                                    // Each lookup kept here is searchable, but it becomes an
                                    // initial account only if it also passes the checks below.
                                    SearchableAttendees.Add(lookup);
                                    // When the my-schedule location is enabled, a lookup whose
                                    // controlling address is empty or outside the filter entity's
                                    // addresses is searchable but not initial.
                                    if (!_vm.EnableMyScheduleCallLocation || (!string.IsNullOrEmpty(lookup.Address.controlling_address__v) &&
                                            _parentControllingAddress.Contains(lookup.Address.controlling_address__v)))
                                    {

                                        // With child accounts enabled, a lookup becomes initial
                                        // only in three cases: there is no call location, the
                                        // attendee is attending, or the attendee's child account
                                        // is the primary child of the call location.
                                        if (!TortenexSettings.EnableChildAccount
                                            || (_vm.CallLocation == null || _vm.CallLocation.Entity.id == string.Empty) // no call location
                                            || item.Attending // sampler's attendee call is personal account
                                            // account that is child of selected call location and is primary - BPM27903: make sure z.child_name__c is also checked
                                            || (item.ChildAccount != null && item.ChildAccount.parent_account__v == _vm.CallLocation.Entity.id && item.ChildAccount.IsPrimary()))
                                        {
                                            InitialAccounts.Add(lookup);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // For a business account call, every person attendee is offered in both lists with
                // no location filtering.
                foreach (VMCallEntity item in _vm.Attendees)
                {
                    if (item.IsPersonAccount)
                    {
                        foreach (VMAccountLookup lookup in toAccountLookup(item))
                        {
                            InitialAccounts.Add(lookup);
                            SearchableAttendees.Add(lookup);
                        }
                    }
                }
            }

            // In child call mode the swap candidates come from the parent call view model,
            // otherwise from this call.
            foreach (KeyValuePair<MAccount, MChildAccount> kvAcctChildAcct in _vm.IsChildCallMode ? _vm.ParentVM.ChildAccountsForSwap : _vm.ChildAccountsForSwap)
            {
                // This is the same location filter as for attendees, except that there is no
                // primary parent test. With a real location and a state distributor address
                // allowed, only associated accounts pass.
                if (!_vm.IsStateDistribAddrAllowed
                    || _vm.CallLocation == null || _vm.CallLocation.DisplayName == MAccount.AccountNone.name__v
                    || _assocAccts.Contains(kvAcctChildAcct.Key.id))
                {
                    // Accounts already present by id are skipped, so a child account that is also
                    // an attendee is not listed twice. New candidates are only made searchable,
                    // never initial.
                    if (SearchableAttendees.FirstOrDefault(x => x.Account.id == kvAcctChildAcct.Key.id) == null)
                    {
                        VMCallEntity item = new VMCallEntity(_vm, kvAcctChildAcct.Key, kvAcctChildAcct.Value);
                        foreach (VMAccountLookup lookup in toAccountLookup(item))
                        {
                            SearchableAttendees.Add(lookup);
                        }
                    }
                }
            }

            // Three rules apply. When a state distributor address is allowed, each entry is
            // compared with that address's state. When there is no call location, entries in
            // states that require a distributor are disabled. Otherwise, entries must match the
            // call location's address.
            if (DisableEntriesForStateDistributor())
            {
                if (_vm.IsStateDistribAddrAllowed)
                {
                    foreach (VMAccountLookup lookup in SearchableAttendees)
                    {
                        CheckAcctTDDD2SwapeEnabled(lookup);
                    }
                    foreach (VMAccountLookup lookup in InitialAccounts)
                    {
                        CheckAcctTDDD2SwapeEnabled(lookup);
                    }
                }
                else if (_vm.CallLocation == null || _vm.CallLocation.Entity == null || string.IsNullOrEmpty(_vm.CallLocation.Entity.id))
                {
                    // 14.2 and up has no call location, field now defaults to AccountNone, so now if you have a state distributor required to sample and state distributors are restricted, you cannot swap signees at all
                    // there's no clean way to indicate that you should select an account/address which has a state distributor, restrict which accounts to only ones with state distributors, so we're just going to restrict
                    // state distributors and direct the user to scan/select an account--before Call Location was removed, selection was mandatory
                    foreach (VMAccountLookup lookup in SearchableAttendees)
                    {
                        // For example, an address in a state whose setting requires a distributor,
                        // with the exempt flag false, is disabled. The same address with the
                        // exempt flag true stays enabled.
                        if (VMCallUtils.GetStateDistributorRequiredSetting(lookup.Address.state_province__v) && !lookup.Address.state_distributor_license_exempt__v)
                        {
                            lookup.Enabled = false;
                        }
                    }
                    foreach (VMAccountLookup lookup in InitialAccounts)
                    {
                        if (VMCallUtils.GetStateDistributorRequiredSetting(lookup.Address.state_province__v) && !lookup.Address.state_distributor_license_exempt__v)
                        {
                            lookup.Enabled = false;
                        }
                    }
                }
                else
                {
                    // Although MCP cannot require a sample or ask for state distributor OR set a sample status, we're still going to check for state distributor and both addresses matching (although match on address 1 out of convenience and consistency between elements), etc.
                    MAddress matchingAddress = _vm.GetMatchedCallLocationAddress();
                    // When there is no matched address, or it is the AddressNone placeholder,
                    // nothing is disabled in this branch.
                    if (matchingAddress != null && matchingAddress != MAddress.AddressNone)
                    {
                        // When the matched address has a second street line, the full text must
                        // match. Otherwise the second line is ignored, so a lookup that differs
                        // only in its suite line stays enabled.
                        if (!string.IsNullOrEmpty(matchingAddress.street_address_2_cda__v))
                        {
                            foreach (VMAccountLookup lookup in SearchableAttendees)
                            {
                                if (!lookup.Address.SameText(matchingAddress))
                                {
                                    lookup.Enabled = false;
                                }
                            }
                            foreach (VMAccountLookup lookup in InitialAccounts)
                            {
                                if (!lookup.Address.SameText(matchingAddress))
                                {
                                    lookup.Enabled = false;
                                }
                            }
                        }
                        else
                        {
                            foreach (VMAccountLookup lookup in SearchableAttendees)
                            {
                                if (!lookup.Address.SameTextWithoutAddressLine2(matchingAddress))
                                {
                                    lookup.Enabled = false;
                                }
                            }
                            foreach (VMAccountLookup lookup in InitialAccounts)
                            {
                                if (!lookup.Address.SameTextWithoutAddressLine2(matchingAddress))
                                {
                                    lookup.Enabled = false;
                                }
                            }
                        }
                    }
                }

            }
            // Only SearchableAttendees is sorted, by the child account furigana comparer;
            // InitialAccounts keeps its insertion order.
            SearchableAttendees.Sort(VMAccountLookup.CompareByChildAccountFurigana);
        }

        /// <summary>
        /// Only entries that are still enabled are touched. One is disabled when its state differs
        /// from the state distributor address's state, its state requires a distributor, the call
        /// has a sample, and the address is not exempt. For example, with the distributor address
        /// in state A, a non-exempt lookup in state B that requires a distributor is disabled,
        /// while a lookup in state A stays enabled.
        /// </summary>
        private void CheckAcctTDDD2SwapeEnabled(VMAccountLookup acct)
        {
            if (acct.Enabled && acct.Address.state_province__v != _vm.StateDistribAddress.state_province__v
                && VMCallUtils.GetStateDistributorRequiredSetting(acct.Address.state_province__v) && _vm.HasCallSample()
                && !acct.Address.state_distributor_license_exempt__v)
            {
                acct.Enabled = false;
            }
        }

        internal override async Task SearchAccounts(string searchString, bool cjk)
        {
            // When unrestricted, the base search fills Accounts and each result is then checked
            // here.
            if (!_restrictedToAttendees)
            {
                await base.SearchAccounts(searchString, cjk);
                foreach(VMAccountLookup lookup in Accounts)
                {
                    // A result with no address is disabled. Under the limited check, a result
                    // outside _assocAccts is also disabled; while _assocAccts is null, that second
                    // test is skipped.
                    if(lookup.Address == null
                        // Using a state distribs in a child account with more than 1 state distrib stumbles
                        || (IsTDDD2Limited() && _assocAccts != null && !_assocAccts.Contains(lookup.Account.id)))
                    {
                        lookup.Enabled = false;
                    }
                    else if(!_vm.Samples_nsl
                        && !_vm.Samples_nslns
                        && !_vm.Samples_npdma
                        && lookup.Address.IsLicenseExpired())
                    {
                        // When none of the three sample flags is set, an address with an expired
                        // license gets its sample status set to "Invalid" on the address object
                        // itself, not on a copy held by the lookup.
                        lookup.Address.sample_status__v = "Invalid";
                    }
                }
            }
            else
            {
                // When restricted, Accounts is rebuilt from the prebuilt lists. Without child
                // accounts, InitialAccounts is filtered with IsSearchHit; with child accounts,
                // SearchableAttendees is filtered with IsSearchHitWExtraFields.
                Accounts.Clear();
                if (!TortenexSettings.EnableChildAccount)
                {
                    foreach (VMAccountLookup lookup in InitialAccounts)
                    {
                        if (lookup.Account.IsSearchHit(searchString, cjk))
                        {
                            Accounts.Add(lookup);
                        }
                    }
                }
                else
                {
                    foreach (VMAccountLookup lookup in SearchableAttendees)
                    {
                        if (lookup.Account.IsSearchHitWExtraFields(searchString, cjk))
                        {
                            Accounts.Add(lookup);
                        }
                    }
                }
            }
            // Applies the same three state distributor rules as SetDefaultAccounts, but tests for
            // a missing call location first. Only enabled entries are checked, so entries already
            // disabled stay as they are.
            if(DisableEntriesForStateDistributor())
            {
                if (_vm.CallLocation == null || _vm.CallLocation.Entity == null || string.IsNullOrEmpty(_vm.CallLocation.Entity.id))
                {
                    // 14.2 and up has no call location, field now defaults to AccountNone, so now if you have a state distributor required to sample and state distributors are restricted, you cannot swap signees at all
                    // there's no clean way to indicate that you should select an account/address which has a state distributor, restrict which accounts to only ones with state distributors, so we're just going to restrict
                    // state distributors and direct the user to scan/select an account--before Call Location was removed, selection was mandatory
                    foreach (VMAccountLookup lookup in Accounts)
                    {
                        if (lookup.Enabled && VMCallUtils.GetStateDistributorRequiredSetting(lookup.Address.state_province__v) && !lookup.Address.state_distributor_license_exempt__v)
                        {
                            lookup.Enabled = false;
                        }
                    }
                }
                else if (_vm.IsStateDistribAddrAllowed)
                {
                    foreach (VMAccountLookup lookup in Accounts)
                    {
                        CheckAcctTDDD2SwapeEnabled(lookup);
                    }
                }
                else
                {
                    // Although MCP cannot require a sample or ask for state distributor OR set a sample status, we're still going to check for state distributor and both addresses matching (although match on address 1 out of convenience and consistency between elements), etc.
                    MAddress matchingAddress = _vm.GetMatchedCallLocationAddress();
                    if (matchingAddress != null && matchingAddress != MAddress.AddressNone)
                    {
                        if (!string.IsNullOrEmpty(matchingAddress.street_address_2_cda__v))
                        {
                            foreach (VMAccountLookup lookup in Accounts)
                            {
                                if (lookup.Enabled && !lookup.Address.SameText(matchingAddress))
                                {
                                    lookup.Enabled = false;
                                }
                            }
                        }
                        else
                        {
                            foreach (VMAccountLookup lookup in Accounts)
                            {
                                if (lookup.Enabled && !lookup.Address.SameTextWithoutAddressLine2(matchingAddress))
                                {
                                    lookup.Enabled = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        // determines if state distributors are disabled
        private bool DisableEntriesForStateDistributor()
        {
            // True only for a non-child person account call where all of the following hold: the
            // distributor-required field is visible, none of the three sample flags is set, the
            // call has a regular or BRC sample, and the call address has a state whose setting
            // requires a distributor. If any one of these fails, no entries are disabled.
            return _vm.Entity.IsPersonAccount && !_vm.IsChildCallMode && VMCallUtils.HasFLSToStateDistributorRequired
                && !_vm.Samples_nsl && !_vm.Samples_nslns && !_vm.Samples_npdma
                && (_vm.HasCallSample() || _vm.HasCallBRCSample())
                && _vm.CallAddress != null && !string.IsNullOrEmpty(_vm.CallAddress.state_province__v)
                && VMCallUtils.GetStateDistributorRequiredSetting(_vm.CallAddress.state_province__v);
        }

        /// <summary>
        /// The base selection runs first. A null selection returns early; an account that fails
        /// validation is disabled and Error keeps the message.
        /// </summary>
        internal override void SelectAccount(VMAccountLookup account)
        {
            base.SelectAccount(account);
            if(account == null)
            {
                return;
            }
            if (!validate(account))
            {
                account.Enabled = false;
            }
        }

        private bool validate(VMAccountLookup lookup)
        {
            // Error is cleared on each check, so a message from an earlier selection does not
            // remain.
            Error = string.Empty;
            if (lookup.Account.DoNotCall())
            {
                Error = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED, MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEF_MSG_CALLREPORT_ACCOUNT_NOT_VALIDATED);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one lookup per displayed address of the item's account, with Location set to the
        /// primary parent's name. In child call mode the main attendee is left out, and an account
        /// already attending the parent call is reduced to a single lookup tied to that attendee.
        /// </summary>
        private List<VMAccountLookup> toAccountLookup(VMCallEntity item)
        {
            List<VMAccountLookup> lookups = new List<VMAccountLookup>();
            MAccount acct = item.Entity as MAccount;
            string parent = GetLocation(acct);
            if (_vm.IsChildCallMode && _vm.ParentVM != null)
            {
                // Returning an empty list keeps the child call's own main attendee out of every
                // list.
                if (_vm.Entity.Entity.id == item.Entity.id)
                {
                    // filter main attendee from been part of list
                    return lookups;
                }
                // Matches the parent call's attending entries by account id.
                VMCallEntity parentAttendeeItem = _vm.ParentVM.Attendees.FirstOrDefault(x => x.Attending && x.Entity.id == acct.id);
                if (parentAttendeeItem != null)
                {
                    // account is already an attendee on parent call, so don't need to add an attending address
                    MAddress address = MAddress.AddressNone;
                    // The location is taken from the cached parent reference only, without the
                    // data service lookup that GetLocation falls back to.
                    SObject parentAcct = acct.GetParent("primary_parent__vr");
                    if (parentAcct != null)
                    {
                        parent = parentAcct.name__v;
                    }
                    // Picks the first address whose license is valid to sample and whose state
                    // equals the call address's state. If none matches, the lookup keeps
                    // AddressNone.
                    foreach (MAddress addr in item.Addresses)
                    {
                        if (addr.IsLicenseValidToSample() && addr.state_province__v == _vm.CallAddress.state_province__v)
                        {
                            address = addr;
                            break;
                        }
                    }
                    lookups.Add(new VMAccountLookup() { Account = acct, Location = parent, Address = address, CallEntity = parentAttendeeItem, Enabled = true, ShowParentChildName = false,
                        ChildAccount = parentAttendeeItem.ChildAccount });
                    return lookups;
                }
            }
            foreach (MAddress address in GetDisplayAddresses(item.Addresses))
            {
                // A lookup is always enabled for a promo-sample-only call or a non-group call. In
                // a group call it is enabled only if the item can sample.
                lookups.Add(new VMAccountLookup() { Account = acct, Location = parent, Address = address, Enabled = _vm.IsHVPromoSampleOnlyCall() ? true : _vm.IsGroupCall() ? item.CanSample : true, ShowParentChildName = false,
                    ChildAccount = item.ChildAccount });
            }
            return lookups;
        }

        /// <summary>
        /// Returns the primary parent account's name, or empty when there is none. When the parent
        /// is not cached, it is fetched by id with only name__v and stored in References. When it
        /// cannot be found, primary_parent__v is cleared, so later calls skip the fetch; this
        /// changes the account passed in.
        /// </summary>
        private string GetLocation(MAccount account)
        {
            string parent = string.Empty;
            //Generate location from the primary parent account
            var parentAcc = account.GetParent("primary_parent__vr");
            if (parentAcc == null && !string.IsNullOrEmpty(account.primary_parent__v))
            {
                //try to get the parent account first, since it is possible that the primary parent is not added under _parent yet
                //step 1. get cached account
                parentAcc = DataServiceUtils.GetObjectFromId("account__v", account.primary_parent__v, new HashSet<string> { "name__v" }, null);
                if (parentAcc == null)
                {
                    //default the primary parent id, if not found
                    account.primary_parent__v = string.Empty;
                }
                else
                {
                    account.References["primary_parent__vr"] = parentAcc; // update the cache in parents
                }
            }
            //step2. use primary parent name as its location
            if (parentAcc != null)
            {
                parent = parentAcc.name__v;
            }
            return parent;
        }

        /// <summary>
        /// The primary address always comes first. For group or child calls only that address is
        /// shown, or the first address when none is primary. Otherwise all non-primary addresses
        /// follow in their original order. For example, [A, B(primary), C] gives [B, A, C] normally
        /// and [B] for a group call, and an empty input gives an empty list, so no lookup is built.
        /// </summary>
        private List<MAddress> GetDisplayAddresses(IList<MAddress> accountAddrs)
        {
            List<MAddress> addrs = new List<MAddress>();
            var primaryAddr = accountAddrs.FirstOrDefault(x => x.primary_cda__v);
            if (primaryAddr != null)
            {
                addrs.Add(primaryAddr);
            }

            if (_vm.IsGroupCall() || _vm.ParentVM != null)
            {
                //for child and group calls, show only the primary cda, otherwise show any address
                if (primaryAddr == null && accountAddrs.Count > 0)
                {
                    addrs.Add(accountAddrs[0]);
                }
            }
            else
            {
                foreach (MAddress addr in accountAddrs)
                {
                    if (!addr.primary_cda__v)
                    {
                        addrs.Add(addr);
                    }
                }
            }
            return addrs;
        }

        /// <summary>
        /// Wraps a search result account in a call entity that can sample, with its addresses
        /// sorted by name. It then builds lookups through the same path as attendees, so child call
        /// mode filtering and display address rules apply here too.
        /// </summary>
        internal override List<VMAccountLookup> ToVMAccountLookup(MAccount account)
        {
            VMCallEntity item = new VMCallEntity()
            {
                Entity = account,
                CanSample = true,
            };
            var acctAddrs = account.GetChild("address__vr");
            acctAddrs.Sort(SObject.CompareByName);
            foreach (SObject addr in acctAddrs)
            {
                item.Addresses.Add(addr as MAddress);
            }
            return toAccountLookup(item);
        }

        /// <summary>
        /// The label comes from the message catalog, with "Search" as the fallback.
        /// </summary>
        public string SearchLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
            }
        }

    }
}
