/*
 * Builds the set of account field names to request for a network search. It picks the configured
 * result-field list by account type and keeps only names that the metadata provider knows on
 * account__v, apart from two special entries. HCO uses the business list and HCP uses the person
 * list. Any other type returns an empty set before metadata is read.
 */
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Settings;
using CommonServiceLocator;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.Network
{
    public class NetworkUtils
    {
        /// <summary>
        /// Resolved from the service locator on each access rather than cached.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        public static HashSet<string> GetNetworkSearchCustomFields(NetworkAccountType nType)
        {
            var results = new HashSet<string>();

            ISet<string> filedNames = null;
            if (nType.Equals(NetworkAccountType.HCO))
            {
                filedNames = SeltaVo.Settings.TortenexSettings.NASBusinessResultFields;

            }
            else if (nType.Equals(NetworkAccountType.HCP))
            {
                filedNames = TortenexSettings.NASPersonResultFields;
            }
            else
            {
                return results;
            }

            // Read once per call and then scanned for each configured name below.
            var allFields = MetadataProvider.GetObjectFields("account__v");

            foreach (var field in filedNames)
            {
                string fName = string.Empty;
                // Blank or whitespace entries are skipped; the rest are trimmed, so " Name " is
                // matched as "Name".
                if (!string.IsNullOrWhiteSpace(field))
                {
                    fName = field.Trim();
                    // PrimaryParent is added without checking it against the account__v metadata.
                    if (fName.Equals("PrimaryParent"))
                    {
                        results.Add(fName);
                        continue;
                    }

                    // For HCP, Specialties is replaced by the mapped specialty fields; for HCO it
                    // falls through to the ordinary metadata check.
                    if (fName.Equals("Specialties") && nType.Equals(NetworkAccountType.HCP))
                    {
                        foreach (var sf in MNetworkAccount.MappedSpecialtiesHCPFields)
                        {
                            results.Add(sf);
                        }

                        continue;
                    }

                    // The match is exact and case-sensitive, and the HashSet drops duplicate
                    // names.
                    if (allFields.FirstOrDefault(x => x.Name.Equals(fName)) != null)
                    {
                        results.Add(fName);
                    }
                }
            }

            return results;
        }
    }
}
