using Common.Models.Settings;
using System;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Services.Interfaces;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.Services.Core.Settings
{
    public class TortenexAccountSettingsProvider : MustBeInitializedBase, Common.Interfaces.Services.ITortenexAccountSettingsProvider
    {
        private ITortenexSettingsService TortenexSettingsService { get; set; }
        private ILogWrapper LogWrapper { get; set; }
        private Common.Interfaces.Core.IMetadataProvider _metadataProvider { get; set; }
        public TortenexAccountSettingsProvider(ITortenexSettingsService TortenexSettingsService
            , ILogWrapper LogWrapper
            , Common.Interfaces.Core.IMetadataProvider _metadataProvider)
        {
            this.TortenexSettingsService = TortenexSettingsService;
            this.LogWrapper = LogWrapper;
            this._metadataProvider = _metadataProvider;
        }
        public MAccountNetworkSettings NetworkSettings { get; private set; }
        public MGlobalAccountSearchSettings GlobalAccountSearchSettings { get; private set; }

        /// <summary>
        /// Determines whether to open the Account Search view instead of the
        /// Account Creation view.
        /// </summary>
        public bool IsRedirectToAccountSearchRequired => 
            IsNetworkAccountSearchEnabled || IsGlobalAccountSearchEnabled;

        /// <summary>
        /// True only in network customer master mode with network account search turned on; null
        /// settings count as off.
        /// </summary>
        public bool IsNetworkAccountSearchEnabled
        {
            get
            {
                if (this.IsNetworkCustomerMasterModeEnabled == true)
                {
                    return NetworkSettings?.ActivateNetworkAccountSearch ?? false;
                }

                return false;
            }
        }

        /// <summary>
        /// Only checked when network mode and network search are both off, so at most one of the
        /// two searches is on.
        /// </summary>
        public bool IsGlobalAccountSearchEnabled
        {
            get
            {
                if (!this.IsNetworkCustomerMasterModeEnabled &&
                    this.NetworkSettings?.ActivateNetworkAccountSearch != true)
                {
                    return GlobalAccountSearchSettings?.enable_global_account_search__v ?? false;
                }

                return false;
            }
        }

        public bool IsNetworkCustomerMasterModeEnabled
        {
            get
            {
                // Only the value 1 counts; null settings or any other value mean off.
                return this.NetworkSettings?.network_customer_master_mode__v == 1;
            }
        }

        /// <summary>
        /// Determines whether Account matching should include ALL or only DCR Accounts.
        /// </summary>
        public Common.Interfaces.Core.ObjectTypeFilter AccountObjectTypeFilter
        {
            get
            {
                // DCR change request modes 1 and 2 limit matching to DCR accounts; any other
                // value, including 0, does not.
                if (SeltaVo.Settings.TortenexSettings.DCRChangeRequestMode == 1 ||
                    SeltaVo.Settings.TortenexSettings.DCRChangeRequestMode == 2)
                {
                    return Common.Interfaces.Core.ObjectTypeFilter.DcrOnly;
                }

                return Common.Interfaces.Core.ObjectTypeFilter.NotDcrDefined;
            }
        }

        /// <summary>
        /// Determines whether a user can create a new Account.
        /// </summary>
        /// <returns>True if the user can create a new Account.</returns>
        public bool CanCreateAccount()
        {
            // Check if the following settings are enabled to allow Account creation:
            // Account Network Settings - Activate Network Account Search
            if (this.IsNetworkAccountSearchEnabled)
            {
                return true;
            }
            // Global Account Network Settings - Enable Global Account Search.
            else if (this.IsGlobalAccountSearchEnabled)
            {
                return true;
            }
            // account__v is createable
            // and Account Network Settings Crm Managed Account Types AND Third Party
            // Managed Account Types are not set.
            else if ((this._metadataProvider.CanCreate("account__v") &&
                    this.NetworkSettings?.crm_managed_account_types__v == null &&
                    this.NetworkSettings?.third_party_managed_account_types__v == null))
            {
                return true;
            }
            // account__v is createable
            // and DCR Change Request Mode IS NOT Direct Network Customer Master.
            else if (this._metadataProvider.CanCreate("account__v") &&
                    !this.IsNetworkCustomerMasterModeEnabled &&
                    SeltaVo.Settings.TortenexSettings.DCRChangeRequestMode == SeltaVo.Settings.DCRMode.disabled)
            {
                return true;
            }
            // Network Customer Master Only IS NOT checked
            // and Crm Creation Behavior IS undefined OR "Specific Record Types"
            // and DCR Change Request Mode is "Request Queue" OR "Direct Network Customer Master"
            // and data_change_request__v & data_change_request_line__v are Createable
            // and dcr_field_type__v is not null
            else if ((this.NetworkSettings == null || this.NetworkSettings?.network_customer_master_mode__v == 1 || this.NetworkSettings?.network_customer_master_mode__v == 0) &&
                    (SeltaVo.Settings.TortenexSettings.DCRChangeRequestMode == 1 ||
                    SeltaVo.Settings.TortenexSettings.DCRChangeRequestMode == 2) &&
                    this._metadataProvider.GetDescribeObjectResult("data_change_request__v")?.Creatable == true &&
                    this._metadataProvider.GetDescribeObjectResult("data_change_request_line__v")?.Creatable == true &&
                    this._metadataProvider.GetDescribeObjectResult("dcr_field_type__v") != null)
            {
                return true;
            }

            return false;
        }

        protected override Task<bool> ExecuteInitialization()
        {
            return Refresh();
        }

        public async Task<bool> Refresh()
        {
            bool retVal = false;

            try
            {
                // The two loads run one after the other; if the second throws, the first result is
                // kept and false is returned.
                this.NetworkSettings = await TortenexSettingsService.LoadAccountNetworkSettings();
                this.GlobalAccountSearchSettings = await TortenexSettingsService.LoadGlobalAccountSearchSettings();

                retVal = true;
            }
            catch (Exception e)
            {
                LogWrapper.Error(e);
            }

            return retVal;
        }
    }
}
