/*
 * Loads the sample state credential settings once into a static list and uses them to find which
 * selected products are restricted in the state or country of each chosen address for a given
 * credential. GetCredentialSettings queries the data service for non-deleted rows on its first
 * call and returns the same list after that, until Clear sets the cache back to null.
 * GetInvalidSampleAddressPairs first checks that the needed fields exist. It then filters the
 * cached settings by credential, gathers the restricted products for each address and returns
 * distinct (address label, product) pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public class RepoSampleCredentialSettings
    {
        /// <summary>
        /// Null means not loaded yet; the one list is shared by every caller until Clear resets it.
        /// </summary>
        private static List<MSampleStateCredentialSetting> _allSampleCredentials;

        private static IMetadataProvider MetadataProvider =>
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        internal static IList<MSampleStateCredentialSetting> GetCredentialSettings()
        {
            // A cache hit returns the same list instance, so a caller that changes it changes what
            // later calls get.
            if (_allSampleCredentials != null)
            {
                return _allSampleCredentials;
            }

            var ds = DataServiceFactory.GetInstance();

            ds.ObjectName = "samples_state_credential_settings__v";

            ds.SelectFields = new HashSet<string>()
            {
                "id",
                "name__v",
                "allowed_schedules__v",
                "credential__v",
                "external_id__v",
                "state_province__v",
                "restricted_products__v",
                "country__v",
                "collaborative_relationship_required__v"
            };

            var usrId = MetadataProvider.GetUserInfo()?.userId;

            ds.WhereClause = "IsDeleted='false'";

            ds.Execute(true);

            // Cast throws if any returned object is not an MSampleStateCredentialSetting.
            _allSampleCredentials = ds.GetSObjects().Cast<MSampleStateCredentialSetting>().ToList();

            return _allSampleCredentials;
        }

        internal static void Clear()
        {
            _allSampleCredentials = null;
        }

        public static List<(string AddressName, string ProductName)> GetInvalidSampleAddressPairs(
            List<MAddress> addresses, List<string> sampleNames, string credential)
        {
            var errors = new List<(string addressName, string productName)>();
            // When the field check fails, the result is an empty list, so no pair is reported as
            // invalid.
            if (!HasFLSAccess())
                return errors;

            //takes in running list of addresses selected, selected products, and credential.

            //filter sample credential settings for the credential that have restricted products

            var stateAndCountrySettings = GetCredentialSettings()
                .Where(c => c.credential__v == credential && c.restricted_products__v != null)
                .ToList();


            foreach (var address in addresses)
            {
                var restrictedProds = new List<string>();
                // The label stays empty only when the address has neither state nor country, and
                // then restrictedProds is also empty, so no pair ever carries an empty label.
                var addressLabel = "";
                //if state
                if (!string.IsNullOrEmpty(address.state_province__v))
                {
                    // A state takes precedence: when an address has a state, country settings are
                    // not consulted for it at all.
                    foreach (var setting in stateAndCountrySettings.Where(
                                 c => c.state_province__v == address.state_province__v))
                    {
                        // Restricted products are one string separated by ";;", so "A;;B" yields A
                        // and B; several settings for the same state add to the same list.
                        restrictedProds.AddRange(setting.restricted_products__v.Split(";;"));
                    }

                    addressLabel = address.StateProvinceLabel;
                }
                //if country
                else if (!string.IsNullOrEmpty(address.country__v))
                {
                    foreach (var setting in stateAndCountrySettings.Where(c =>
                                 c.country__v == address.country__v))
                    {
                        restrictedProds.AddRange(setting.restricted_products__v.Split(";;"));
                    }


                    addressLabel = address.CountryLabel;
                }


                foreach (var product in sampleNames)
                {
                    // Contains is an exact, case-sensitive match of the product name against the
                    // split entries.
                    if (restrictedProds.Contains(product))
                    {
                        errors.Add((addressLabel, product));
                    }
                }
            }

            // Tuples compare by value, so a pair found twice (two addresses in one state, or a
            // product repeated in sampleNames) is kept once.
            errors = errors.Distinct().ToList();

            return errors;
        }

        private static bool HasFLSAccess()
        {
            var md = MetadataProvider;
            var hasFLSRestrictedFld =
                md.DoesFieldExist("samples_state_credential_settings__v", "restricted_products__v");
            var hasFLSCredentialFld = md.DoesFieldExist("samples_state_credential_settings__v", "credential__v");
            var hasFLSStateFld = md.DoesFieldExist("samples_state_credential_settings__v", "state_province__v");
            var hasFLSCountryFld = md.DoesFieldExist("samples_state_credential_settings__v", "country__v");

            // Requires the restricted products and credential fields plus at least one of the
            // state or country fields.
            if (hasFLSRestrictedFld && hasFLSCredentialFld && (hasFLSStateFld || hasFLSCountryFld))
            {
                return true;
            }

            return false;
        }
    }
}
