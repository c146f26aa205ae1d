/*
 * Turns network account results from JSON into account models, and works out which country code a
 * CRM record or field value maps to. JsonToMNetWorkAccount walks a JArray up to a limit and fills
 * each MNetworkAccount from its tokens, under the parent and address switches in TortenexSettings.
 * The country-code methods combine field definitions from the metadata provider, field mappings
 * from RepoNetwork and rows of network_reference_mapping__v. They filter these by the logged-in
 * user's valid countries and fall back to that user's country_code__v. The option-list builders
 * sort by label and put a "none" entry first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using Newtonsoft.Json.Linq;
using SeltaVo.Settings;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Utilities;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model.Network;
using CommonServiceLocator;


namespace SeltaVo.Utils
{
    /// <summary>
    /// Static helpers only; their inputs come from the arguments, the logged-in user,
    /// TortenexSettings and the repository and data-service calls.
    /// </summary>
    public class NetworkCRMMappingUtil
    {
        /// <summary>
        /// Renames keys of an account's "fields" object before they reach SetValue, so the JSON key
        /// "name" is stored as "Name". Keys not listed here pass through unchanged.
        /// </summary>
        private static IDictionary<string, string> customFieldsMapping = new Dictionary<string, string>
        {
            {"name", "Name"}//sample use case - retain "name" custom field from CRM
        };

        /// <summary>
        /// Resolved from the service locator on every access rather than cached, so a locator
        /// provider must be registered before GetCountryCodeBasedOnMapping or GetLookupCountryName
        /// runs.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        /// <summary>
        /// Builds at most limit accounts from the array in order; a limit of zero or less gives an
        /// empty list. For example, with a limit of 2 and three well-formed accounts, only the
        /// first two are returned. Accounts dropped in the catch block do not count toward the
        /// limit.
        /// </summary>
        public static IList<MNetworkAccount> JsonToMNetWorkAccount(JArray accounts, int limit)
        {
            var networkObjects = new List<MNetworkAccount>();
            foreach (var account in accounts.Children())
            {
                // Checked before each account, so the list never grows past limit.
                if (networkObjects.Count >= limit)
                    break;

                var networkAccount = new MNetworkAccount();
                try
                {
                    networkAccount.NWAccountType = account["type"]?.Value<string>();

                    networkAccount.CRMId = account["crmId"]?.Value<string>();
                    // The model's id mirrors CRMId and is null when "crmId" is absent.
                    networkAccount.id = networkAccount.CRMId;
                    networkAccount.NetworkId = account["networkId"]?.Value<string>();
                    networkAccount.ImportLink = account["importLink"]?.Value<string>();
                    networkAccount.Relevance = account["relevance"]?.Value<string>();
                    var parent = account["parent"];
                    // HasValues requires the "parent" token to have child tokens, so a missing,
                    // null or empty parent leaves Parent and ParentAddress unset.
                    if (parent != null && parent.HasValues)
                    {
                        networkAccount.Parent = parent["name"]?.Value<string>();
                        networkAccount.ParentAddress = parent["address"]?.Value<string>();
                    }

                    // An account with no "addresses" token at all skips this block.
                    if (account["addresses"] != null && account["addresses"].HasValues && account["addresses"].Children().Count() > 0 && !TortenexSettings.IsNASDisplayParentHCO)
                    {           
                        foreach (var address in account["addresses"].Children())
                        {
                            // A missing "geoDistance" gives null, which the converter receives as
                            // is; the result supplies both the numeric and the display distance in
                            // the region's unit.
                            double? geoDistanceinKilometers = address["geoDistance"]?.Value<double?>();
                            DistanceInfo geoDistanceInfo = DistanceUtills.ConvertKilometerToCurrentRegionDistanceUnit(geoDistanceinKilometers);
                            networkAccount.Addresses.Add(new MNetworkAddress()
                            {
                                Address = address["address"]?.Value<string>(),
                                Ordinal = address["ordinal"]?.Value<long?>(),
                                GeoDistance = geoDistanceInfo.Distance,
                                DisplayGeoDistance = geoDistanceInfo.DisplayDistance
                            });
                        }
                    }

                    var fields = account["fields"];
                    if (fields != null && fields.HasValues)
                    {
                        // Each property of "fields" becomes a key/value pair, and the value is
                        // passed to SetValue as an object without further conversion.
                        foreach (var fieldPair in fields.ToObject<Dictionary<string, object>>())
                        {
                            var fieldName = fieldPair.Key;
                            if (customFieldsMapping.ContainsKey(fieldPair.Key))
                            {
                                fieldName = customFieldsMapping[fieldPair.Key];
                            }
                            networkAccount.SetValue(fieldName, fieldPair.Value);
                        }
                    }

                    //parent hco
                    if (TortenexSettings.IsNASDisplayParentHCO || TortenexSettings.AddParentsToTerritory == 1)
                    {

                        var parents = account["parents"];

                        if (parents != null && parents.HasValues)
                        {
                            foreach (var p in account["parents"].Children())
                            {
                                if (TortenexSettings.IsNASDisplayParentHCO)
                                {
                                    networkAccount.ParentHCOs.Add(p["name"]?.Value<string>());
                                }

                                networkAccount.AccountParents.Add(new MNetworkAccountParent
                                {
                                    Name = p["name"]?.Value<string>(),
                                    Address = p["address"]?.Value<string>(),
                                    CrmID = p["crmId"]?.Value<string>(),
                                    NetworkID = p["networkId"]?.Value<string>(),
                                    RelationshhipCrmId = p["relationshipData"]?["crmId"]?.Value<string>(),
                                    RelationshipNetworkId = p["relationshipData"]?["networkId"]?.Value<string>()

                                });
                            }
                        }
                    }

                    // Clearing first means Addresses ends up holding each address from the JSON
                    // exactly once, whatever IsNASDisplayParentHCO is set to.
                    networkAccount.Addresses.Clear();
                    if (account["addresses"] != null && account["addresses"].HasValues)
                    {
                        foreach (var address in account["addresses"].Children())
                        {
                            double? geoDistanceinKilometers = address["geoDistance"]?.Value<double?>();
                            DistanceInfo geoDistanceInfo = DistanceUtills.ConvertKilometerToCurrentRegionDistanceUnit(geoDistanceinKilometers);
                            networkAccount.Addresses.Add(new MNetworkAddress()
                            {
                                Address = address["address"]?.Value<string>(),
                                Ordinal = address["ordinal"]?.Value<long?>(),
                                GeoDistance = geoDistanceInfo.Distance,
                                DisplayGeoDistance = geoDistanceInfo.DisplayDistance
                            });
                        }
                    }

                    // The order comes from the comparison MNetworkAddress provides.
                    networkAccount.Addresses.Sort();
                    networkObjects.Add(networkAccount);
                }
                catch (Exception e)
                {
                    string err = e.Message;
                    if (!string.IsNullOrEmpty(networkAccount.ImportLink)) networkObjects.Add(networkAccount);
                }
            }

            return networkObjects;
        }

        /// <summary>
        /// Turns each array element into a flat string dictionary, one per account, with no limit
        /// and no key renaming.
        /// </summary>
        public static IList<Dictionary<string, string>> JsonToImportRecordsDictionary(JArray accounts)
        {
            var records = new List<Dictionary<string, string>>();
            foreach (var account in accounts.Children())
            {
                var fileDict = new Dictionary<string, string>();
                fileDict = account.ToObject<Dictionary<string, string>>();
                records.Add(fileDict);
            }
            return records;
        }

        /// <summary>
        /// Returns the network country code for the record ID of type SObjectName. It reads the CRM
        /// field mapped to the network's primary_country__v field and translates that field's
        /// value. When objectCountryCode is blank, it first becomes the user's country and is both
        /// the mapping filter and the result when no mapped field has a definition.
        /// </summary>
        public static string GetCountryCodeBasedOnMapping(string SObjectName, string ID, bool isPerson, string objectCountryCode = null)
        {
            if (string.IsNullOrWhiteSpace(objectCountryCode))
            {
                objectCountryCode = MUser.LoginUser.country_code__v;
            }

            // Only mappings for the primary_country__v network field are fetched, for the HCP or
            // HCO entity type chosen by isPerson.
            var mappings = RepoNetwork.GetNetworkFieldMappings(new HashSet<string>() { "primary_country__v" }, SObjectName, isPerson ? "HCP" : "HCO", objectCountryCode);

            // Mappings are grouped by CRM field so that every mapping id for one field can be
            // queried together. The first group whose field has a definition decides the result,
            // and later groups are not examined.
            foreach (var key in mappings.GroupBy(x => x.crm_field_api_name__v))
            {
                var mappingList = key.ToList();
                if (mappingList.Count > 0)
                {
                    string crmField = mappingList[0].crm_field_api_name__v;
                    // Ids from every mapping in the group form the "in" list of the
                    // reference-mapping queries below.
                    string ids = mappingList.Select(x => x.id).ToCommaSeperated();

                    var crmFieldDef = MetadataProvider.GetFieldDefn(SObjectName, crmField, true);
                    if (crmFieldDef != null)
                    {
                        // Only the mapped field is fetched. When the record is not found, pickVal
                        // stays empty and the user's country is returned below.
                        var record = DataServiceUtils.GetObjectFromId(SObjectName, ID, new List<string>() { crmField });
                        string pickVal = string.Empty;
                        if (record != null)
                        {
                            var value = record.GetValue(crmField);
                            string val = value?.ToString() ?? string.Empty;
                            // Doubling apostrophes keeps the value inside the quoted literal, so a
                            // value such as O'Neil becomes O''Neil in the query text.
                            string safeVal = val.Replace("'", "''");
                            if (crmFieldDef.Type == FieldType.Picklist)
                            {
                                var pickmapping =
                                    $"network_field_mapping__v in {ids}  AND crm_picklist_value__v = '{safeVal}'";
                                var pickItem =
                                       DataServiceUtils.GetObjectsByQuery("network_reference_mapping__v", new List<string>() { "network_reference_code__v" }, pickmapping).FirstOrDefault();

                                if (pickItem != null)
                                {
                                    pickVal = ((MNetworkReferenceMapping)pickItem).network_reference_code__v;

                                }
                            }
                            else if (crmFieldDef.Type == FieldType.Object)
                            {
                                var refmapping =
                                    $"network_field_mapping__v in {ids} AND crm_lookup_id__v = '{safeVal}'";
                                // Lookup fields translate the stored record id the same way
                                // through crm_lookup_id__v.
                                var refItem =
                                       DataServiceUtils.GetObjectsByQuery("network_reference_mapping__v", new List<string>() { "network_reference_code__v" }, refmapping).FirstOrDefault();
                                if (refItem != null)
                                {
                                    pickVal = ((MNetworkReferenceMapping)refItem).network_reference_code__v;

                                }
                            }
                            else
                            {
                                // Any other field type is taken to hold the country code directly.
                                pickVal = val;
                            }
                        }

                        // An empty or unrecognised result falls back to the user's country. For
                        // example, a text field holding "CA" returns "CA" only if "CA" is among
                        // the user's valid countries.
                        if (string.IsNullOrEmpty(pickVal) || !MUser.LoginUser.ValidCountries().Contains(pickVal?.ToString()))
                        {
                            pickVal = MUser.LoginUser.country_code__v;
                        }

                        return pickVal;
                    }
                }
            }

            return objectCountryCode;
        }

        /// <summary>
        /// Builds the dropdown of CRM values and their country codes for field fld, using every
        /// given mapping id at once. Entries are restricted to the user's valid countries plus the
        /// user's own country.
        /// </summary>
        public static List<NetworkCountryCodeMapping> GetMappingsForField(Field fld, IEnumerable<string> mappingIds)
        {
            //Get valid countries
            List<string> countries = MUser.LoginUser.ValidCountries();
            if (!string.IsNullOrEmpty(MUser.LoginUser.country_code__v))
            {
                if (!countries.Any(x => x == MUser.LoginUser.country_code__v))
                {
                    // The user's own country is placed first when it is not already valid, so its
                    // mappings are offered too.
                    countries.Insert(0, MUser.LoginUser.country_code__v);
                }
            }

            //Connect App now listing incorrect mapping options for picklist based fields
            List<NetworkCountryCodeMapping> options = new List<NetworkCountryCodeMapping>();
            // Without a usable field or mapping ids, the options are the user's countries that
            // RepoNetwork reports as mapped, with code, value and label all the same.
            if (fld == null || mappingIds == null || mappingIds.Count() == 0 || (fld.Type != FieldType.Object && fld.Type != FieldType.Picklist))
            {
                List<string> knownMappings = RepoNetwork.GetMappedCountryCodes();
                foreach (var ent in countries)
                {
                    if (knownMappings.Contains(ent))
                    {
                        options.Add(new NetworkCountryCodeMapping()
                        {
                            MappedValue = ent,
                            CountryCode = ent,
                            Label = ent
                        });
                    }
                }
            }
            else
            {
                string ids = mappingIds.ToCommaSeperated();
                if (fld.Type == FieldType.Picklist)
                {
                    var items = DataServiceUtils.GetObjectsByQuery("network_reference_mapping__v", new List<string>
                        {"crm_picklist_value__v", "network_reference_code__v"}, $"network_field_mapping__v in {ids} ");
                    if (items != null && items.Count > 0)
                    {
                        foreach (var refs in items)
                        {
                            var refMap = (MNetworkReferenceMapping)refs;
                            // Rows mapping to countries outside the list are skipped. The label is
                            // the active picklist label when one matches the CRM value, otherwise
                            // the country code itself.
                            if (countries.Contains(refMap.network_reference_code__v))
                            {
                                var option = refMap.network_reference_code__v;

                                var pickItem = fld.ActivePicklistValues.FirstOrDefault(x => x.Name == refMap.crm_picklist_value__v);
                                if(pickItem != null)
                                {
                                    option = pickItem.Label;
                                }

                                options.Add(new NetworkCountryCodeMapping()
                                {
                                    MappedValue = refMap.crm_picklist_value__v,
                                    CountryCode = refMap.network_reference_code__v,
                                    Label = option
                                });
                            }
                        }
                    }
                    else
                    {
                        //If no mapping present in metadata, match picklist values to the country codes
                        foreach (var option in countries)
                        {
                            // Without mapping rows, a country is offered only when an active
                            // picklist value has that code as its name or label, and that picklist
                            // value is what gets stored.
                            var pickItem = fld.ActivePicklistValues.FirstOrDefault(x => x.Name == option || x.Label == option);
                            if (pickItem != null)
                            {
                                options.Add(new NetworkCountryCodeMapping()
                                {
                                    MappedValue = pickItem.Name,
                                    CountryCode = option,
                                    Label = pickItem.Label
                                });
                            }
                        }
                    }
                }
                else
                {
                    var items = DataServiceUtils.GetObjectsByQuery("network_reference_mapping__v", new List<string>
                        {"crm_lookup_id__v", "network_reference_code__v"}, $"network_field_mapping__v in {ids} ");
                    foreach (var refs in items)
                    {
                        var refMap = (MNetworkReferenceMapping)refs;
                        if (countries.Contains(refMap.network_reference_code__v))
                        {
                            var option = refMap.network_reference_code__v;
                            // Only lookups to country_code__v records get a readable country name;
                            // if the name cannot be found, the code stays as the label.
                            if(fld.ReferenceTo == "country_code__v")
                            {
                                var lbl = GetLookupCountryName(refMap.crm_lookup_id__v);
                                if(!string.IsNullOrEmpty(lbl))
                                {
                                    option = lbl;
                                }
                            }
                            options.Add(new NetworkCountryCodeMapping()
                            {
                                MappedValue = refMap.crm_lookup_id__v,
                                CountryCode = refMap.network_reference_code__v,
                                Label = option
                            });
                        }
                    }

                }
            }
            // Sorting happens before the "none" entry is inserted, so that entry always stays
            // first. Its MappedValue is empty and its CountryCode is left unset.
            var finalMap = options.OrderBy(x => x.Label).ToList();
            finalMap.Insert(0, new NetworkCountryCodeMapping()
            {
                MappedValue = String.Empty,
                Label = MessageManager.StringNone
            });

            return finalMap;
        }

        //Helper Method to get item's country name
        private static string GetLookupCountryName(string id)
        {
            // Returns the label of the country's name value, or an empty string when the field
            // definition, the record, the name or a matching active picklist value is missing.
            string name = String.Empty;
            var countryfld = MetadataProvider.GetFieldDefn("country_code__v", "country_name__v", false);
            if (countryfld != null)
            {
                var country = DataServiceUtils.GetObjectFromId("country_code__v", id, new List<string>() { "country_name__v" });
                if (country != null)
                {
                    var nameVal = country.GetValue("country_name__v");
                    if (nameVal != null)
                    {
                        string valString = nameVal.ToString();
                        // The stored name is matched to an active picklist value by API name, and
                        // its display label is returned.
                        var pick = countryfld.ActivePicklistValues.FirstOrDefault(x => x.Name == valString);
                        if (pick != null)
                        {
                            name = pick.Label;
                        }
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// Builds country options for fld by querying the mappings one country at a time, so each
        /// country gives at most one option. The number of repository calls and queries grows with
        /// the number of countries.
        /// </summary>
        public static List<NetworkCountryCodeMapping> GetCountryCodesForField(Field fld, string sobjName, bool isPerson)
        {
            //Get valid countries
            List<string> countries = MUser.LoginUser.ValidCountries();
            List<NetworkCountryCodeMapping> options = new List<NetworkCountryCodeMapping>();
            // Unmapped or non-picklist, non-lookup fields list the mapped valid countries. This
            // branch does not add the user's own country.
            if (fld == null || (fld.Type != FieldType.Object && fld.Type != FieldType.Picklist))
            {
                List<string> knownMappings = RepoNetwork.GetMappedCountryCodes();
                foreach (var ent in countries)
                {
                    if (knownMappings.Contains(ent))
                    {
                        options.Add(new NetworkCountryCodeMapping()
                        {
                            MappedValue = ent,
                            CountryCode = ent,
                            Label = ent
                        });
                    }
                }
            }
            else
            {
                //Incorrectly Mapping Connect UI Fields
                if (countries.FirstOrDefault(x => x == MUser.LoginUser.country_code__v) == null)
                {
                    countries.Insert(0, MUser.LoginUser.country_code__v);
                }

                foreach (var country in countries)
                {
                    // Only mappings of this CRM field to the network's primary_country__v field
                    // are used, for the entity type chosen by isPerson and the current country.
                    string ids = RepoNetwork.GetCRMFieldMappings(fld.Name, sobjName, isPerson, country).Where(x => x.network_field_api_name__v == "primary_country__v").Select(x => x.id).ToCommaSeperated();
                    
                    if (fld.Type == FieldType.Picklist)
                    {
                        var pickItem = DataServiceUtils.GetObjectsByQuery("network_reference_mapping__v", new List<string>()
                            {"crm_picklist_value__v", "network_reference_code__v"},
                            $"network_field_mapping__v in {ids} ").Cast<MNetworkReferenceMapping>().FirstOrDefault(x=>x.network_reference_code__v == country);

                        if (pickItem != null)
                        {
                            var option = pickItem.network_reference_code__v;
                            var refmap = fld.ActivePicklistValues.FirstOrDefault(x => x.Name == pickItem.crm_picklist_value__v);
                            if(refmap != null)
                            {
                                option = refmap.Label;
                            }
                            options.Add(new NetworkCountryCodeMapping()
                            {
                                MappedValue = pickItem.crm_picklist_value__v,
                                CountryCode = pickItem.network_reference_code__v,
                                Label = option
                            });
                        }
                        else
                        {
                            //Incorrected label on field mapping dialog for picklist field
                            //Some picklists were not mapping. In that case, there were no picklists mapped for that country.
                            //We should not display those missing options.
                            var missingMap = fld.ActivePicklistValues.FirstOrDefault(x => x.Name == country);
                            if (missingMap != null)
                            {
                                options.Add(new NetworkCountryCodeMapping()
                                {
                                    MappedValue = country,
                                    CountryCode = country,
                                    Label = missingMap.Label
                                });
                            }
                        }
                    }
                    else
                    {
                        var refMap = DataServiceUtils.GetObjectsByQuery("network_reference_mapping__v", new List<string>()
                            {"crm_lookup_id__v", "network_reference_code__v"},
                            $"network_field_mapping__v in {ids} ").Cast<MNetworkReferenceMapping>().FirstOrDefault(x=>x.network_reference_code__v == country);
                        if (refMap != null)
                        {
                            var option = refMap.network_reference_code__v;
                            // As in GetMappingsForField, only lookups to country_code__v records
                            // have their label replaced by the country name.
                            if (fld.ReferenceTo == "country_code__v")
                            {
                                var lbl = GetLookupCountryName(refMap.crm_lookup_id__v);
                                if (!string.IsNullOrEmpty(lbl))
                                {
                                    option = lbl;
                                }
                            }
                            options.Add(new NetworkCountryCodeMapping()
                            {
                                MappedValue = refMap.crm_lookup_id__v,
                                CountryCode = refMap.network_reference_code__v,
                                Label = option
                            });
                        }
                        
                    }
                }
            }
            //Country Codes now ordered correctly
            options = options.OrderBy(x => x.Label).ToList();

            // An empty result still yields one "none" entry, and that entry carries the user's
            // country as both value and code.
            if(options.Count == 0)
            {
                options.Add(new NetworkCountryCodeMapping()
                {
                    MappedValue = MUser.LoginUser.country_code__v,
                    CountryCode = MUser.LoginUser.country_code__v,
                    Label = MessageManager.StringNone
                });
            }
            else
            {
                // The "none" entry's CountryCode is the user's country when it appears among the
                // options, otherwise that of the first option by label. For example, with Canada
                // (CA) and France (FR) and a user in US, it carries CA.
                var defentry = options.FirstOrDefault(x => x.CountryCode == MUser.LoginUser.country_code__v);
                if (defentry == null)
                {
                    options.Insert(0, new NetworkCountryCodeMapping()
                    {
                        MappedValue = String.Empty,
                        CountryCode = options[0].CountryCode,
                        Label = MessageManager.StringNone
                    });
                }
                else
                {
                    options.Insert(0, new NetworkCountryCodeMapping()
                    {
                        MappedValue = String.Empty,
                        CountryCode = defentry.CountryCode,
                        Label = MessageManager.StringNone
                    });
                }
            }

            return options;
        }
    }
}
