/*
 * A view model that loads, validates, saves and navigates a single address record, and builds data
 * change requests (DCRs) for it. InitInstance fixes the country code and whether calls are
 * allowed, and PostInitInstance snapshots the original state/province and the pending DCR lines
 * per field. Save validates and then runs DoSave, which syncs license fields from sibling
 * addresses before the base save. When unverified addresses may be created, a new address with a
 * DCR is sent and received straight away. Its server-assigned id and owner fields are then saved
 * locally before navigating to that address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// ViewModel class for Address
    /// </summary>
    public class VMAddress : VMBaseDCR
    {
        //Property fields
        bool _isCallEnabled;
        private List<MDataChangeRequest> _pendingDCR;
        /// <summary>
        /// Field names added to the data service's select list in InitDataService, so each of them
        /// is loaded with the record and available when saving.
        /// </summary>
        public static ISet<string> addressFieldsToSave = new HashSet<string> { "name__v", "account__v", "entity_reference_id__v", "inactive__v", "primary_cda__v", "best_times__v", 
                                                                                "license_expiration_date__v", "license__v", "license_status__v", "license_valid_to_sample__v", "sample_status__v" };

        /// <summary>
        /// When true, DoSave copies or clears the five license fields according to the account's
        /// other addresses.
        /// </summary>
        private bool _copyLicenseFields = true;
        /// <summary>
        /// Original state/province captured in PostInitInstance, with null stored as empty; DoSave
        /// compares against it to decide whether stale license values must be cleared.
        /// </summary>
        private string _oldState = string.Empty;

        #region Properties

        public UploadAndParseShadowAccountResult ShadowAddressResult { get; set; }

        public bool CopyLicenseFields
        {
            get { return _copyLicenseFields; }
            set { _copyLicenseFields = value; }
        }
        /// <summary>
        /// Calls an address.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.RelayCommand Commandrecord_call__v => new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
        {
            // Without a model or a parent account there is nothing to attach the call to, so the
            // command does nothing.
            if (Model == null || string.IsNullOrWhiteSpace((Model as MAddress).account__v))
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("account__v", (Model as MAddress).account__v);
            parameters.Add("parent_address__v", Model.id);
            // The call's object type is the default call type for the record type of the address's
            // account.
            string objectName = MetadataProvider.GetDefaultCallObjectTypeId(AccountUtils.getRecordTypeId((Model as MAddress).account__v));

            // The new call starts in the NEW state with the account and this address prefilled as
            // its parent address.
            VMBase vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "call2__v", objectName, eObjectState.NEW, parameters);
            NavigationService.Navigate("call2__v", vm);
        }, () =>
        {
            // The command can execute only while calls are allowed, which InitInstance derives
            // from the account's Do Not Call flag.
            return IsCallEnabled;
        });
        #endregion

        public List<MDataChangeRequest> PendingDCR { get { return _pendingDCR; } }

        public bool IsCallEnabled
        {
            get
            {
                return _isCallEnabled;
            }
            private set
            {
                _isCallEnabled = value;
                // Launching media follows the same rule as calling, so both are switched on or off
                // together.
                IsLaunchMediaEnabled = _isCallEnabled;
            }
        }
        private string _accountRecordTypeId;

        internal string AccountRecordTypeId
        {
            get
            {
                // Lazily looked up from the account once; while account__v is null the value stays
                // null and the lookup is retried on the next read.
                if (_accountRecordTypeId == null && (Model as MAddress).account__v != null)
                {
                     _accountRecordTypeId = AccountUtils.getRecordTypeId((Model as MAddress).account__v);
                }
                return _accountRecordTypeId;
            }
            set
            {
                _accountRecordTypeId = value;
            }
        }       
        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            // A caller can pass the record type in so the lookup from the account is skipped.
            if (initParams != null && initParams.ContainsKey("AccountRecordTypeId"))
            {
                _accountRecordTypeId = (initParams["AccountRecordTypeId"] as string);
            }
            // The model is read only after the base initialization has run.
            base.InitInstance(initParams);
            MAddress addr = Model as MAddress;
            if (addr != null)
            {
                // The country code is only re-derived when none is set or it equals the login
                // user's own country code.
                if (string.IsNullOrEmpty(CountryCode) || CountryCode == MUser.LoginUser.country_code__v)
                {
                    // Starting point is the country taken from the address's CDA country field.
                    string countryCode = AccountUtils.GetCountryCodeFromCda(addr.country__v);
                    SObject acct = DataServiceUtils.GetObjectFromId("account__v", addr.account__v);
                    if (acct != null)
                    {
                        // When the account exists locally, the network/CRM mapping decides the
                        // country from the account id, its person-account flag and the CDA-derived
                        // country.
                        CountryCode = NetworkCRMMappingUtil.GetCountryCodeBasedOnMapping("account__v", acct.id, (acct as MAccount).ispersonaccount__v, countryCode);
                    }
                    else if (!string.IsNullOrWhiteSpace(countryCode) && MUser.LoginUser.ValidCountries().Contains(countryCode))
                    {
                        // Without a local account, the CDA country is used only if it is non-blank
                        // and among the user's valid countries; otherwise the current value stays.
                        CountryCode = countryCode;
                    }
                }              
            }
            //Call enabled if Do Not Call is disabled
            IsCallEnabled = !AccountUtils.IsDoNotCallEnabled(addr?.account__v);
        }

        protected override void InitDataService()
        {
            base.InitDataService();

            // Every field in addressFieldsToSave is selected; lock__v is selected as well but is
            // not part of that set.
            foreach (string fieldName in addressFieldsToSave)
            {
                DataSvc.SelectFields.Add(fieldName);
            }
            DataSvc.SelectFields.Add("lock__v");

            // EUR Release 3
            // this way we ensure, when saving an address, that those 2 fields can only be updated by the handleTypeFieldsUpdates
            // we cannot add them as system fields, because the Validate function may add those 2 fields to the ToSave list of fields,
            // which would count as a modification and trigger a save for SF CRM, that can have a validation rule that prevent saving an Active address with no licence fields set.
            if (DataSvc.ReadOnlyFieldsToSave != null)
            {
                DataSvc.ReadOnlyFieldsToSave.Add("license_expiration_date__v");
                DataSvc.ReadOnlyFieldsToSave.Add("License_Status_vod");
            }
        }

        public override async void Save(bool validate = true, bool allowAutoSend = true)
        {
            if (validate && !Validate(false, true))
            {
                return;
            }

            // The shadow path needs all three: a new record, the setting allowing unverified
            // addresses, and a DCR prepared during validation.
            bool shadowAccount = VMState == eObjectState.NEW && TortenexSettingsHelper.CanCreateUnverifiedAddress && DCRTobeSaved != null;

            if (shadowAccount)
            {
                allowAutoSend = false; // handle send/receive manually.
            }

            if (DoSave(allowAutoSend))
            {
                if (shadowAccount)
                {
                    // Save is async void, so callers regain control at this await, before the
                    // send/receive and the navigation below have finished.
                    UploadAndParseShadowAccountResult result = await VMSyncWindow.Instance.SendReceiveShadowAccount(DCRTobeSaved.id);
                    
                    if (result != null && result.IsSuccess)
                    {
                        ShadowAddressResult = result;

                        //Accounting for potential duplicate addresses being created when doing a ShadowRole.
                        string savedId = this.GetShadowAddressId();

                        // Only when the server returned a saved address id is the address saved
                        // again with the server values and opened; any other outcome falls through
                        // to the normal navigation.
                        if (!string.IsNullOrEmpty(savedId))
                        {
                            if (this.SaveShadowAddress())
                            {
                                this.NavigateToShadowAddress(savedId);
                                return;
                            }
                        }
                    }
                }

                //Navigate to view the new object created, or go back, in case of offline mode.
                if(DCRGoBack)
                {
                    // DCRGoBack takes priority over both the return state and opening the saved
                    // record.
                    NavigationService.GoBack();
                }
                else if (ReturnState == null)
                {
                    IViewModelBuilder modelBuilder = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                    // With no return state, the saved record is reopened in view mode (EXISTING).
                    NavigationService.Navigate(SObjectName, modelBuilder.CreateInstance(Model.id, SObjectName, RecordTypeId, eObjectState.EXISTING));
                }
                else
                {
                    NavigateBacktoReturnState();
                }
            }
        }

        public override bool DoSave(bool allowAutoSend = true)
        {
            MAddress addr = Model as MAddress;
            // The entity reference always mirrors the parent account id before saving.
            addr.entity_reference_id__v = addr.account__v;
            if (addr.primary_cda__v && !string.IsNullOrEmpty(addr.account__v))
            {
                // A primary address tells the repository about the new primary for its account
                // before the base save runs.
                RepoAddress.PrimaryAddressUpdated(addr.account__v, addr.id);
            }
            if (CopyLicenseFields)
            {
                var found = false;
                var accountAddresses = RepoAddress.GetAccountAddresses(addr.account__v, MAddress.CallAddrFields, true);
                if (accountAddresses != null && accountAddresses.Count > 0)
                {
                    foreach (var account_address in accountAddresses)
                    {
                        // The first other address of the same account in the same state/province
                        // whose license is "Valid" donates its license fields. An address with a
                        // null state/province never matches, because Equals(null) is false.
                        if (account_address.state_province__v != null && account_address.state_province__v.Equals(addr.state_province__v) && account_address.id != addr.id && account_address.license_valid_to_sample__v == "Valid")
                        {
                            addr.license__v = account_address.license__v;
                            addr.license_expiration_date__v = account_address.license_expiration_date__v;
                            addr.license_status__v = account_address.license_status__v;
                            addr.license_valid_to_sample__v = account_address.license_valid_to_sample__v;
                            addr.sample_status__v = account_address.sample_status__v;

                            found = true;
                            break;
                        }
                    }
                }

                // Example: the state changed from "NY" to "NJ" and no valid "NJ" sibling exists,
                // so all license fields are cleared (the expiration date to null). If the state is
                // unchanged, existing values are kept.
                if (!found && !_oldState.Equals(addr.state_province__v ?? string.Empty))
                {
                    addr.license__v = string.Empty;
                    addr.license_expiration_date__v = null;
                    addr.license_status__v = string.Empty;
                    addr.license_valid_to_sample__v = string.Empty;
                    addr.sample_status__v = string.Empty;
                }
            }

            if (Model.IsNew_vod)
            {
                // Runs only for records not yet saved.
                AddParametersForNonDCRsFieldsBeforeSave(false);
            }
            
            // Save navigates only when this returns true.
            return base.DoSave(allowAutoSend);
        }

        public override void CustomValidations()
        {
            base.CustomValidations();
            MAddress addr = Model as MAddress;
            // A primary address may not be inactive; this adds a record-level error.
            if (addr.primary_cda__v && addr.inactive__v)
            {
                RecordErrors.Add(MessageManager.getMessageCatalogWithDefault("ADDRESS_PRIMARY_MSG", "TABLET",
                    "A primary address cannot be marked inactive."));
            }
            // DCR objects are built only when no record errors exist and the DCR service allows
            // DCRs for addresses.
            if (RecordErrors.Count == 0 && CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Services.Interfaces.IDataChangeRequestService>().CanCreateDCRRecords(Tortenex.CrmDesktop.Common.Features.VObjectTypeName.Address))
            {
                CreateDCRObjects();
            }
        }

        //EUR_PB-1715
        internal void ValidateLicenseFields()
        {
            // All record errors are discarded and then rebuilt below from the field errors alone.
            RecordErrors.Clear();

            string errorMessage = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);

            foreach (KeyValuePair<string, VMField> kvp in VMFields)
            {                                
                string fieldName = kvp.Value.DescribeControl.DefnField.Name;
                // Only the license number and license expiration date are checked here.
                if (fieldName == "license__v"  || fieldName == "license_expiration_date__v")
                {
                    // A required license field without a value gets the "field required" error;
                    // otherwise that same message is removed from the field.
                    if (kvp.Value.IsRequired && !HasRequiredValue(fieldName))
                    {
                        SetFieldError(kvp.Value.DescribeControl.DefnField, errorMessage);
                    }
                    else
                    {
                        ClearFieldError(kvp.Value.DescribeControl.DefnField, errorMessage);
                    }
                }
            }
            
            // The change is raised before the list is rebuilt, so bindings to FieldErrors refresh.
            RaisePropertyChanged("FieldErrors");

            // Each remaining field error becomes a record error of the form "Label: message";
            // fields with no definition are skipped.
            foreach (KeyValuePair<string, System.Collections.ObjectModel.ObservableCollection<string>> pair in FieldErrors)
            {
                if (pair.Value.Count > 0)
                {
                    var fieldDefn = MetadataProvider.GetFieldDefn(SObjectName, pair.Key, true);
                    if (fieldDefn != null)
                    {
                        foreach (var fieldError in pair.Value)
                        {
                            RecordErrors.Add(fieldDefn.Label + ": " + fieldError);
                        }
                    }
                }
            }
        }

        private string GetShadowAddressId()
        {
            string savedId = string.Empty;

            // Returns an empty string when there is no result, no transaction objects or no
            // address__v object.
            if (ShadowAddressResult != null && ShadowAddressResult.MobileTransaction != null && ShadowAddressResult.MobileTransaction.Objects != null && ShadowAddressResult.MobileTransaction.Objects.Count > 0)
            {
                // The first transaction object named address__v supplies the id the server saved.
                var acctObj = ShadowAddressResult.MobileTransaction.Objects.FirstOrDefault(x => { return x.Name == "address__v"; });

                if (acctObj != null)
                {
                    savedId = acctObj.SavedId;
                }
            }

            return savedId;
        }

        protected override void LaunchMediaAction()
        {
            // An offline account-mode call is started for the address's account, using that
            // account's record type and its default call object type.
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            string acctId = (Model as MAddress).account__v;
            parameters.Add("account__v", acctId);

            string recordTypeId = AccountUtils.getRecordTypeId(acctId);

            string callObjectTypeId = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>().GetDefaultCallObjectTypeId(recordTypeId);

            ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Services.ICallReportService>().StartAccountModeOffline(acctId, recordTypeId, callObjectTypeId, parameters);
        }

        private bool SaveShadowAddress()
        {
            // The already-sent DCR is detached before the address is saved again with its
            // server-assigned values.
            this.DCRTobeSaved = null;
            MAddress address = this.Model as MAddress;
            this.SetShadowAddressValues(ref address);
            // Calls the base save directly, skipping this class's DoSave and its license-field
            // copy and primary-address update.
            return base.DoSave();
        }

        private void NavigateToShadowAddress(string addressId)
        {
            IViewModelBuilder modelBuilder = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();
            NavigationService.Navigate("address__v", modelBuilder.CreateInstance(addressId, "address__v"));

        }

        private void SetShadowAddressValues(ref MAddress address)
        {
            if (this.ShadowAddressResult != null && this.ShadowAddressResult.MobileTransaction != null && this.ShadowAddressResult.MobileTransaction.Objects != null 
                && this.ShadowAddressResult.MobileTransaction.Objects.Count > 0 && address != null)
            {
                var userInfo = MetadataProvider.GetUserInfo();

                var shadowAddressObj = this.ShadowAddressResult.MobileTransaction.Objects.FirstOrDefault(x => { return x.Name == "address__v"; });

                // The values are applied only if an address__v object exists and unverified
                // address creation is still allowed.
                if (shadowAddressObj != null && TortenexSettingsHelper.CanCreateUnverifiedAddress)
                {
                    // Field names are compared case-insensitively by upper-casing them, and empty
                    // names are ignored.
                    string createdById = shadowAddressObj.Fields.FirstOrDefault(x => { return !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "CREATEDBYID"; })?.Value;
                    string modifiedById = shadowAddressObj.Fields.FirstOrDefault(x => { return !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "LASTMODIFIEDBYID"; })?.Value;
                    string ownerId = shadowAddressObj.Fields.FirstOrDefault(x => { return !string.IsNullOrEmpty(x.Name) && x.Name.ToUpper() == "OWNERID"; })?.Value;
                    string savedId = shadowAddressObj.SavedId;

                    // Set Id
                    address.id = savedId;
                    // Any id the server did not return falls back to the current user's id, or to
                    // null if no user info exists.
                    address.created_by__v = string.IsNullOrEmpty(createdById) ? userInfo?.userId : createdById;
                    address.modified_by__v = string.IsNullOrEmpty(modifiedById) ? userInfo?.userId : modifiedById;
                    address.ownerid__v = string.IsNullOrEmpty(ownerId) ? userInfo?.userId : ownerId;
                    // The record is marked as no longer new but as a new shadow record.
                    address.IsNew_vod = false;
                    address.IsShadowNew_vod = true;
                }
            }
        }

        internal override void PostInitInstance()
        {
            base.PostInitInstance(); //called in case we do fetch VMFields during base.PostInitInstance
            MAddress copyFrom = Model as MAddress;
            // Snapshot taken after the base post-init, so DoSave can detect a changed
            // state/province.
            _oldState = copyFrom.state_province__v ?? string.Empty;
            Tortenex.CrmDesktop.Services.Interfaces.IDataChangeRequestService dcrService = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Services.Interfaces.IDataChangeRequestService>();
            // Pending DCR lines are loaded only for existing records when DCR metadata is present;
            // otherwise the map stays empty and HasPendingDRC returns false for every field.
            if (!Model.IsNew_vod && dcrService.HasDCRMetadata())
            {
                _pendingDCRLinesByField = dcrService.GetDCRLinesByApiName(
                    dcrService.GetPendingDCRIds(Tortenex.CrmDesktop.Common.Features.VObjectName.Address, Model.id).ToArray());
            }
        }

        /// <summary>
        /// Pending DCR lines of this address, keyed by field API name.
        /// </summary>
        private Dictionary<string, List<Tortenex.CrmDesktop.Common.Models.Database.data_change_request_line__v>> _pendingDCRLinesByField = new Dictionary<string, List<Tortenex.CrmDesktop.Common.Models.Database.data_change_request_line__v>>();
        public override bool HasPendingDRC(string field)
        {
            return _pendingDCRLinesByField.ContainsKey(field);
        }
        
        internal override void InitDCR(MDataChangeRequest dcr)
        {
            // If the address DCR object type is not found, the DCR is left unchanged.
            var addrType = MetadataProvider.GetObjectTypeByApiName("address__v", "data_change_request__v");

            if (addrType != null)
            {
                dcr.object_type__v = addrType.id;
                // The address id is linked when it is at most 18 characters or the mode is not
                // RT-managed. Example: a 20-character id under RTMANAGED is not set.
                if (Model.id.Length <= 18 || RecordTypeManageMode != global::Metadata.RTManageMode.RTMANAGED)
                {
                    dcr.address__v = Model.id;
                }
                string accountId = (Model as MAddress).account__v;
                if (accountId != null)
                {
                    // The account link follows the same length and mode rule as the address id,
                    // and is skipped when the address has no account.
                    if (accountId.Length <= 18 || RecordTypeManageMode != global::Metadata.RTManageMode.RTMANAGED)
                    {
                        dcr.account__v = accountId;
                    }
                }

                if (TortenexSettingsHelper.IsThirdPartyRecordType(AccountRecordTypeId, CountryCode))
                {
                    // Third-party record types force the mode to 0, whatever the network settings
                    // say.
                    dcr.network_customer_master_mode__v = 0; // No Network mode, in this case.
                }
                else
                {
                    // Otherwise the mode comes from the account network settings, or 0 when none
                    // exist.
                    dcr.network_customer_master_mode__v = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Services.ITortenexAccountSettingsProvider>().NetworkSettings?.network_customer_master_mode__v ?? 0;
                }

                dcr.country_mapping__v = CountryCode;
            }
        }

        internal override global::Metadata.RTManageMode GetRTManagedMode()
        {
            // The DCR mode depends on the account's record type together with the resolved country
            // code.
            return TortenexSettingsHelper.GetAccountDCRModeByRecordType(AccountRecordTypeId, CountryCode);
        }

        public override void Edit()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // With no model there is nothing to edit, so no navigation happens.
            if (Model == null)
            {
                return;
            }

            SObject account = DataServiceUtils.GetObjectFromId("account__v", (Model as MAddress).account__v);
            // The country code is only passed when the account exists locally.
            if (account != null)
            {
                parameters.Add("DCRCountryCode", NetworkCRMMappingUtil.GetCountryCodeBasedOnMapping("account__v", account.id, (account as MAccount).ispersonaccount__v, CountryCode));
            }

           

            IViewModelBuilder modelBuilder = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();
            // Reopens the same record in EDIT state, passing the DCR country code when it was
            // computed.
            NavigationService.Navigate(SObjectName, modelBuilder.CreateInstance(Model.id, SObjectName, RecordTypeId, eObjectState.EDIT, parameters));
        }
    }
}
