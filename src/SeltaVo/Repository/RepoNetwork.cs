/*
 * Resolves network mapping configuration for a country and CRM object, and caches the results in
 * static fields for the process. GetMappings loads the active base mappings once, and
 * getMappingsByCountryCode keeps those whose semicolon-separated country list holds the code.
 * GetObjectMappings queries the object mappings under those base mappings and caches them per
 * country. The field mapping lookups filter those object mappings by object name and query the
 * field mappings under the matching ids. Only the CRM-field lookup is cached, under a composite
 * key. Clear resets all three caches so the next calls reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Repository;

namespace SeltaVo.Repository
{
    public class RepoNetwork
    {
        /// <summary>
        /// Object mappings per country code, including empty lists for countries with no match, so
        /// those countries are not queried again.
        /// </summary>
        private static Dictionary<string, List<MNetworkObjectMapping>> _objectMappings = new Dictionary<string, List<MNetworkObjectMapping>>();
        /// <summary>
        /// Field mapping lists keyed by field name, object name, person flag and country joined
        /// with dots.
        /// </summary>
        private static Dictionary<string, List<MNetworkFieldMapping>> _crmFieldMappings = new Dictionary<string, List<MNetworkFieldMapping>>();
        /// <summary>
        /// Null means not yet loaded; an empty list means the load found no active mappings.
        /// </summary>
        private static List<MNetworkMapping> _baseMappings = null;
        public static List<MNetworkFieldMapping> GetCRMFieldMappings(string crmFieldName, string sObjectName, bool person, string country)
        {
            // For example, name__v on account__v with person true and country US gives the key
            // name__v.account__v.True.US, because a bool formats as True or False.
            var cacheKey = $"{crmFieldName}.{sObjectName}.{person}.{country}";
            if (_crmFieldMappings.TryGetValue(cacheKey, out var cachedMappings))
            {
                return cachedMappings;
            }
            var fieldMappings = new List<MNetworkFieldMapping>();

            // Only object mappings for this CRM object with the same person-account flag count;
            // their ids limit the field query.
            var objMappingIds = GetObjectMappings(country).Where(x => (x.crm_object_api_name__v == sObjectName) && (x.person_account__v == person)).Select(x => x.id);
            // With no matching object mapping no query runs, and the empty list is still cached
            // under the key.
            if (objMappingIds.Count() > 0)
            {
                var fieldQuery = DataServiceFactory.GetInstance();
                fieldQuery.ObjectName = "network_field_mapping__v";
                fieldQuery.SelectFields = new HashSet<string>(typeof(MNetworkFieldMapping).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
                // Single quotes in the field name are doubled here; StringUtils formats the id
                // list.
                fieldQuery.WhereClause = $"crm_field_api_name__v ='{crmFieldName?.Replace("'", "''")}' and network_object_mapping__v in {StringUtils.ToCommaSeperated(objMappingIds)}";
                fieldQuery.Execute(true);
                foreach (var field in fieldQuery.GetSObjects())
                {
                    var nField = field as MNetworkFieldMapping;
                    fieldMappings.Add(nField);
                }
            }
            // Cached lists are returned by reference, so a caller that changes one changes what
            // later callers receive.
            _crmFieldMappings[cacheKey] = fieldMappings;
            return fieldMappings;
        }

        /// <summary>
        /// Unlike GetCRMFieldMappings, this matches both the network and the CRM object names,
        /// ignores the person flag and caches nothing, so every call queries.
        /// </summary>
        public static List<MNetworkFieldMapping> GetNetworkFieldMappings(ISet<string> networkFieldNames, string sObjectName, string nObjectName, string country)
        {
            List<MNetworkFieldMapping> fieldMappings = new List<MNetworkFieldMapping>();
            var nObjects = GetObjectMappings(country);

            var objMappingIds = nObjects.Where(x => (x.network_object_api_name__v == nObjectName) && (x.crm_object_api_name__v == sObjectName)).Select(x => x.id);
            if (objMappingIds.Count() > 0)
            {
                var fieldQuery = DataServiceFactory.GetInstance();
                fieldQuery.ObjectName = "network_field_mapping__v";
                fieldQuery.SelectFields = new HashSet<string>(typeof(MNetworkFieldMapping).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
                // Matches any of the given network field names within the selected object
                // mappings; both lists are formatted by StringUtils.
                fieldQuery.WhereClause = "network_field_api_name__v in" + StringUtils.ToCommaSeperated(networkFieldNames) + " and network_object_mapping__v in " + StringUtils.ToCommaSeperated(objMappingIds);
                fieldQuery.Execute(true);
                foreach (var field in fieldQuery.GetSObjects())
                {
                    var nField = field as MNetworkFieldMapping;
                    fieldMappings.Add(nField);
                }
            }
            return fieldMappings;
        }
        public static List<MNetworkObjectMapping> GetObjectMappings(string countryCode)
        {
            // A null country gives a new empty list that is not cached.
            if (countryCode == null)
            {
                return new List<MNetworkObjectMapping>();
            }
            if (!_objectMappings.ContainsKey(countryCode))
            {
                List<MNetworkObjectMapping> objectMappings = new List<MNetworkObjectMapping>();
                // The list is stored before the query runs, so a country with no base mappings or
                // no results keeps an empty cached list and is not queried again.
                _objectMappings[countryCode] = objectMappings;
                var objMappings = getMappingsByCountryCode(countryCode);
                // getMappingsByCountryCode returns null when there are no active base mappings at
                // all, and an empty list when none of them lists this country.
                if (objMappings != null && objMappings.Count() > 0)
                {
                    var mappingIds = objMappings.Select(x => x.id);
                    var query = DataServiceFactory.GetInstance();
                    query.ObjectName = "network_object_mapping__v";
                    query.SelectFields = new HashSet<string>(typeof(MNetworkObjectMapping).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
                    query.WhereClause = $"network_mapping__v in {StringUtils.ToCommaSeperated(mappingIds)}";
                    query.Execute(true);
                    foreach (var obj in query.GetSObjects())
                    {
                        MNetworkObjectMapping nObjectMapping = obj as MNetworkObjectMapping;
                        objectMappings.Add(nObjectMapping);
                    }
                }
            }
            return _objectMappings[countryCode];
        }
        /// <summary>
        /// Keeps the active mappings whose country__v, split on semicolons, holds the exact code;
        /// for example 'US;CA' matches CA but not C.
        /// </summary>
        internal static IEnumerable<MNetworkMapping> getMappingsByCountryCode(string countryCode)
        {
            var mappings = new List<MNetworkMapping>();
            var baseMappings = GetMappings();
            if (baseMappings.Count == 0)
            {
                return null;
            }
            foreach (var mapping in baseMappings)
            {
                if (mapping.country__v?.Length > 0 && mapping.country__v.Split(';').Contains(countryCode))
                {

                    mappings.Add(mapping);
                }
            }
            return mappings;
        }
        /// <summary>
        /// Collects the codes from the active mappings in order, so a code listed by two mappings
        /// appears twice; empty segments, as in 'US;;CA', are dropped.
        /// </summary>
        public static List<string> GetMappedCountryCodes()
        {
            var countryCodes = new List<string>();
            var baseMappings = GetMappings();
            if (baseMappings.Count == 0)
            {
                return countryCodes;
            }
            foreach (var mapping in baseMappings)
            {
                if (mapping.country__v?.Length > 0)
                {
                    var countries = mapping.country__v.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                    countryCodes.AddRange(countries);
                }
            }
            return countryCodes;
        }

        /// <summary>
        /// Loads the active mappings once per process; the list is assigned before the query, so it
        /// stays non-null even when no rows come back.
        /// </summary>
        internal static List<MNetworkMapping> GetMappings()
        {
            if (_baseMappings == null)
            {
                _baseMappings = new List<MNetworkMapping>();
                var query = DataServiceFactory.GetInstance();
                query.ObjectName = "network_mapping__v";
                query.SelectFields = new HashSet<string>(typeof(MNetworkMapping).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
                query.WhereClause = "active__v = 'true'";
                query.Execute(true);
                foreach (var map in query.GetSObjects())
                {
                    MNetworkMapping nMapping = map as MNetworkMapping;
                    _baseMappings.Add(nMapping);
                }
            }
            return _baseMappings;
        }

        /// <summary>
        /// Returns the external id field name from the first object mapping in the country for this
        /// network and CRM object pair, or an empty string if there is none.
        /// </summary>
        public static string GetCRMExternalIdAPIName(string sObjectName, string NetworkObjectAPIName, string country)
        {
            MNetworkObjectMapping nObject = GetObjectMappings(country).FirstOrDefault(x => (x.network_object_api_name__v == NetworkObjectAPIName) && (x.crm_object_api_name__v == sObjectName));
            if (nObject != null)
            {
            return nObject.external_id_api_name__v;
            }
            return string.Empty;
        }

        /// <summary>
        /// After this, GetMappings, GetObjectMappings and GetCRMFieldMappings query again on their
        /// next use.
        /// </summary>
        public static void Clear()
        {
            _baseMappings = null;
            _objectMappings.Clear();
            _crmFieldMappings.Clear();
        }
    }
}
