/*
 * Runs a wizard that creates a new account, with optional parent account, address, child-account
 * link, affiliation, tsf__v record and territory loader record. Each child view model is built
 * once through the IViewModelBuilder and reused, with the country code and parent id passed in as
 * creation parameters. Validate gathers the errors of the child view models into this object's
 * RecordErrors. DoSave saves the account first, then the address or addresses, the child account,
 * the affiliation, the tsf__v record and the loader, each using the saved account id. Save can
 * also send an unverified-account change request to the server. On success it rewrites the local
 * records with the server-saved ids and deletes those ids from AddLog_vod, using _shadowIds as
 * shared state between the shadow helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.TortenexPages;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.SynoTor.Entities;
using Tortenex.CrmDesktop.SynoTor.Models;
using Tortenex.CrmDesktop.SynoTor.Repositories.Interfaces;
using SeltaVo.IViewModels;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Features;
using SQLite;
using SeltaVo.ViewModel.Interfaces;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.VelreVo.Utils;
using RTManageMode = Metadata.RTManageMode;

namespace SeltaVo.ViewModel.NAW
{
    /// <summary>
    /// Keeps one child view model per record kind, each in the fields below, so values the user has
    /// edited survive repeated getter calls and are the ones that get validated and saved.
    /// </summary>
    public class VMNAWDetail : VMBase
    {
        /// <summary>
        /// Each of these stays null until its getter first runs. The validation steps skip any that
        /// are still null, but DoSave reads VMAcctDetail without a null check, so
        /// GetVMAccountDetail must have run before saving.
        /// </summary>
        private VMAccountDetail _vmAccountDetail;
        private VMChildAccount _childAccountSectionVM;
        private VMTSF _vmTSF;
        private VMAddress _vmAddress;
        private VMAffiliation _vmAffiliation;
        private VMNAWAccountsSoundex _vmSoundex;

        /// <summary>
        /// Account record type chosen for the wizard. It drives IsPersonType, the default
        /// affiliation role and the tsf__v record type lookup in GetVMTSF.
        /// </summary>
        private string _accountRecordTypeId;

        /// <summary>
        /// Parent account passed to the constructor. When it is non-empty it seeds
        /// primary_parent__v on the new account and causes the parent's addresses to be loaded.
        /// </summary>
        private string _parentAccountId;
        /// <summary>
        /// Only read, never modified: GetVMAccountDetail copies it into a new dictionary before
        /// adding its own keys.
        /// </summary>
        private Dictionary<string, object> _accountInitialParameters;
        /// <summary>
        /// True when the account is created under a parent. In that case validation checks the
        /// parent address selection and the child-account section, and saving copies the selected
        /// parent addresses. When false, DoSave clears primary_parent__v.
        /// </summary>
        private bool _isParentWizardEnabled = false;
        /// <summary>
        /// Server-saved ids written into records by the SetShadow*Values methods, with duplicates
        /// skipped on add. DeleteShadowRecordsInAddLog removes their AddLog_vod rows and then
        /// empties the list.
        /// </summary>
        private List<string> _shadowIds = new List<string>();
        /// <summary>
        /// Stays empty until InitTerritories runs; the constructor does not fill it.
        /// </summary>
        private List<ITerritoryObject> _territories = new List<ITerritoryObject>();
        private ITerritoryObject _territory = null;
        /// <summary>
        /// Reset at the start of SaveAddress and set to the id of the saved primary address. DoSave
        /// reads it afterwards to link the tsf__v record, so SaveAddress has to run first.
        /// </summary>
        private string _primaryAddressId;
        /// <summary>
        /// Set once by Init. When true, SaveAddresses marks every copied parent address as
        /// controlled by its source address.
        /// </summary>
        private bool _isParentAddrCpy = false;
        private ObservableCollection<VMAccountLookup> _matchedAccounts = new ObservableCollection<VMAccountLookup>();
        /// <summary>
        /// Rebuilt from scratch by updateParentAddresses. SetPrimaryAddress and SaveAddresses work
        /// on the IsSelected and IsPrimary flags of its items.
        /// </summary>
        private ObservableCollection<NAWMAddress> _parentAddresses = new ObservableCollection<NAWMAddress>();

        public HashSet<String> ToBeSavedDCRnamesInAccountObj { get; } = new HashSet<String>();

        public VMAccountDetail VMAcctDetail
        {
            get { return _vmAccountDetail; }
        }

        /// <summary>
        /// Builds the account view model on the first call and returns the same instance
        /// afterwards. A later change to CountryCode or to the parent therefore does not rebuild
        /// it.
        /// </summary>
        public VMAccountDetail GetVMAccountDetail()
        {

            if (_vmAccountDetail == null)
            {

                // Merge the initial parameters with any local parameters (i.e., is_person_account)
                var parameters = new Dictionary<string, object>(_accountInitialParameters);
                // These keys are written after the copy is made, so they override any same-named
                // keys that came in through the initial parameters.
                parameters["ispersonaccount__v"] = IsPersonType;
                if (!string.IsNullOrEmpty(_parentAccountId))
                {
                    parameters["primary_parent__v"] = _parentAccountId;
                }
                parameters["DCRCountryCode"] = CountryCode;
                // The raw code is passed as DCRCountryCode and the country id derived from it as
                // country__v. The model's country_code__v is set separately below, to the picklist
                // entry's Name.
                parameters["country__v"] = AccountUtils.GetCountryIdFromCountryCode(CountryCode);
                _vmAccountDetail = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "account__v", _accountRecordTypeId, eObjectState.New, parameters) as VMAccountDetail;
                // This runs only after the assignment above, because updateParentAddresses reads
                // VMAcctDetail. At this point _vmAddress is always still null, since GetVMAddress
                // calls this method before assigning it. As a result, every parent address loaded
                // here gets IsSingleAddress false.
                if (!string.IsNullOrEmpty(_parentAccountId)) updateParentAddresses();

                _vmAccountDetail.Model.SetValue("country_code__v", AccountUtils.GetCountryPicklistEntry(CountryCode)?.Name);

                var customFields = _vmAccountDetail.Model.CustomFields;
                if (customFields != null)
                {
                    // Lets a change to the country picklist on the account flow back into
                    // CountryCode.
                    customFields.PropertyChanged += CustomFields_PropertyChanged;
                }

            }
            return _vmAccountDetail;
        }

        /// <summary>
        /// The match uses Contains, so any property name that includes country_code__v triggers it.
        /// The model value is compared with each picklist entry's Value, and the matching entry's
        /// Label becomes CountryCode, or null if no entry matches. Child view models built
        /// afterwards receive the new code as their DCRCountryCode parameter.
        /// </summary>
        private void CustomFields_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName.Contains("country_code__v"))
            {
                var countryCodeValue = VMAcctDetail?.Model?.GetValue("country_code__v") as string;
                if(_vmAccountDetail.PickListDictionary.ContainsKey("country_code__v"))
                {
                    ObservableCollection<TortenexPicklistEntry> countryCodePicklist = _vmAccountDetail.PickListDictionary["country_code__v"];
                    CountryCode = countryCodePicklist.FirstOrDefault(c => c.Value == countryCodeValue)?.Label;
                }
            }
        }

        /// <summary>
        /// Returns null while the child-account section setting is off. Its first read also creates
        /// the account view model as a side effect, through GetVMAccountDetail.
        /// </summary>
        public VMChildAccount ChildAccountSectionVM
        {
            get
            {
                if (_childAccountSectionVM == null && TortenexSettings.IsChildAccountSectionEnabledInWizards)
                {
                    var parameters = new Dictionary<string, object>();
                    MAccount parentAccountModel = GetVMAccountDetail()?.Model as MAccount;
                    // The new account id is passed as child_account__v only when account records
                    // are created directly. Otherwise that key is left out.
                    if (MAccount.CreateAccountObject)
                    {
                        parameters["child_account__v"] = parentAccountModel?.id;
                    }
                    parameters["DCRCountryCode"] = CountryCode;
                    _childAccountSectionVM = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "child_account__v", null, eObjectState.New, parameters) as VMChildAccount;
                }
                return _childAccountSectionVM;
            }

        }

        /// <summary>
        /// With no account record type, or no matching tsf__v type, the record type stays null when
        /// it is passed to the builder.
        /// </summary>
        public VMTSF GetVMTSF()
        {
            if (_vmTSF == null)
            {
                string recordTypeId = null;
                if (!String.IsNullOrEmpty(_accountRecordTypeId))
                {
                    // Maps the account record type id to its API name, then looks for a tsf__v
                    // record type with that same API name. For example, an account type named X
                    // yields the tsf__v type named X, if one exists.
                    string accountObjName = MetadataProvider.GetObjectTypeApiNameById(_accountRecordTypeId, "account__v", ObjectTypeFilter.All);
                    var accountTSFRT = MetadataProvider.GetObjectTypeByApiName(accountObjName, "tsf__v", ObjectTypeFilter.ReadOnly);
                    if (accountTSFRT != null)
                    {
                        recordTypeId = accountTSFRT.Id;
                    }
                }

                _vmTSF = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "tsf__v", recordTypeId, eObjectState.New, null) as VMTSF;
            }
            return _vmTSF;
        }

        /// <summary>
        /// Built on first call and linked to the new account's id and record type. It calls
        /// GetVMAccountDetail first, which may create the account view model.
        /// </summary>
        public VMAddress GetVMAddress()
        {
            if (_vmAddress == null)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                VMAccountDetail vmAcctDetail = GetVMAccountDetail();
                if (vmAcctDetail != null && vmAcctDetail.Model != null)
                {
                    parameters["account__v"] = vmAcctDetail.Model.id;
                    parameters["AccountRecordTypeId"] = vmAcctDetail.Model.object_type__v;
                }
                parameters["DCRCountryCode"] = CountryCode;
                parameters["country__v"] = AccountUtils.GetCountryPicklistEntry(CountryCode)?.Name;
                _vmAddress = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "address__v", null, eObjectState.New, parameters) as VMAddress;
                // The country is set twice: once as the country__v parameter and once directly on
                // the model as country_code__v.
                _vmAddress.Model.SetValue("country_code__v", AccountUtils.GetCountryPicklistEntry(CountryCode)?.Name);
            }
            return _vmAddress;
        }

        /// <summary>
        /// Built on first call with a default role that depends on whether the account is a person
        /// account.
        /// </summary>
        public VMAffiliation GetVMAffiliation()
        {
            if (_vmAffiliation == null)
            {
                _vmAffiliation = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "affiliation__v", null, eObjectState.New, null) as VMAffiliation;
                // Removing the empty entry keeps a blank role from being chosen or shown.
                _vmAffiliation.RemovePicklistEntry("role__v", string.Empty);
                string role = IsPersonType ? "Practice member" : "Affiliated with";
                // Replaces the default role with the first picklist value when the default is not
                // offered.
                role = HandleMissingDefaultRole(_vmAffiliation.PickListDictionary, "role__v", role);
                _vmAffiliation.SetValue("role__v", role);
            }
            return _vmAffiliation;
        }

        /// <summary>
        /// Created on first read and given this object, so it can work on the wizard's own data.
        /// </summary>
        public VMNAWAccountsSoundex VMSoundex
        {
            get
            {
                if (_vmSoundex == null)
                {
                    _vmSoundex = new VMNAWAccountsSoundex(this);
                }
                return _vmSoundex;
            }
        }

        public UploadAndParseShadowAccountResult ShadowAccountResult { get; set; }

        public List<ITerritoryObject> Territories
        {
            get { return _territories; }
        }

        public bool IsParentWizardEnabled
        {
            get { return _isParentWizardEnabled; }
            set
            {
                _isParentWizardEnabled = value;
                RaisePropertyChanged(nameof(IsParentWizardEnabled));
            }
        }

        /// <summary>
        /// Chooses between two preview settings, depending on whether network-account change
        /// requests can be created.
        /// </summary>
        public bool IsContinueButtonEnabled
        {
            get
            {
                if (!ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.NETWORK_ACCOUNT))
                {
                    return TortenexSettings.IsAccountPreviewDuringCreation_NonNetwork;
                }

                return TortenexSettings.IsAccountPreviewDuringCreation;
            }
        }

        public ITerritoryObject NAW_Territory_vod__c
        {
            get
            {
                return _territory;
            }
            set
            {
                SetProperty(ref _territory, value);
            }
        }

        public ObservableCollection<VMAccountLookup> MatchedAccounts
        {
            get { return _matchedAccounts; }
        }

        public ObservableCollection<NAWMAddress> ParentAddresses
        {
            get { return _parentAddresses; }
        }

        public bool HasAddresses
        {
            get { return _parentAddresses.Count > 0; }
        }

        /// <summary>
        /// Worked out from the record type on every read, so it never disagrees with
        /// _accountRecordTypeId.
        /// </summary>
        public bool IsPersonType
        {
            get
            {
                return AccountUtils.isPersonType(_accountRecordTypeId);
            }
        }

        /// <summary>
        /// When true, address validation sets license_status__v, and SaveAddresses copies license
        /// data into parent addresses that share the primary address's state.
        /// </summary>
        public bool HasLicenseFieldOnNAW
        {
            get; set;
        }

        /// <summary>
        /// With this constructor _accountInitialParameters stays null. Copying a null dictionary in
        /// GetVMAccountDetail throws ArgumentNullException, so that method needs the other
        /// constructor.
        /// </summary>
        public VMNAWDetail()
        {
        }

        public VMNAWDetail(string accountRecordTypeId, string parentAccountId, string countryCode, Dictionary<string, object> parameters)
        {
            _accountRecordTypeId = accountRecordTypeId;
            _parentAccountId = parentAccountId;
            // A null parameter dictionary becomes empty, so the copy in GetVMAccountDetail has
            // something to copy.
            _accountInitialParameters = parameters ?? new Dictionary<string, object>();
            VMState = eObjectState.New;
            CountryCode = countryCode;
            // Only the parent-address copy flag is set up here; no child view model is created
            // until a getter asks for it.
            Init();
        }

        /// <summary>
        /// Returns the wanted role if the picklist is missing, has no entry under the key, is
        /// empty, or contains the role. Otherwise it returns the first entry's Value. For example,
        /// with entries A and B and the role Practice member, the result is A.
        /// </summary>
        private string HandleMissingDefaultRole(IDictionary<string, ObservableCollection<TortenexPicklistEntry>> pickList, string key, string role)
        {
            ObservableCollection<TortenexPicklistEntry> postList = null;
            if (pickList == null || !pickList.TryGetValue(key, out postList))
                return role;

            if (postList.Count > 0 && !postList.Any(x => x.Value == role))
            {
                return postList[0].Value;
            }

            return role;
        }

        /// <summary>
        /// The copy flag becomes true only when enable_parent_account_address_copy__v is on and
        /// disable_hierarchy_autocreate__v is off. Both settings default to false when they are
        /// absent.
        /// </summary>
        private void Init()
        {
            if (TortenexSettings.GetBooleanWithDefault("enable_parent_account_address_copy__v", false) && !TortenexSettings.GetBooleanWithDefault("disable_hierarchy_autocreate__v", false))
            {
                _isParentAddrCpy = true;
            }
        }

        /// <summary>
        /// Replaces the list rather than adding to it. Anything holding the old list from
        /// Territories keeps the old contents.
        /// </summary>
        internal void InitTerritories()
        {
            _territories = RepoTerritory.GetAllUserTerritoriesSortedByLevels();
        }

        /// <summary>
        /// Clears the earlier errors first, then appends the errors of the account, child-account,
        /// tsf__v and address view models in that order. The result is true only when none of them
        /// reported an error.
        /// </summary>
        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            RecordErrors.Clear();

            ValidateAccountViewModel(useCloneValidation);
            ValidateChildAccountViewModel(useCloneValidation);
            ValidateTSFViewModel(useCloneValidation);
            ValidateAddressViewModel(useCloneValidation);

            return (RecordErrors.Count == 0);
        }

        /// <summary>
        /// Works in two modes. Without a parent, it fully validates the single new address. With a
        /// parent, it checks that a parent address is selected and only checks the license fields
        /// of _vmAddress.
        /// </summary>
        private void ValidateAddressViewModel(bool useCloneValidation)
        {
            if (!_isParentWizardEnabled)
            {
                if (_vmAddress != null)
                {
                    MAddress addressModel = (_vmAddress.Model as MAddress);
                    if (HasLicenseFieldOnNAW)
                    {
                        // The status is new__v when a license number is filled in, and empty
                        // otherwise. It is written both to the model and to Parameters, so both
                        // carry the same value.
                        string licenseStatus = string.IsNullOrEmpty(addressModel.license__v) ? string.Empty : "new__v";
                        addressModel.license_status__v = licenseStatus;
                        _vmAddress.Parameters["license_status__v"] = licenseStatus;
                    }
                    // A standalone address is the account's only address, so it is always marked
                    // as the primary one.
                    addressModel.primary_cda__v = true;
                    _vmAddress.Parameters["primary_cda__v"] = true;
                    _vmAddress.Validate(false, useCloneValidation);

                    foreach (string error in _vmAddress.RecordErrors)
                    {
                        this.RecordErrors.Add(error);
                    }
                }
            }
            else
            {
                // An error is raised only when parent addresses exist and none is selected. A
                // parent with no addresses passes this check.
                if (_parentAddresses.Count > 0)
                {
                    if (_parentAddresses.FirstOrDefault(x => x.IsSelected) == null)
                    {
                        this.RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("ADDRESS_REQUIRED", "account__v", "Error: You must select at least one address."));
                    }
                }

                if (_vmAddress != null)
                {
                    _vmAddress.ValidateLicenseFields();
                    foreach (string error in _vmAddress.RecordErrors)
                    {
                        this.RecordErrors.Add(error);
                    }
                }
            }
        }

        private void ValidateTSFViewModel(bool useCloneValidation)
        {
            if (_vmTSF != null)
            {
                _vmTSF.Validate(false, useCloneValidation);

                foreach (string error in _vmTSF.RecordErrors)
                {
                    this.RecordErrors.Add(error);
                }
            }
        }

        /// <summary>
        /// Skipped unless the child-account section setting and the parent wizard are both on.
        /// Reading ChildAccountSectionVM below may create the section view model.
        /// </summary>
        private void ValidateChildAccountViewModel(bool useCloneValidation)
        {
            if (!TortenexSettings.IsChildAccountSectionEnabledInWizards || !IsParentWizardEnabled)
            {
                return;
            }

            if (ChildAccountSectionVM != null)
            {
                ChildAccountSectionVM.Validate(false, useCloneValidation);

                foreach (string error in ChildAccountSectionVM.RecordErrors)
                {
                    this.RecordErrors.Add(error);
                }
            }
        }

        private void ValidateAccountViewModel(bool useCloneValidation)
        {
            if (_vmAccountDetail != null)
            {
                _vmAccountDetail.Validate(false, useCloneValidation);
                foreach (string error in _vmAccountDetail.RecordErrors)
                {
                    this.RecordErrors.Add(error);
                }
            }
        }

        /// <summary>
        /// Returns the record type id of the chosen parent account, or null when no parent is set
        /// or the value is blank.
        /// </summary>
        internal string GetParentRecordType()
        {
            string acctRecordType = (VMAcctDetail?.Model as MAccount)?.primary_parent__v;
            return !string.IsNullOrWhiteSpace(acctRecordType) ? AccountUtils.getRecordTypeId(acctRecordType) : null;
        }

        /// <summary>
        /// Copies the account's chosen parent into the child-account section. Nothing happens if
        /// either model is missing.
        /// </summary>
        internal void updateChildAccountParentAccountId()
        {
            MAccount account = VMAcctDetail?.Model as MAccount;
            if (account != null)
            {
                MChildAccount childAccount = ChildAccountSectionVM?.Model as MChildAccount;
                if (childAccount != null)
                {
                    childAccount.parent_account__v = account.primary_parent__v;
                }
            }
        }

        /// <summary>
        /// Clears the list and then refills it with the parent's addresses. It only refills when an
        /// account model exists, address__v is creatable and a parent is set.
        /// </summary>
        internal void updateParentAddresses()
        {
            ParentAddresses.Clear();

            if (VMAcctDetail != null && VMAcctDetail.Model != null && MetadataProvider.CanCreate("address__v", true))
            {
                string parentAddressValue = (VMAcctDetail.Model as MAccount).primary_parent__v;
                if (!string.IsNullOrWhiteSpace(parentAddressValue))
                {
                    // Stays true only when ADD_ADDRESS change requests are allowed, _vmAddress
                    // exists, and the address manage mode is neither NetworkCustomerMaster nor
                    // hcpCreateReadOnly, nor Undefined while address__v is creatable with the
                    // false flag.
                    bool isSingleAddress = true;
                    if (ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.ADD_ADDRESS) && _vmAddress != null)
                    {
                        RTManageMode addressDCRMode = _vmAddress.RecordTypeManageMode;
                        if (MetadataProvider.CanCreate("address__v", false) && addressDCRMode == RTManageMode.Undefined)
                        {
                            isSingleAddress = false;
                        }
                        else if(addressDCRMode == RTManageMode.NetworkCustomerMaster || addressDCRMode == RTManageMode.hcpCreateReadOnly)
                        {
                            isSingleAddress = false;
                        }
                    }
                    else
                    {
                        isSingleAddress = false;
                    }

                    // Reads only the shared field list defined at the bottom of this class.
                    var repVerifiedAccts = RepoAddress.GetAccountAddresses(parentAddressValue, addressFields, true);
                    foreach (MAddress parentAccountAddress in repVerifiedAccts)
                    {
                        var parentAddress = new NAWMAddress(parentAccountAddress, this);
                        // Addresses that are primary on the parent start out selected and primary,
                        // so a parent with a primary address passes the selection check without
                        // any user action.
                        parentAddress.IsPrimary = parentAccountAddress.primary_cda__v;
                        if (parentAddress.IsPrimary)
                        {
                            parentAddress.IsSelected = true;
                        }
                        parentAddress.IsSingleAddress = isSingleAddress;
                        ParentAddresses.Add(parentAddress);
                    }
                }

                // Only raised inside the outer check. A clear done when that check fails does not
                // notify HasAddresses.
                RaisePropertyChanged(nameof(HasAddresses));
            }
        }

        /// <summary>
        /// Called when a parent address's selection changes, and keeps the primary flag on a
        /// selected address. For example, with A selected and primary and B selected, unselecting A
        /// moves primary to B. If nothing else is selected, no primary remains. Selecting C while
        /// no primary exists makes C primary.
        /// </summary>
        internal void SetPrimaryAddress(NAWMAddress address)
        {
            if (address.IsSelected)
            {
                if (ParentAddresses.FirstOrDefault(x => x.IsPrimary) == null)
                {
                    address.IsPrimary = true;
                }
            }
            else
            {
                if (address.IsPrimary)
                {
                    address.IsPrimary = false;
                    NAWMAddress nextPrimary = ParentAddresses.FirstOrDefault(x => x.IsSelected);
                    if (nextPrimary != null)
                    {
                        nextPrimary.IsPrimary = true;
                    }
                }
            }
        }

        /// <summary>
        /// Saves locally first, and only goes on to the shadow round trip when the
        /// unverified-account setting is on and the account produced a change request. If the
        /// shadow save does not happen or fails, it falls back to normal navigation.
        /// </summary>
        public async override void Save(bool validate = true, bool allowAutoSend = true)
        {
            if (DoSave(allowAutoSend))
            {
                bool isShadowAccount = false;
                if (TortenexSettingsHelper.CanCreateUnverifiedAccount && VMAcctDetail != null && VMAcctDetail.DCRTobeSaved != null)
                {
                    // Sends only the account's change request id and waits for the server's upload
                    // result.
                    UploadAndParseShadowAccountResult result = await VMSyncWindow.Instance.SendReceiveShadowAccount(VMAcctDetail.DCRTobeSaved.id);
                    if (result != null && result.IsSuccess)
                    {
                        ShadowAccountResult = result;
                        string accountId = GetShadowAccountId();
                        if (!String.IsNullOrEmpty(accountId))
                        {
                            isShadowAccount = SaveShadowAccount(accountId);
                            if (isShadowAccount)
                            {
                                NavigateToShadowAccount(accountId);
                            }
                        }
                    }
                }
                // Reached both when there was no shadow request and when any step of the shadow
                // save failed.
                if (!isShadowAccount)
                {
                    // DCRGoBack decides between going back to the current page and opening the
                    // newly created account.
                    if (VMAcctDetail.DCRGoBack)
                    {
                        NavigationService.NavigateToCurrent();
                    }
                    else
                    {
                        NavigateToAccountDetailsForNewlyCreatedAccount();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the saved account read-only, using its local id and record type.
        /// </summary>
        public void NavigateToAccountDetailsForNewlyCreatedAccount()
        {
            NavigationService.Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(VMAcctDetail.Model.id, "account__v", VMAcctDetail.Model.object_type__v, eObjectState.Read, null));
        }

        /// <summary>
        /// The record type is passed as null because only the server-saved id is known here.
        /// </summary>
        public void NavigateToShadowAccount(string accountId)
        {
            NavigationService.Navigate("account__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountId, "account__v", null, eObjectState.Read, null));
        }

        public bool IsCRMManagedAccount
        {
            get
            {
                return VMAcctDetail.GetRTManagedMode() == RTManageMode.NetworkCustomerMaster;
            }
        }

        /// <summary>
        /// Returns false if there is no account view model or the account save fails. The address
        /// and child-account saves that follow do not change the result. It needs
        /// ShadowAccountResult to be set beforehand, because the SetShadow*Values helpers read it.
        /// </summary>
        public bool SaveShadowAccount(string acctId)
        {
            if (VMAcctDetail == null)
            {
                return false;
            }

            bool isSaveSuccess = true;
            if (VMAcctDetail.DCRTobeSaved != null)
            {
                // Runs before DCRTobeSaved is cleared, because it needs that request's id.
                ApplyShadowAccountIdToDCRs(VMAcctDetail.DCRTobeSaved.id, acctId);
            }
            // Clearing the request makes the following DoSave write the account record itself
            // rather than a change request.
            VMAcctDetail.DCRTobeSaved = null;
            MAccount account = VMAcctDetail.Model as MAccount;
            // Puts the server-saved id on the model before saving, so the address and child
            // account saved below point at that id.
            SetShadowAccountValues(ref account);
            if (!VMAcctDetail.DoSave(false))
            {
                return false;
            }
            if (_vmAddress != null)
            {
                _vmAddress.DCRTobeSaved = null;
                // The shadow flag makes SaveAddress drop the address request and apply the
                // server-saved address id.
                SaveAddress(account, true);
            }
            string primaryParent = account.primary_parent__v;
            // The shadow flag forces the direct child-account save path, whatever the
            // change-request mode.
            SaveChildAccount(account, primaryParent, true);

            // Runs after all the shadow records are saved, so it sees every id the helpers
            // collected.
            DeleteShadowRecordsInAddLog();

            ShadowAccountResult = null;
            return isSaveSuccess;
        }

        /// <summary>
        /// Points account__v at the new id on the given change request and on every request whose
        /// parent is that request. Database errors are ignored, and the command is always disposed.
        /// </summary>
        private void ApplyShadowAccountIdToDCRs(string dcrId, string acctId)
        {
            SQLiteCommand cmd = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn.CreateCommand();
            try
            {
                // The same id is bound twice because it fills both placeholders, in order.
                cmd.CommandText = "Update data_change_request__v set account__v = ? where id = ? or parent_data_change_request__v = ?";
                cmd.Bind(acctId);
                cmd.Bind(dcrId);
                cmd.Bind(dcrId);
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // swallow exception
            }
            finally
            {
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Saves the account, then its dependents. It returns false only when the account save
        /// fails. When account records cannot be created directly, it stops after the address and
        /// child account and returns true.
        /// </summary>
        public override bool DoSave(bool allowAutoSend = true)
        {
            // The account counts as directly creatable only if account records can be created and
            // its record type is not in NetworkCustomerProspect mode.
            bool canCreateAccount = MAccount.CreateAccountObject && VMAcctDetail.GetRTManagedMode() != RTManageMode.NetworkCustomerProspect;
            bool isTerrLookupCreatable = (MetadataProvider.GetDescribeObjectResult("account_territory_loader__v")?.Creatable??false)
                && canCreateAccount;

            // Outside the parent wizard, any parent picked earlier is cleared so no child account
            // or affiliation is created for it.
            if (!IsParentWizardEnabled)
            {
                VMAcctDetail.SetValue("primary_parent__v", null);
            }

            MAccount account = VMAcctDetail.Model as MAccount;
            string primaryParent = account.primary_parent__v;

            // When the account itself is not created directly, the parent is handed on through
            // Parameters instead of the record.
            if (!string.IsNullOrEmpty(primaryParent) && !MAccount.CreateAccountObject)
            {
                VMAcctDetail.Parameters["primary_parent__v"] = primaryParent;
            }
            // Territories are stored wrapped in semicolons, so an ApiName of T1 becomes ;T1;. When
            // the loader object is creatable, the value is not written here, because the loader
            // record below carries it.
            if (_territory != null && !String.IsNullOrEmpty(_territory.id))
            {
                account.territoryName = _territory.Name;
                if (!isTerrLookupCreatable)
                {
                    if (canCreateAccount)
                    {
                        account.territory__v = $";{_territory.ApiName};"; 
                    }
                    else
                    {
                        VMAcctDetail.Parameters["territory__v"] = $";{_territory.ApiName};";                            
                    }
                }
            }
            if (VMAcctDetail != null && VMAcctDetail.DCRTobeSaved is not null && VMAcctDetail.DCRTobeSaved.network_customer_master_mode__v != CRMModes.NotUpdated)
            {
                MetadataProvider.IsFieldUpdateOrCreatable("data_change_request__v", "network_session_id__v");
            }
            // The account is saved before anything else because every later record uses
            // account.id. If it fails, no other record is written.
            if (!VMAcctDetail.DoSave(false))
            {
                return false;
            }

            // The address must be saved before the tsf__v record, because it sets
            // _primaryAddressId.
            SaveAddress(account);
            SaveChildAccount(account, primaryParent);
            // For a new unverified account with a pending request, auto-send is turned off,
            // because Save sends that request itself through SendReceiveShadowAccount.
            if ((VMState == eObjectState.New && TortenexSettingsHelper.CanCreateUnverifiedAccount && VMAcctDetail.DCRTobeSaved != null))
            {
                allowAutoSend = false;
            }
            // Without a direct account record there is no local id to link the affiliation, the
            // tsf__v record or the loader to, so those steps are skipped.
            if (!canCreateAccount)
            {
                if (allowAutoSend)
                {
                    RealTimeSyncUtils.TriggerAutoSend();
                }
                return true;
            }

            // The affiliation runs from the new account to its parent and is only saved when a
            // parent was chosen.
            if (_vmAffiliation != null && !string.IsNullOrEmpty(primaryParent))
            {
                MAffiliation affiliation = _vmAffiliation.Model as MAffiliation;
                affiliation.to_account__v = primaryParent;
                affiliation.from_account__v = account.id;
                _vmAffiliation.DoSave(false);
            }

            // The tsf__v record and the loader are only written when a territory with an id is
            // chosen.
            if (_territory != null && !String.IsNullOrEmpty(_territory.id))
            {
                if (_vmTSF != null)
                {
                    MTSF tsf = _vmTSF.Model as MTSF;
                    tsf.account__v = account.id;
                    tsf.territory_name__v = _territory.Name;
                    tsf.territory__v = _territory.id;
                    // Uses the primary address saved earlier in this call, if there was one.
                    if (!String.IsNullOrEmpty(_primaryAddressId))
                    {
                        tsf.address__v = _primaryAddressId;
                    }
                    _vmTSF.DoSave(false);
                }
                // No loader record is written during clone validation.
                if (isTerrLookupCreatable && !InCloneValidation)
                {
                    MATL newObject = (MATL)SObjectBuilder.CreateNewInstance("account_territory_loader__v");
                    newObject.account__v = account.id;
                    if (!string.IsNullOrEmpty(_territory.ApiName))
                    {
                        newObject.territory__v = $";{_territory.ApiName};"; 
                    }
                    IDataService svc = DataServiceFactory.GetInstance();
                    svc.ObjectName = "account_territory_loader__v";
                    svc.SelectFields = new HashSet<string>() { "name__v", "account__v", "territory__v" };
                    svc.Save(newObject);
                }
            }

            // Auto-send runs last, after every local record has been saved.
            if (allowAutoSend)
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }

            return true;

        }

        /// <summary>
        /// Returns the SavedId of the first account__v object in the upload result, or an empty
        /// string when there is none.
        /// </summary>
        public string GetShadowAccountId()
        {
            string accountId = String.Empty;
            if (ShadowAccountResult != null && ShadowAccountResult.MobileTransaction != null &&
                ShadowAccountResult.MobileTransaction.Objects != null && ShadowAccountResult.MobileTransaction.Objects.Count > 0)
            {
                MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction.MobileTransactionObject accountObj =
                    ShadowAccountResult.MobileTransaction.Objects.FirstOrDefault(x => x.Name == "account__v");
                if (accountObj != null)
                {
                    accountId = accountObj.SavedId;
                }
            }

            return accountId;
        }

        /// <summary>
        /// Gives the local account the server-saved id and audit users. Field names are matched
        /// case-insensitively through ToUpper. Any user id that is empty on the server side falls
        /// back to the current user.
        /// </summary>
        private void SetShadowAccountValues(ref MAccount account)
        {
            if (ShadowAccountResult != null && ShadowAccountResult.MobileTransaction != null &&
                ShadowAccountResult.MobileTransaction.Objects != null && ShadowAccountResult.MobileTransaction.Objects.Count > 0 &&
                account != null)
            {
                GetUserInfoResult userInfo = MetadataProvider.GetUserInfo();
                MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction transaction = ShadowAccountResult.MobileTransaction;
                MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction.MobileTransactionObject accountObj =
                    transaction.Objects.FirstOrDefault(x => x.Name == "account__v");
                if (accountObj != null)
                {
                    string createdByUserId = accountObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "CREATEDBYID")?.Value;
                    string updatedByUserId = accountObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "LASTMODIFIEDBYID")?.Value;
                    string ownerUserId = accountObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "OWNERID")?.Value;

                    string shadowAccountId = accountObj.SavedId;
                    // The id is recorded so DeleteShadowRecordsInAddLog can remove its AddLog_vod
                    // row later.
                    if (!_shadowIds.Contains(shadowAccountId))
                    {
                        _shadowIds.Add(shadowAccountId);
                    }
                    account.id = shadowAccountId;
                    // For example, if CREATEDBYID is missing or empty, created_by__v becomes the
                    // signed-in user's id.
                    account.created_by__v = !string.IsNullOrEmpty(createdByUserId) ? createdByUserId : userInfo?.userId;
                    account.modified_by__v = !string.IsNullOrEmpty(updatedByUserId) ? updatedByUserId : userInfo?.userId;
                    account.ownerid__v = !string.IsNullOrEmpty(ownerUserId) ? ownerUserId : userInfo?.userId;
                    // IsNew_vod false with IsShadowNew_vod true marks the record as saved on the
                    // server while still new locally.
                    account.IsNew_vod = false;
                    account.IsShadowNew_vod = true;
                }
            }
        }

        /// <summary>
        /// Applies the same id and audit-user copy to a new child-account record. It needs both an
        /// account__v object and a child_account__v object in the result, and the unverified
        /// child-account setting on.
        /// </summary>
        private void SetShadowChildAccountValues(ref MChildAccount childAccount)
        {
            if (ShadowAccountResult != null && ShadowAccountResult.MobileTransaction != null &&
                ShadowAccountResult.MobileTransaction.Objects != null && ShadowAccountResult.MobileTransaction.Objects.Count > 0 &&
                childAccount != null)
            {
                GetUserInfoResult userInfo = MetadataProvider.GetUserInfo();
                MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction transaction = ShadowAccountResult.MobileTransaction;
                MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction.MobileTransactionObject accountObj =
                    transaction.Objects.FirstOrDefault(x => x.Name == "account__v");
                if (accountObj != null)
                {
                    MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction.MobileTransactionObject childAccountObj =
                        transaction.Objects.FirstOrDefault(x => x.Name == "child_account__v");
                    if (childAccountObj != null && TortenexSettingsHelper.CanCreateUnverifiedChildAccount)
                    {
                        string createdByUserId = childAccountObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "CREATEDBYID")?.Value;
                        string updatedByUserId = childAccountObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "LASTMODIFIEDBYID")?.Value;
                        string ownerUserId = childAccountObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "OWNERID")?.Value;

                        string shadowAccountId = childAccountObj.SavedId;
                        if (!_shadowIds.Contains(shadowAccountId))
                        {
                            _shadowIds.Add(shadowAccountId);
                        }
                        childAccount.id = shadowAccountId;
                        childAccount.created_by__v = !string.IsNullOrEmpty(createdByUserId) ? createdByUserId : userInfo?.userId;
                        childAccount.modified_by__v = !string.IsNullOrEmpty(updatedByUserId) ? updatedByUserId : userInfo?.userId;
                        childAccount.ownerid__v = !string.IsNullOrEmpty(ownerUserId) ? ownerUserId : userInfo?.userId;
                        // Points the child link at the server-saved account id rather than the
                        // local one.
                        childAccount.child_account__v = accountObj.SavedId;
                        childAccount.IsNew_vod = false;
                        childAccount.IsShadowNew_vod = true;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same id and audit-user copy to an address. It needs both an account__v
        /// object and an address__v object in the result, and the unverified address setting on.
        /// </summary>
        private void SetShadowAddressValues(ref MAddress address)
        {
            if (ShadowAccountResult != null && ShadowAccountResult.MobileTransaction != null &&
                ShadowAccountResult.MobileTransaction.Objects != null && ShadowAccountResult.MobileTransaction.Objects.Count > 0 &&
                address != null)
            {
                GetUserInfoResult userInfo = MetadataProvider.GetUserInfo();
                MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction transaction = ShadowAccountResult.MobileTransaction;
                MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction.MobileTransactionObject accountObj =
                    transaction.Objects.FirstOrDefault(x => x.Name == "account__v");
                if (accountObj != null)
                {
                    MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction.MobileTransactionObject addressObj =
                        transaction.Objects.FirstOrDefault(x => x.Name == "address__v");
                    if (addressObj != null && TortenexSettingsHelper.CanCreateUnverifiedAddress)
                    {
                        string createdByUserId = addressObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "CREATEDBYID")?.Value;
                        string updatedByUserId = addressObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "LASTMODIFIEDBYID")?.Value;
                        string ownerUserId = addressObj.Fields?.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "OWNERID")?.Value;

                        string shadowAccountId = addressObj.SavedId;
                        if (!_shadowIds.Contains(shadowAccountId))
                        {
                            _shadowIds.Add(shadowAccountId);
                        }
                        address.id = shadowAccountId;
                        address.created_by__v = !string.IsNullOrEmpty(createdByUserId) ? createdByUserId : userInfo?.userId;
                        address.modified_by__v = !string.IsNullOrEmpty(updatedByUserId) ? updatedByUserId : userInfo?.userId;
                        address.ownerid__v = !string.IsNullOrEmpty(ownerUserId) ? ownerUserId : userInfo?.userId;
                        // Links the address to the server-saved account id.
                        address.account__v = accountObj.SavedId;
                        address.IsNew_vod = false;
                        address.IsShadowNew_vod = true;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the AddLog_vod rows for all collected ids in one statement. Errors are ignored,
        /// and the list is emptied even if the delete fails.
        /// </summary>
        private void DeleteShadowRecordsInAddLog()
        {
            if (_shadowIds.Count > 0)
            {
                StringBuilder sbInClause = new StringBuilder();
                foreach (string value in _shadowIds)
                {
                    if (sbInClause.Length > 0)
                    {
                        sbInClause.Append(",");
                    }
                    // Builds one placeholder per id, so three ids give ?,?,? inside the in clause.
                    sbInClause.Append("?");
                }

                SQLiteCommand cmd = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn.CreateCommand();
                try
                {
                    cmd.CommandText = "DELETE from AddLog_vod where id in (" + sbInClause.ToString() + ")";
                    foreach (string value in _shadowIds)
                    {
                        cmd.Bind(value);
                    }
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    // swallow exception
                }
                finally
                {
                    cmd.Dispose();
                }
                _shadowIds.Clear();
            }
        }

        /// <summary>
        /// Links the new account to its parent, either by saving a child_account__v record directly
        /// or through a change request.
        /// </summary>
        private void SaveChildAccount(MAccount account, string primaryParent,bool isShadowAccount = false)
        {
            //Do not create a child account record if the settings for hierarchy is turned off
            if (TortenexSettings.GetBooleanWithDefault("disable_hierarchy_autocreate__v", false))
                return;

            // No link is made without a parent or when the parent is a person account.
            if (string.IsNullOrEmpty(primaryParent) || AccountUtils.isPersonAccount(primaryParent))
            {
                return;
            }

            if (InCloneValidation)
                return;

            // Read on its own here rather than taken from _isParentAddrCpy, so it ignores the
            // hierarchy setting that Init also checks.
            bool bCopyAddress = TortenexSettings.GetBooleanWithDefault("enable_parent_account_address_copy__v", false);

            string childRecordType = account.object_type__v;
            string parentRecordType = AccountUtils.getRecordTypeId(primaryParent);
            string childCountry = (string)account.GetValue("DCRCountryCode");
            var DCRTypeForChild = VMChildAccount.getDCRModeByRT(childRecordType, childCountry, parentRecordType, this.CountryCode, true);


            // The direct save path requires both record kinds to be creatable and a change-request
            // mode of Undefined or NetworkCustomerMaster. A shadow save always takes this path.
            if ((MChildAccount.CreateChildAcctObject && MAccount.CreateAccountObject && (DCRTypeForChild == RTManageMode.Undefined || DCRTypeForChild == RTManageMode.NetworkCustomerMaster)) || isShadowAccount)
            {
                MChildAccount newObject = (MChildAccount)SObjectBuilder.CreateNewInstance("child_account__v");
                newObject.child_account__v = account.id;
                newObject.parent_account__v = primaryParent;
                newObject.copy_address__v = bCopyAddress;
                IDataService svc = DataServiceFactory.GetInstance();
                svc.ObjectName = "child_account__v";
                svc.SelectFields = new HashSet<string>() { "name__v", "child_account__v", "parent_account__v", "primary__v", "copy_address__v" };
                // Every field of the child-account section is copied onto the new record and added
                // to the saved field list.
                if (ChildAccountSectionVM != null)
                {
                    foreach (KeyValuePair<string, VMField> item in ChildAccountSectionVM.VMFields)
                    {
                        svc.SelectFields.Add(item.Key);
                        newObject.SetValue(item.Key, ChildAccountSectionVM.GetValue(item.Key));
                    }
                }
                // In a shadow save, the record gets the server-saved ids before it is written.
                if (isShadowAccount)
                {
                    SetShadowChildAccountValues(ref newObject);
                }
                svc.Save(newObject);
            }
            else if (ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.CHILD_ACCOUNT)
                    && DCRTypeForChild != RTManageMode.hcpCreateReadOnly)
            {
                // Change-request path. It is taken only when child-account requests are allowed
                // and the mode is not hcpCreateReadOnly.
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // The account id is passed only when accounts are created directly, matching the
                // rule in ChildAccountSectionVM.
                if (MAccount.CreateAccountObject)
                {
                    parameters["child_account__v"] = account.id;
                }
                parameters["parent_account__v"] = primaryParent;
                if (bCopyAddress)
                {
                    parameters["copy_address__v"] = bCopyAddress;
                }
                parameters["DCRCountryCode"] = this.CountryCode;
                VMChildAccount vmChildAccount = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "child_account__v", null, eObjectState.New, parameters) as VMChildAccount;

                if (ChildAccountSectionVM != null)
                {
                    vmChildAccount.SetVMFields(ChildAccountSectionVM.VMFields);
                    foreach (KeyValuePair<string, VMField> item in ChildAccountSectionVM.VMFields)
                    {
                        vmChildAccount.SetValue(item.Key, ChildAccountSectionVM.GetValue(item.Key));
                    }
                }

                vmChildAccount.ParentRecordTypeId = AccountUtils.getRecordTypeId(primaryParent);
                vmChildAccount.ChildRecordTypeId = account.object_type__v;
                // Builds the change request from the record type ids set just above, so those ids
                // must be set first.
                vmChildAccount.CreateDCRObjects();
                // Nests the child request under the account's request and copies its notes.
                if (vmChildAccount.DCRTobeSaved != null && _vmAccountDetail.DCRTobeSaved != null)
                {
                    vmChildAccount.DCRTobeSaved.parent_data_change_request__v = _vmAccountDetail.DCRTobeSaved.id;
                    vmChildAccount.DCRTobeSaved.notes__v = _vmAccountDetail.DCRTobeSaved.notes__v;
                }
                vmChildAccount.DoSave(false);
            }
        }

        /// <summary>
        /// Saves either the selected parent addresses or the single new address, and records the id
        /// of the primary one that was saved.
        /// </summary>
        private void SaveAddress(MAccount account, bool isShadowAccount = false)
        {
            // Cleared first, so a failed or skipped save leaves no stale primary id behind for the
            // tsf__v record.
            _primaryAddressId = string.Empty;
            // set the parent CD
            if (_vmAddress != null && _vmAddress.DCRTobeSaved != null && _vmAccountDetail.DCRTobeSaved != null)
            {
                _vmAddress.DCRTobeSaved.parent_data_change_request__v = _vmAccountDetail.DCRTobeSaved.id;
                _vmAddress.DCRTobeSaved.notes__v = _vmAccountDetail.DCRTobeSaved.notes__v;
            }

            // In parent mode, nothing is saved when the parent has no addresses.
            if (IsParentWizardEnabled)
            {
                if (HasAddresses)
                {
                    SaveAddresses(account, isShadowAccount);
                }
            }
            else
            {
                if (_vmAddress != null)
                {
                    _vmAddress.CopyLicenseFields = false; // no need to copy since we did it ourselves

                    // A shadow save drops the address request and applies the server-saved ids
                    // before writing.
                    if (isShadowAccount)
                    {
                        _vmAddress.DCRTobeSaved = null;
                        MAddress address = _vmAddress.Model as MAddress;
                        SetShadowAddressValues(ref address);
                    }

                    // The single address is always primary, so its id is kept whenever the save
                    // succeeds.
                    if (_vmAddress.DoSave(false))
                    {
                        _primaryAddressId = _vmAddress.Model.id;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new address on the account for each selected parent address, copying its
        /// fields from the stored source record.
        /// </summary>
        private void SaveAddresses(MAccount account, bool isShadowAccount = false)
        {
            // Get the PP State value for later checks against the parent address state
            string ppState = "";
            // If several addresses are marked primary, the last one sets ppState.
            foreach (NAWMAddress addr in _parentAddresses)
            {
                if (addr.IsPrimary)
                {
                    ppState = addr.Address.state_province__v;
                }
            }

            // Unselected parent addresses are skipped.
            foreach (NAWMAddress address in _parentAddresses)
            {
                if (address.IsSelected)
                {
                    ISet<string> addressFields = RepoAddress.GetCountryAddressFields(address.Address.country__v);
                    // Re-reads the source address with the country's full field list, because the
                    // list items only hold the shared fields.
                    MAddress sourceAddress = DataServiceUtils.GetObjectFromId("address__v", address.Address.id, addressFields) as MAddress;
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters["include_in_territory_assignment__v"] = true;
                    foreach (string fieldName in addressFields)
                    {
                        parameters[fieldName] = sourceAddress.GetValue(fieldName);
                    }

                    // Treats both NetworkCustomerMaster and Undefined manage modes as CRM managed
                    // when deciding whether to set entity_reference_id__v.
                    bool sourceAccountCrmManaged = _vmAccountDetail.RecordTypeManageMode == RTManageMode.NetworkCustomerMaster
                        || _vmAccountDetail.RecordTypeManageMode == RTManageMode.Undefined;
                    if (MAccount.CreateAccountObject && sourceAccountCrmManaged)
                    {
                        parameters["entity_reference_id__v"] = account.id;
                    }
                    parameters["account__v"] = account.id;

                    if (account.primary_parent__v.IsSomething())
                    {
                        parameters["controlling_parent_account__v"] = account.primary_parent__v;
                    }
                    parameters["inactive__v"] = false;
                    parameters["primary_cda__v"] = address.IsPrimary;
                    // Links the copy to its source address either when the copy flag from Init is
                    // set, or when network customer master mode is on with inheritance setting 1
                    // and a record type that is neither CRM managed nor third party.
                    if (_isParentAddrCpy
                        || (ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().IsNetworkCustomerMasterModeEnabled
                            && TortenexSettings.SupportNetworkAddressInheritance == 1
                            && !TortenexSettingsHelper.IsCRMManagedRecordType(account.object_type__v, CountryCode)
                            && !TortenexSettingsHelper.IsThirdPartyRecordType(account.object_type__v, CountryCode)))
                    {
                        parameters["controlling_address__v"] = sourceAddress.id;
                        parameters["controlled_address__v"] = true;
                    }

                    // If the selected address is in the same state as parent address, copy the License & License Expiration Date from parent address
                    if (address.Address.state_province__v == ppState && account.ispersonaccount__v && HasLicenseFieldOnNAW && _vmAddress != null)
                    {
                        // The license values come from the wizard's own address view model, not
                        // from the parent address.
                        MAddress address1 = _vmAddress.Model as MAddress;
                        parameters["license__v"] = address1.license__v;
                        parameters["license_expiration_date__v"] = address1.license_expiration_date__v;
                        if (!string.IsNullOrEmpty(address1.license__v))
                        {
                            parameters["license_status__v"] = "new__v";
                        }
                    }
                    parameters["DCRCountryCode"] = this.CountryCode;
                    VMAddress vmAddress = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "address__v", null, eObjectState.New, parameters) as VMAddress;
                    vmAddress.AccountRecordTypeId = account.object_type__v;
                    // Every parameter key is added to the saved fields, so all copied values are
                    // written.
                    vmAddress.DataSvc.SelectFields.UnionWith(parameters.Keys);

                    vmAddress.CopyLicenseFields = false; // No need to copiy license fields as its manually handled.

                    // A shadow save writes the copy without validating it. Otherwise, an address
                    // that fails validation is skipped without stopping the loop.
                    if (isShadowAccount || vmAddress.Validate(false))
                    {
                        //set the parent CD
                        if (_vmAccountDetail.DCRTobeSaved != null && vmAddress.DCRTobeSaved == null)
                        {
                            // Each copy gets its own change request when the account has one, so
                            // it can be nested under the account's request below.
                            vmAddress.CreateDCRObjects();
                        }
                        if (vmAddress.DCRTobeSaved != null && _vmAccountDetail.DCRTobeSaved != null)
                        {
                            vmAddress.DCRTobeSaved.parent_data_change_request__v = _vmAccountDetail.DCRTobeSaved.id;
                            vmAddress.DCRTobeSaved.notes__v = _vmAccountDetail.DCRTobeSaved.notes__v;
                        }
                        // Shadow copies drop their request and receive server-saved ids.
                        if (isShadowAccount)
                        {
                            vmAddress.DCRTobeSaved = null;
                            MAddress newAddress = vmAddress.Model as MAddress;
                            SetShadowAddressValues(ref newAddress);
                        }
                        // Only the primary address's id is kept, and only when its save succeeds.
                        if (vmAddress.DoSave(false) && address.IsPrimary)
                        {
                            _primaryAddressId = vmAddress.Model.id;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fields read for each parent address by updateParentAddresses. It is shared by every
        /// instance and never changed.
        /// </summary>
        private static ISet<string> addressFields = new HashSet<string>()
        {
            "name__v",
            "street_address_2_cda__v",
            "city_cda__v",
            "state_province__v",
            "postal_code_cda__v",
            "country__v",
            "primary_cda__v",
            "address_type__v",
            "billing_cda__v",
            "shipping_cda__v",
            "home_cda__v",
            "mailing__v",
            "business_cda__v"
        };
    }
}
