using CommonServiceLocator;
using Metadata;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Model;
using SeltaVo.Settings;
namespace SeltaVo.Service
{
    public static class TortenexSettingsHelper
    {
        public static void Clear()
        {
            TortenexSettings.Clear();
        }

        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Is the Third Party record type in Metadata
        /// </summary>
        /// <param name="objectTypeId">The record type ID</param>
        /// <param name="countryCode">The country code; the login user's country when empty</param>
        /// <returns>true if the record type is a third party record type for the country</returns>
        public static bool IsThirdPartyRecordType(string objectTypeId, string countryCode = null)
        {
            // Without network customer master mode, every record type counts as third party.
            if (ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().IsNetworkCustomerMasterModeEnabled is false)
            {
                return true;
            }

            return IsThirdPartyRecordTypeHit(objectTypeId, countryCode, TortenexSettings.ThirdPartyRecordTypes);
        }

        private static bool IsThirdPartyRecordTypeHit(string objectTypeId, string countryCode, IDictionary<string, List<string>> mappedRecTypes)
        {
            // A blank or whitespace country falls back to the login user's country.
            if (string.IsNullOrWhiteSpace(countryCode))
            {
                countryCode = MUser.LoginUser.country_code__v;
            }

            var rt = MetadataProvider.GetObjectTypeById(objectTypeId, "account__v");

            if (rt == null)
            {
                return false;
            }

            if (!mappedRecTypes.ContainsKey(rt.ApiName ?? string.Empty))
            {
                return false;
            }

            var countryCodes = mappedRecTypes[rt.ApiName ?? string.Empty];

            // An empty country list means the record type applies in every country.
            if (countryCodes.Count == 0 || countryCodes.Contains(countryCode))
            {
                return true;
            }

            return false;
        }

        public static bool CanCreateUnverifiedAccount => TortenexSettings.CanCreateUnverifiedAccount;

        public static bool CanCreateUnverifiedChildAccount => TortenexSettings.CanCreateUnverifiedChildAccount;

        public static bool CanCreateUnverifiedAddress => TortenexSettings.CanCreateUnverifiedAddress;

        /// <summary>
        /// Is the CRM-Managed record type for the given country in Metadata
        /// </summary>
        /// <param name="accountRecordTypeId">The record type ID</param>
        /// <param name="countryCode">The country code; the login user's country when empty</param>
        /// <returns>true if the record type is CRM-managed for the country</returns>
        public static bool IsCRMManagedRecordType(string accountRecordTypeId, string countryCode)
        {
            return IsCRMRecordTypeHit(accountRecordTypeId, countryCode, TortenexSettings.CRMManagedRecordTypes);
        }

        /// <summary>
        /// The bool in the map selects the list's meaning. True makes it an include list (managed
        /// only in the listed countries); false makes it an exclude list (managed everywhere except
        /// those countries).
        /// </summary>
        private static bool IsCRMRecordTypeHit(string accountRecordTypeId, string countryCode, IDictionary<string, KeyValuePair<bool, List<string>>> mappedRecTypes)
        {
            if (string.IsNullOrWhiteSpace(countryCode))
            {
                countryCode = MUser.LoginUser.country_code__v;
            }

            var rt = MetadataProvider.GetObjectTypeById(accountRecordTypeId, "account__v");

            if (rt == null)
            {
                return false;
            }

            // A null ApiName is looked up as the empty key rather than throwing.
            if (!mappedRecTypes.ContainsKey(rt.ApiName ?? string.Empty))
            {
                return false;
            }

            var countryCodes = mappedRecTypes[rt.ApiName ?? string.Empty];
            if (countryCodes.Key)
            {
                return countryCodes.Value.Contains(countryCode);
            }
            return !countryCodes.Value.Contains(countryCode);
        }

        /// <summary>
        /// Orgs that are not record-type based always get None. Otherwise, a user who cannot create
        /// account DCRs, or a CRM-managed record type, gives CRMManaged, and everything else is
        /// NetworkManaged.
        /// </summary>
        public static RTManageMode GetAccountDCRModeByRecordType(string accountRecordTypeId, string countryCode)
        {
            if (TortenexSettings.IsRecordTypeBasedNetworkOrg() is false)
            {
                return RTManageMode.None;
            }
            
            if (ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Account) is false || IsCRMManagedRecordType(accountRecordTypeId, countryCode))
            {
                return RTManageMode.CRMManaged;
            }

            return RTManageMode.NetworkManaged;
        }
    }
}
