/*
 * Loads dynamic attribute configurations and each account's stored attribute values through
 * IDataService queries, and keeps the results in static caches that persist until Clear empties
 * them all. Configuration queries are filtered by status, by a feature flag that hides
 * multi-select picklists, by the record types a configuration applies to, and by the user's
 * product setups. SaveDynamicAttributes compares an account's current field values with the stored
 * value records and creates, updates, deactivates or deletes records. SetDynamicAttributeData
 * copies stored values back onto an object's fields. BuildDataServiceDAWhereClause turns
 * "id:::operator:::value" search criteria into SQL subqueries over the value records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Repository;
using System.Text;

using SeltaVo.Model;
using SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Sync.AutoSyncMerge;
using CommonServiceLocator;
using SeltaVo.FeatureFlags;
using SeltaVo.Common;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Repository
{
    // Dynamic Attributes
    public class RepoDynamicAttribute
    {
        /// <summary>
        /// Columns read for configuration records. GetDynamicAttributeConfigurations uses them
        /// unless the caller passes its own set; the by-id and account-list queries always use
        /// them, and so does the parent query in GetDynamicAttributes.
        /// </summary>
        internal static readonly ISet<String> DynamicAttributeConfigurationFields = new HashSet<String>() {
            "id",
            "object_type__v",
            "section_name__v",
            "attribute_name__v",
            "attribute_label__v",
            "description__v",
            "help_text__v",
            "display_order__v",
            "product__v",
            "detail_group__v",
            "sharing_group__v",
            "dynamic_attribute_configuration_status__v",
            "applies_to__v",
            "read_only__v",
            "default_value__v",
            "track_changes__v",
            "length__v",
            "decimal_places__v",
            "available_values__v",
            "external_id__v"
        };
        /// <summary>
        /// Columns read for value records. A record keeps its value in one of six typed value
        /// columns, chosen by its record type; the other five stay unused for that record.
        /// </summary>
        internal static readonly ISet<String> DynamicAttributeFields = new HashSet<String>() {
            "id",
            "object_type__v",
            "mobile_id__v",
            "account__v",
            "dynamic_attribute_configuration__v",
            "dynamic_attribute_name__v",
            "dynamic_attribute_label__v",
            "dynamic_attribute_value_text__v",
            "dynamic_attribute_value_text_area__v",
            "dynamic_attribute_value_date__v",
            "dynamic_attribute_value_date_time__v",
            "dynamic_attribute_value_checkbox__v",
            "dynamic_attribute_value_number__v",
            "dynamic_attribute_record_type__v",
            "active__v",
            "dynamic_attribute_description__v",
            "dynamic_attribute_help_text__v"
        };
        /// <summary>
        /// Filtered configuration lists keyed by the account record type id given to
        /// GetDynamicAttributeConfigurations. An empty list is cached too, so each record type is
        /// queried only once until Clear runs.
        /// </summary>
        internal static Dictionary<String, List<MDynamicAttributeConfiguration>> DynamicAttributeConfigurationDict = new Dictionary<String, List<MDynamicAttributeConfiguration>>();
        /// <summary>
        /// Field descriptors built by GetFieldByDynamicAttributeConfiguration, keyed by
        /// configuration id. Callers get the cached instance back, so a change made to a returned
        /// descriptor is seen by later callers.
        /// </summary>
        internal static Dictionary<String, DynamicAttributeField> DynamicAttributeConfigurationFieldDict = new Dictionary<String, DynamicAttributeField>();
        /// <summary>
        /// Configurations keyed by id, filled by GetDynamicAttributeConfigurationById. Ids with no
        /// match are stored with a null value, so ContainsKey is true for them and a miss is not
        /// queried again.
        /// </summary>
        internal static Dictionary<String, MDynamicAttributeConfiguration> DACDict = new Dictionary<String, MDynamicAttributeConfiguration>();
        /// <summary>
        /// Null means not yet loaded. Once a list is assigned, even an empty one,
        /// GetDynamicAttributeConfigurationIdsForAccountList returns it without querying.
        /// </summary>
        internal static List<string> AccountListDAs = null;
        /// <summary>
        /// An empty string marks these two record type ids as unresolved. A lookup that itself
        /// returns empty is therefore repeated on every call.
        /// </summary>
        static String _dynamic_Attribute_RecordTypeId = String.Empty;
        static String _dynamic_Attribute_MSP_RecordTypeId = String.Empty;
        /// <summary>
        /// Null means the feature flag has not been read yet; Clear sets it back to null so the
        /// next check asks the flag manager again.
        /// </summary>
        private static bool? _da_Multi_Select_Picklist_Enabled = null;
        /// <summary>
        /// Resolved from the service locator on every access instead of being stored, so each use
        /// gets whatever instance the locator returns at that moment.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        /// <summary>
        /// Puts every static cache back into its unloaded state, including
        /// _allDynamicAttributeConfigurations declared further down, so each getter runs its query
        /// again on its next call.
        /// </summary>
        public static void Clear()
        {
            DynamicAttributeConfigurationDict.Clear();
            DynamicAttributeConfigurationFieldDict.Clear();
            _allDynamicAttributeConfigurations = null;
            DACDict.Clear();
            AccountListDAs = null;
            _dynamic_Attribute_RecordTypeId = String.Empty;
            _dynamic_Attribute_MSP_RecordTypeId = String.Empty;
            _da_Multi_Select_Picklist_Enabled = null;
        }

        /// <summary>
        /// Determine if the multi select picklist feature is 
        /// available for the org being used by the client.
        /// </summary>
        public static bool IsDynamicAttributesMultiSelectPicklistEnabled()
        {
            // The flag is read from FeatureFlagManager only on the first call after start-up or
            // Clear; later calls return the stored value.
            if (_da_Multi_Select_Picklist_Enabled != null)
            {
                return (bool)_da_Multi_Select_Picklist_Enabled;
            }

            _da_Multi_Select_Picklist_Enabled = FeatureFlagManager.Instance.FeatureIsEnabled(FeatureFlagName.DynamicAttributesMultiSelectPicklists);
            return (bool)_da_Multi_Select_Picklist_Enabled;
        }

        /// <summary>
        /// Null until GetDynamicAttributeConfigurations runs without a record type id; only that
        /// call form reads or writes this cache.
        /// </summary>
        private static List<MDynamicAttributeConfiguration> _allDynamicAttributeConfigurations = null;

        /// <summary>
        /// Returns active configurations, sorted by section, display order and label. Given a
        /// record type id, it keeps only those that apply to that type. The fields argument is used
        /// only when the query runs: cached lists are returned whatever fields are passed.
        /// </summary>
        public static List<MDynamicAttributeConfiguration> GetDynamicAttributeConfigurations(String recordTypeId = null, ISet<String> fields = null)
        {
            // When the configuration object is not in the metadata, a fresh empty list is returned
            // and nothing is cached, so the next call checks the metadata again.
            if (MetadataProvider.GetDescribeObjectResult("dynamic_attribute_configuration__v") == null) return new List<MDynamicAttributeConfiguration>();
            // The two caches are kept apart: the null key selects the all-types list and any other
            // key selects the per-type dictionary.
            if (recordTypeId == null && _allDynamicAttributeConfigurations != null) return _allDynamicAttributeConfigurations;
            if (recordTypeId != null && DynamicAttributeConfigurationDict.ContainsKey(recordTypeId)) return DynamicAttributeConfigurationDict[recordTypeId];
            IDataService dataService = DataServiceFactory.GetInstance();

            dataService.ObjectName = "dynamic_attribute_configuration__v";
            dataService.SelectFields = fields == null ? DynamicAttributeConfigurationFields : fields;
            dataService.ResultType = typeof(MDynamicAttributeConfiguration);
            String whereClause = "dynamic_attribute_configuration_status__v = 'active__v'";
            if (recordTypeId != null)
            {
                // The record type id is turned into its object type api name under account__v.
                // applies_to__v holds names joined by ";;". The four tests match the whole value,
                // a leading entry, an entry with ";;" on both sides, or text that follows a ";;".
                // For example, "a__v;;b__v;;c__v" matches b__v through the third test and c__v
                // through the fourth. A null or empty applies_to__v matches every type.
                String objectType = MetadataProvider.GetObjectTypeApiNameById(recordTypeId, "account__v");

                whereClause = $"(applies_to__v = '{objectType}' or applies_to__v like '{objectType};;%' or applies_to__v like '%;;{objectType};;%' or applies_to__v like '%;;{objectType}%' " +
                $"or applies_to__v is null or length(applies_to__v) = 0) and dynamic_attribute_configuration_status__v = 'active__v'";
            }

            // With the flag off, every configuration of the multi-select picklist record type is
            // left out of the results. This clause is appended to either where clause.
            if (!IsDynamicAttributesMultiSelectPicklistEnabled())
            {
                whereClause += " and object_type__v <> '" + GetDynamicAttributeMultiSelectPlicklistRecordTypeId() + "'";
            }

            dataService.WhereClause = whereClause;
            // Sorted by section, then display order, then label; COLLATE NOCASE makes the label
            // sort ignore letter case.
            dataService.OrderByClause = "Order by section_name__v, display_order__v, attribute_label__v COLLATE NOCASE";

            // The object type record is added as a parent, with its id, name and api name, only
            // when the metadata defines object_type__v on the configuration object.
            if (MetadataProvider.GetFieldDefn("dynamic_attribute_configuration__v", "object_type__v") != null)
            {
                IDataService parentDS = DataServiceFactory.GetInstance();

                parentDS.ObjectName = "object_type__v";
                parentDS.SelectFields = new HashSet<String>() { "id", "name__v", "api_name__v" };
                dataService.AddParent("object_type__v", parentDS);
            }

            dataService.Execute(true);
            var das = (dataService.GetSObjects().Cast<MDynamicAttributeConfiguration>()).ToList();
            // Only configurations tied to a product or a detail group go through the product
            // checks below. Configurations with neither are always kept.
            var dasWithPricing = das.Where(x => !string.IsNullOrEmpty(x.product__v) || !string.IsNullOrEmpty(x.detail_group__v)).ToList();

            if (dasWithPricing.Count > 0)
            {
                // If the metadata lacks detail_group__v, every configuration that names a detail
                // group is dropped by the first branch below.
                var detailGroupExists = MetadataProvider.DoesFieldExist("dynamic_attribute_configuration__v", "detail_group__v");
                // From the user's product setups, keeps one setup per product__v for account-type
                // products, taking a favorite entry if the group has one and otherwise the first.
                // If GetMySetups returns null the list stays null, and the checks below treat that
                // like an empty list.
                var accountProducts = RepoProducts.GetMySetups()?.Where(x => x.Product.eProductType == EnumProductType.eProductTypeAccount)
                                                       .GroupBy(c => c.product__v)
                                                       .Select(g => g.FirstOrDefault(x => x.favorite__v) != null ? g.FirstOrDefault(x => x.favorite__v) : g.FirstOrDefault())
                                                       .ToList();
                // The same selection for detail-group products; their product__v is the value
                // matched against a configuration's detail_group__v.
                var detailGroupProducts = RepoProducts.GetMySetups()?.Where(x => x.Product.eProductType == EnumProductType.eProductTypeDetailGroup)
                                                       .GroupBy(c => c.product__v)
                                                       .Select(g => g.FirstOrDefault(x => x.favorite__v) != null ? g.FirstOrDefault(x => x.favorite__v) : g.FirstOrDefault())
                                                       .ToList();
                // The loop runs over the separate dasWithPricing list, so removing items from das
                // inside it does not disturb the iteration.
                foreach (var item in dasWithPricing)
                {
                    if (!string.IsNullOrEmpty(item.detail_group__v) && !detailGroupExists)
                    {  // Field does not exist, this item is invalid
                        das.Remove(item);
                    }
                    else if (!string.IsNullOrEmpty(item.detail_group__v) && !string.IsNullOrEmpty(item.product__v))
                    {
                        if (accountProducts == null || accountProducts.Count == 0 || accountProducts.Where(x => x.product__v == item.product__v).ToList().Count == 0)
                        {  // Account not in list then hide since does not apply
                            das.Remove(item);
                        }
                        else if (detailGroupProducts == null || detailGroupProducts.Count == 0 || detailGroupProducts.Where(x => x.product__v == item.detail_group__v).ToList().Count == 0)
                        {  // No detail group then hide since does not apply
                            das.Remove(item);
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.detail_group__v) && string.IsNullOrEmpty(item.product__v))
                    {  // If detail group it must have a corresponding detail group in MyProdcuts
                        if (detailGroupProducts == null || detailGroupProducts.Count == 0 || detailGroupProducts.Where(x => x.product__v == item.detail_group__v).ToList().Count == 0)
                        {
                            das.Remove(item);
                        }
                    }
                    else if (string.IsNullOrEmpty(item.detail_group__v) && !string.IsNullOrEmpty(item.product__v))
                    {  // Account not in list then hide since does not apply
                        if (accountProducts == null || accountProducts.Count == 0 || accountProducts.Where(x => x.product__v == item.product__v).ToList().Count == 0)
                        {
                            das.Remove(item);
                        }
                        else if (accountProducts.Where(x => x.product__v == item.product__v).ToList().Count > 0)
                        {
                            if (detailGroupProducts != null && detailGroupProducts.Count > 0)
                            {
                                // Example: if the product's groups give catalog ids [G1, G2] and
                                // the user's detail-group products are [G2], the intersection is
                                // [G2], so the configuration is removed.
                                List<string> accountSourceIDs = RepoProducts.GetProductGroupByProduct(item.product__v).Select(x => x.product_catalog__v).ToList();
                                List<string> dgProducts = detailGroupProducts.Select(x => x.product__v).ToList();
                                List<string> match = accountSourceIDs.Intersect(dgProducts).ToList();
                                if (match != null && match.Count > 0)
                                {   // Account source id matches a selected detail group, so it is removed
                                    das.Remove(item);
                                }
                            }
                        }
                    }
                }
            }

            // The filtered list is cached under the same key that was checked at the start, so the
            // next call with the same argument returns this list object.
            if (recordTypeId == null)
            {
                _allDynamicAttributeConfigurations = das;
            }
            else
            {
                DynamicAttributeConfigurationDict[recordTypeId] = das;
            }
            return das;
        }

        // Valid global DAs for account search coritera
        public static List<String> GetDynamicAttributeConfigurationIdsForAccountList()
        {
            // Once loaded, the cached ids are returned before the metadata is checked.
            if (AccountListDAs != null) return AccountListDAs;
            // When the configuration object is missing, an empty list is returned and
            // AccountListDAs stays null, so the check runs again on the next call.
            if (MetadataProvider.GetDescribeObjectResult("dynamic_attribute_configuration__v") == null) return new List<String>();
            IDataService dataService = DataServiceFactory.GetInstance();

            dataService.ObjectName = "dynamic_attribute_configuration__v";
            dataService.SelectFields = DynamicAttributeConfigurationFields;
            dataService.ResultType = typeof(MDynamicAttributeConfiguration);

            // No record type filter applies here: every active configuration is a candidate, and
            // only multi-select picklists depend on the feature flag.
            if (IsDynamicAttributesMultiSelectPicklistEnabled())
            {
                dataService.WhereClause = "dynamic_attribute_configuration_status__v = 'active__v'";
            }
            else
            {
                dataService.WhereClause = "dynamic_attribute_configuration_status__v = 'active__v' and object_type__v <> '" + GetDynamicAttributeMultiSelectPlicklistRecordTypeId() + "'";
            }

            dataService.OrderByClause = "Order by section_name__v, attribute_label__v COLLATE NOCASE";

            // Adds the object type record as a parent. Existence is checked with GetObjectField
            // here, while GetDynamicAttributeConfigurations uses GetFieldDefn for the same check.
            if (MetadataProvider.GetObjectField("object_type__v", "dynamic_attribute_configuration__v") != null)
            {
                IDataService parentDS = DataServiceFactory.GetInstance();

                parentDS.ObjectName = "object_type__v";
                parentDS.SelectFields = new HashSet<String>() { "id", "name__v", "api_name__v" };
                dataService.AddParent("object_type__v", parentDS);
            }

            dataService.Execute(true);
            var das = (dataService.GetSObjects().Cast<MDynamicAttributeConfiguration>()).ToList();
            var dasWithPricing = das.Where(x => !string.IsNullOrEmpty(x.product__v) || !string.IsNullOrEmpty(x.detail_group__v)).ToList();

            // Same product and detail-group filter as in GetDynamicAttributeConfigurations, but
            // without the catalog intersection step for product-only configurations.
            if (dasWithPricing.Count > 0)
            {
                var detailGroupExists = MetadataProvider.DoesFieldExist("dynamic_attribute_configuration__v", "detail_group__v");
                var accountProducts = RepoProducts.GetMySetups()?.Where(x => x.Product.eProductType == EnumProductType.eProductTypeAccount)
                                                       .GroupBy(c => c.product__v)
                                                       .Select(g => g.FirstOrDefault(x => x.favorite__v) != null ? g.FirstOrDefault(x => x.favorite__v) : g.FirstOrDefault())
                                                       .ToList();
                var detailGroupProducts = RepoProducts.GetMySetups()?.Where(x => x.Product.eProductType == EnumProductType.eProductTypeDetailGroup)
                                                       .GroupBy(c => c.product__v)
                                                       .Select(g => g.FirstOrDefault(x => x.favorite__v) != null ? g.FirstOrDefault(x => x.favorite__v) : g.FirstOrDefault())
                                                       .ToList();
                foreach (var item in dasWithPricing)
                {
                    if (!string.IsNullOrEmpty(item.detail_group__v) && !detailGroupExists)
                    {  // Field does not exist, this item is invalid
                        das.Remove(item);
                    }
                    else if (!string.IsNullOrEmpty(item.detail_group__v) && !string.IsNullOrEmpty(item.product__v))
                    {
                        if (accountProducts == null || accountProducts.Count == 0 || accountProducts.Where(x => x.product__v == item.product__v).ToList().Count == 0)
                        {  // Account not in list then hide since does not apply
                            das.Remove(item);
                        }
                        else if (detailGroupProducts == null || detailGroupProducts.Count == 0 || detailGroupProducts.Where(x => x.product__v == item.detail_group__v).ToList().Count == 0)
                        {  // No detail group then hide since does not apply
                            das.Remove(item);
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.detail_group__v) && string.IsNullOrEmpty(item.product__v))
                    {  // If detail group it must have a corresponding detail group in MyProdcuts
                        if (detailGroupProducts == null || detailGroupProducts.Count == 0 || detailGroupProducts.Where(x => x.product__v == item.detail_group__v).ToList().Count == 0)
                        {
                            das.Remove(item);
                        }
                    }
                    else if (string.IsNullOrEmpty(item.detail_group__v) && !string.IsNullOrEmpty(item.product__v))
                    {  // Account not in list then hide since does not apply
                        if (accountProducts == null || accountProducts.Count == 0 || accountProducts.Where(x => x.product__v == item.product__v).ToList().Count == 0)
                        {
                            das.Remove(item);
                        }
                    }
                }
            }
            // Only the ids are kept and cached, in the query's sort order, even when the list is
            // empty.
            AccountListDAs = das.Select(x => x.id).ToList();
            return AccountListDAs;
        }

        /// <summary>
        /// Looks up one active configuration by id. It returns null for an empty id or a missing
        /// configuration object, and neither case is cached. Otherwise the result, null included,
        /// is cached in DACDict, so a configuration removed by the product filter stays null until
        /// Clear.
        /// </summary>
        public static MDynamicAttributeConfiguration GetDynamicAttributeConfigurationById(String id)
        {
            if (MetadataProvider.GetDescribeObjectResult("dynamic_attribute_configuration__v") == null || String.IsNullOrEmpty(id)) return null;
            if (DACDict.ContainsKey(id)) return DACDict[id];
            IDataService dataService = DataServiceFactory.GetInstance();

            dataService.ObjectName = "dynamic_attribute_configuration__v";
            dataService.SelectFields = DynamicAttributeConfigurationFields;
            dataService.ResultType = typeof(MDynamicAttributeConfiguration);

            // Single quotes are doubled so the id stays inside its SQL string literal; for
            // example, a'b is written as 'a''b'.
            String safeId = id.Replace("'", "''");
            if (IsDynamicAttributesMultiSelectPicklistEnabled())
            {
                dataService.WhereClause = "id = '" + safeId + "' and dynamic_attribute_configuration_status__v = 'active__v'";
            }
            else
            {
                dataService.WhereClause = $"id = '{safeId}' and dynamic_attribute_configuration_status__v = 'active__v' and object_type__v <> '{GetDynamicAttributeMultiSelectPlicklistRecordTypeId()}'";
            }

            if (MetadataProvider.GetObjectField("object_type__v", "dynamic_attribute_configuration__v") != null)
            {
                IDataService parentDS = DataServiceFactory.GetInstance();
                parentDS.ObjectName = "object_type__v";
                parentDS.SelectFields = new HashSet<String>() { "id", "name__v", "api_name__v" };
                dataService.AddParent("object_type__v", parentDS);
            }

            dataService.Execute(true);

            var das = (dataService.GetSObjects().Cast<MDynamicAttributeConfiguration>()).ToList();
            var dasWithPricing = das.Where(x => !string.IsNullOrEmpty(x.product__v) || !string.IsNullOrEmpty(x.detail_group__v)).ToList();

            // Same product filter as GetDynamicAttributeConfigurationIdsForAccountList. A
            // configuration it removes leaves das empty, so the id is cached and returned as null.
            if (dasWithPricing.Count > 0)
            {
                var detailGroupExists = MetadataProvider.DoesFieldExist("dynamic_attribute_configuration__v", "detail_group__v");
                var accountProducts = RepoProducts.GetMySetups()?.Where(x => x.Product.eProductType == EnumProductType.eProductTypeAccount)
                                                       .GroupBy(c => c.product__v)
                                                       .Select(g => g.FirstOrDefault(x => x.favorite__v) != null ? g.FirstOrDefault(x => x.favorite__v) : g.FirstOrDefault())
                                                       .ToList();
                var detailGroupProducts = RepoProducts.GetMySetups()?.Where(x => x.Product.eProductType == EnumProductType.eProductTypeDetailGroup)
                                                       .GroupBy(c => c.product__v)
                                                       .Select(g => g.FirstOrDefault(x => x.favorite__v) != null ? g.FirstOrDefault(x => x.favorite__v) : g.FirstOrDefault())
                                                       .ToList();
                foreach (var item in dasWithPricing)
                {
                    if (!string.IsNullOrEmpty(item.detail_group__v) && !detailGroupExists)
                    {  // Field does not exist, this item is invalid
                        das.Remove(item);
                    }
                    else if (!string.IsNullOrEmpty(item.detail_group__v) && !string.IsNullOrEmpty(item.product__v))
                    {
                        if (accountProducts == null || accountProducts.Count == 0 || accountProducts.Where(x => x.product__v == item.product__v).ToList().Count == 0)
                        {  // Account not in list then hide since does not apply
                            das.Remove(item);
                        }
                        else if (detailGroupProducts == null || detailGroupProducts.Count == 0 || detailGroupProducts.Where(x => x.product__v == item.detail_group__v).ToList().Count == 0)
                        {  // No detail group then hide since does not apply
                            das.Remove(item);
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.detail_group__v) && string.IsNullOrEmpty(item.product__v))
                    {  // If detail group it must have a corresponding detail group in MyProdcuts
                        if (detailGroupProducts == null || detailGroupProducts.Count == 0 || detailGroupProducts.Where(x => x.product__v == item.detail_group__v).ToList().Count == 0)
                        {
                            das.Remove(item);
                        }
                    }
                    else if (string.IsNullOrEmpty(item.detail_group__v) && !string.IsNullOrEmpty(item.product__v))
                    {  // Account not in list then hide since does not apply
                        if (accountProducts == null || accountProducts.Count == 0 || accountProducts.Where(x => x.product__v == item.product__v).ToList().Count == 0)
                        {
                            das.Remove(item);
                        }
                    }
                }
            }

            // das comes from ToList and is never null here; the id query gives at most the records
            // with that id, and the first is cached.
            if (das != null && das.Count > 0)
            {
                DACDict[id] = das.FirstOrDefault();
                return das.FirstOrDefault();
            }
            DACDict[id] = null;
            return null;
        }

        /// <summary>
        /// Returns the active value records of an account: one record per configuration for
        /// single-value types, and one per selected value for multi-select picklists. Each inner
        /// select groups rows and pairs id with max(modified_date__v); under SQLite's bare-column
        /// rule, whose COLLATE NOCASE and date functions these queries use, the id comes from the
        /// newest row of the group.
        /// </summary>
        public static List<MDynamicAttribute> GetDynamicAttributes(String accountId, String acctMobileId)
        {
            string daoType = "dynamic_attribute__v";
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = daoType;
            dataService.SelectFields = DynamicAttributeFields;

            dataService.ResultType = typeof(MDynamicAttribute);

            // Quotes are doubled as in the by-id lookup. A null account id is written into the
            // string as an empty string, so the query compares account__v with ''.
            string safeAccountId = accountId?.Replace("'", "''");
            string safeMobileId = acctMobileId?.Replace("'", "''");
            // With the flag on, a second select is added by union. It groups multi-select picklist
            // rows by configuration and value text, so every selected value keeps its own newest
            // record instead of one record per configuration.
            if (IsDynamicAttributesMultiSelectPicklistEnabled())
            {
                // Without a mobile id, only rows stored under the account id are read.
                if (String.IsNullOrEmpty(acctMobileId))
                {
                    dataService.WhereClause = $"id in (select id from (select id, max(modified_date__v) from {daoType} where account__v = '{safeAccountId}' and active__v = 'true' and dynamic_attribute_record_type__v != 'multi_select_picklist__v' group by dynamic_attribute_configuration__v)"
                        + $" union select id from (select id, max(modified_date__v) from {daoType} where account__v = '{safeAccountId}' and active__v = 'true' and dynamic_attribute_record_type__v = 'multi_select_picklist__v' group by dynamic_attribute_configuration__v,dynamic_attribute_value_text__v))";
                }
                else
                {
                    // With a mobile id, single-value rows stored under either the account id or
                    // the mobile id are read; the multi-select picklist part still reads only rows
                    // under the account id.
                    dataService.WhereClause = $"id in (select id from (select id, max(modified_date__v) from {daoType} where account__v in ('{safeAccountId}', '{safeMobileId}') and active__v = 'true' and dynamic_attribute_record_type__v != 'multi_select_picklist__v' group by dynamic_attribute_configuration__v)"
                        + $" union select id from (select id, max(modified_date__v) from {daoType} where account__v = '{safeAccountId}' and active__v = 'true' and dynamic_attribute_record_type__v = 'multi_select_picklist__v' group by dynamic_attribute_configuration__v,dynamic_attribute_value_text__v))";
                }
            }
            else
            {
                // With the flag off, multi-select picklist rows are never returned, only the
                // newest record per configuration.
                if (String.IsNullOrEmpty(acctMobileId))
                {
                    dataService.WhereClause = $"id in (select id from (select id, max(modified_date__v) from {daoType} where account__v = '{safeAccountId}' and active__v = 'true' and dynamic_attribute_record_type__v != 'multi_select_picklist__v' group by dynamic_attribute_configuration__v))";
                }
                else
                {
                    dataService.WhereClause = $"id in (select id from (select id, max(modified_date__v) from {daoType} where account__v in ('{safeAccountId}', '{safeMobileId}') and active__v = 'true' and dynamic_attribute_record_type__v != 'multi_select_picklist__v' group by dynamic_attribute_configuration__v))";
                }
            }

            // When the value object has a configuration field, the configuration is added as a
            // parent through the relationship name dynamic_attribute_configuration__vr, with the
            // object type record nested under it when that field exists too.
            if (MetadataProvider.GetFieldDefn(daoType, "dynamic_attribute_configuration__v") != null)
            {
                IDataService parentDS = DataServiceFactory.GetInstance();
                parentDS.ObjectName = "dynamic_attribute_configuration__v";
                parentDS.SelectFields = DynamicAttributeConfigurationFields;
                parentDS.ResultType = typeof(MDynamicAttributeConfiguration);

                if (MetadataProvider.GetFieldDefn("dynamic_attribute_configuration__v", "object_type__v") != null)
                {
                    IDataService object_type_parentDS = DataServiceFactory.GetInstance();
                    object_type_parentDS.ObjectName = "object_type__v";
                    object_type_parentDS.SelectFields = new HashSet<String>() { "id", "name__v", "api_name__v" };
                    parentDS.AddParent("object_type__v", object_type_parentDS);
                }

                dataService.AddParent("dynamic_attribute_configuration__vr", parentDS);
            }

            dataService.Execute(true);
            return dataService.GetSObjects().Cast<MDynamicAttribute>().ToList();
        }

        /// <summary>
        /// Writes an account's dynamic attribute field values back as value records. It returns
        /// true when there is nothing to do: no account, or either object missing from metadata.
        /// Save results are combined with &amp;=, and after a failed save the method returns false
        /// at the next write step, leaving the remaining configurations unsaved. Any exception,
        /// such as a failed number conversion, makes it return false.
        /// </summary>
        public static bool SaveDynamicAttributes(MAccount account)
        {
            IMetadataProvider metadataProvider = MetadataProvider;
            bool rst = true;
            if (account == null || metadataProvider.GetDescribeObjectResult("dynamic_attribute_configuration__v") == null
                    || metadataProvider.GetDescribeObjectResult("dynamic_attribute__v") == null)
            {
                return rst;
            }

            try
            {
                // Configurations are chosen by the account's record type, so only attributes that
                // apply to this account type are compared and saved.
                List<MDynamicAttributeConfiguration> dacs = GetDynamicAttributeConfigurations(account.object_type__v, null);

                if (dacs != null && dacs.Count > 0)
                {
                    // The merge status is set to false once, before the first record of this
                    // account is saved.
                    IAutoSyncMergeManager autoSyncMergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
                    autoSyncMergeManager.SetMergeStatus(false);

                    // One call loads every stored value of the account, and one data service
                    // instance is then used for all saves.
                    List<MDynamicAttribute> das = GetDynamicAttributes(account.id, account.mobile_id__v);
                    IDataService dataService = DataServiceFactory.GetInstance();
                    dataService.ObjectName = "dynamic_attribute__v";
                    foreach (MDynamicAttributeConfiguration dac in dacs)
                    {
                        // The account carries each attribute as a field named after the
                        // configuration's attribute_name__v; that field holds the value to store.
                        Object value = account.GetValue(dac.attribute_name__v);
                        Object daValue = null;
                        bool bAdd = false;
                        if (!dac.IsMultiSelectPicklist)
                        {
                            // For single-value types GetDynamicAttributes returns at most one
                            // active record per configuration, so the first match by attribute
                            // name is the current stored value.
                            MDynamicAttribute da = das?.FirstOrDefault(x => x.dynamic_attribute_name__v == dac.attribute_name__v);
                            if (da != null)
                            {
                                // The stored value is read from the column that matches the record
                                // type. An unknown type leaves daValue null, so a null account
                                // value counts as unchanged and any other value counts as changed.
                                switch (dac.RecordTypeDeveloperName)
                                {
                                    case "text__v":
                                    case "picklist__v":
                                        daValue = da.GetValue("dynamic_attribute_value_text__v");
                                        break;
                                    case "text_area__v":
                                        daValue = da.GetValue("dynamic_attribute_value_text_area__v");
                                        break;
                                    case "checkbox__v":
                                        daValue = da.GetValue("dynamic_attribute_value_checkbox__v");
                                        break;
                                    case "date__v":
                                        daValue = da.GetValue("dynamic_attribute_value_date__v");
                                        break;
                                    case "datetime__v":
                                        daValue = da.GetValue("dynamic_attribute_value_date_time__v");
                                        break;
                                    case "number__v":
                                        daValue = da.GetValue("dynamic_attribute_value_number__v");
                                        break;
                                    default:
                                        break;
                                }

                                // An unchanged value, including null on both sides, needs no
                                // write, so the loop moves on to the next configuration.
                                if (value != null && value.Equals(daValue) || value == null && daValue == null)
                                {
                                    continue;
                                }

                                // With track changes on, a changed value is written as a new
                                // record and the old one is left as it is, which keeps a history.
                                // With track changes off, bAdd stays false and the existing record
                                // is updated in place below.
                                if (dac.track_changes__v)
                                {
                                    if (!rst)
                                    {
                                        return rst;
                                    }

                                    bAdd = true;
                                }
                            }
                            else
                            {
                                // When no record exists, a checkbox gets a new record for any bool
                                // value, false included. Other types need a non-null value, and
                                // for strings a non-empty one, so blank values create nothing.
                                if ("checkbox__v" == dac.RecordTypeDeveloperName)
                                {
                                    if (value is bool)
                                    {
                                        bAdd = true;
                                    }
                                }
                                else
                                {
                                    if ((value is string && !String.IsNullOrEmpty(value as string)) || (!(value is string) && value != null))
                                    {
                                        bAdd = true;
                                    }
                                }
                            }

                            if (bAdd)
                            {
                                // The new record copies the configuration's id, name, label,
                                // description, help text and record type name. It uses the value
                                // record type id and stamps the current user and local time as
                                // creator and modifier.
                                da = new MDynamicAttribute()
                                {
                                    IsNew_vod = true,
                                    created_by__v = MUser.LoginUser?.id,
                                    created_date__v = DateTime.Now,
                                    modified_by__v = MUser.LoginUser?.id,
                                    modified_date__v = DateTime.Now,
                                    object_type__v = RepoDynamicAttribute.GetDynamicAttributeRecordTypeId(),
                                    account__v = account.id,
                                    active__v = true,
                                    dynamic_attribute_configuration__v = dac.id,
                                    dynamic_attribute_description__v = dac.description__v,
                                    dynamic_attribute_help_text__v = dac.help_text__v,
                                    dynamic_attribute_name__v = dac.attribute_name__v,
                                    dynamic_attribute_label__v = dac.attribute_label__v,
                                    dynamic_attribute_record_type__v = dac.RecordTypeDeveloperName
                                };
                            }

                            // da is now either the existing record to update or the new record to
                            // insert. It stays null only when no record existed and the value was
                            // blank, and then nothing is saved.
                            if (da != null)
                            {
                                if (!rst)
                                {
                                    return rst;
                                }

                                switch (dac.RecordTypeDeveloperName)
                                {
                                    case "text__v":
                                    case "picklist__v":
                                        da.SetValue("dynamic_attribute_value_text__v", value);
                                        break;
                                    case "text_area__v":
                                        da.SetValue("dynamic_attribute_value_text_area__v", value);
                                        break;
                                    case "checkbox__v":
                                        da.SetValue("dynamic_attribute_value_checkbox__v", value);
                                        break;
                                    case "date__v":
                                        da.SetValue("dynamic_attribute_value_date__v", value);
                                        break;
                                    case "datetime__v":
                                        da.SetValue("dynamic_attribute_value_date_time__v", value);
                                        break;
                                    case "number__v":
                                        // The number is stored as decimal, so a fractional part
                                        // that the metadata scale allows is kept. A value that
                                        // cannot be converted throws, and the catch below returns
                                        // false.
                                        da.SetValue("dynamic_attribute_value_number__v", value == null ? value : Convert.ToDecimal(value));
                                        break;
                                    default:
                                        break;
                                }

                                // Only an updated existing record needs a new modifier stamp; new
                                // records were stamped when they were built.
                                if (!bAdd)
                                {
                                    da.modified_by__v = MUser.LoginUser?.id;
                                    da.modified_date__v = DateTime.Now;
                                }
                                rst &= dataService.Save(da);
                            }
                        }
                        else
                        {
                            // Multi-select values are read from the account as one ';'-joined
                            // string, with empty entries dropped. For example, "A;B;;C" gives A, B
                            // and C. A non-string value makes the cast throw, and the catch
                            // returns false.
                            String[] strs = ((String)value)?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            // All records stored for this attribute, one per selected value.
                            List<MDynamicAttribute> tmp = das?.Where(x => x.dynamic_attribute_name__v == dac.attribute_name__v).ToList();
                            if (tmp != null && tmp.Count > 0)
                            {
                                // Stored and new values are compared as sets. Stored {A, B} with
                                // new "B;A" is unchanged and skipped; new "A;C" is changed. A null
                                // new value counts as changed whenever records exist.
                                HashSet<string> hash = new HashSet<string>(tmp.Select(x => x.dynamic_attribute_value_text__v).ToList());
                                bool bChanged = strs == null || strs.Length != hash.Count;
                                if (!bChanged)
                                {
                                    foreach (string str in strs)
                                    {
                                        if (!hash.Contains(str))
                                        {
                                            bChanged = true;
                                            break;
                                        }
                                    }
                                }

                                if (!bChanged)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // With no stored records and no new values there is nothing to
                                // write.
                                if (strs == null || strs.Length == 0)
                                {
                                    continue;
                                }
                            }

                            // A change replaces the whole set. Without track changes the old
                            // records are marked deleted; with track changes they are made
                            // inactive and stamped, so they remain as history. Then one new record
                            // is created for each selected value.
                            if (tmp != null && tmp.Count > 0)
                            {
                                if (!dac.track_changes__v)
                                {
                                    foreach (var item in tmp)
                                    {
                                        if (!rst)
                                        {
                                            return rst;
                                        }

                                        item.IsDeleted = true;
                                        rst &= dataService.Save(item);
                                    }
                                }
                                else
                                {
                                    foreach (var item in tmp)
                                    {
                                        if (!rst)
                                        {
                                            return rst;
                                        }

                                        item.active__v = false;
                                        item.modified_by__v = MUser.LoginUser?.id;
                                        item.modified_date__v = DateTime.Now;
                                        rst &= dataService.Save(item);
                                    }
                                }
                            }
                            // If the new value is null, the old records are only removed or
                            // deactivated and no new record is added, which leaves the attribute
                            // with no selection.
                            if (strs != null)
                            {
                                foreach (String str in strs)
                                {
                                    if (!rst)
                                    {
                                        return rst;
                                    }

                                    MDynamicAttribute da = new MDynamicAttribute()
                                    {
                                        IsNew_vod = true,
                                        created_by__v = MUser.LoginUser?.id,
                                        created_date__v = DateTime.Now,
                                        modified_by__v = MUser.LoginUser?.id,
                                        modified_date__v = DateTime.Now,
                                        object_type__v = RepoDynamicAttribute.GetDynamicAttributeRecordTypeId(),
                                        account__v = account.id,
                                        active__v = true,
                                        dynamic_attribute_configuration__v = dac.id,
                                        dynamic_attribute_description__v = dac.description__v,
                                        dynamic_attribute_help_text__v = dac.help_text__v,
                                        dynamic_attribute_name__v = dac.attribute_name__v,
                                        dynamic_attribute_label__v = dac.attribute_label__v,
                                        dynamic_attribute_record_type__v = dac.RecordTypeDeveloperName,

                                        dynamic_attribute_value_text__v = str
                                    };
                                    rst &= dataService.Save(da);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                rst = false;
            }
            return rst;
        }

        /// <summary>
        /// Copies stored values onto an object's dynamic attribute fields. With init true, every
        /// configured attribute of the object's record type is first set to null, so attributes
        /// with no stored record read as empty. Records are then grouped by configuration id and
        /// written into the fields.
        /// </summary>
        public static void SetDynamicAttributeData(SObject sObject, List<MDynamicAttribute> das, bool init = true)
        {
            if (sObject != null)
            {
                List<MDynamicAttributeConfiguration> dacs = GetDynamicAttributeConfigurations(sObject.object_type__v, null);
                if (dacs != null && dacs.Count > 0 && init)
                {
                    foreach (MDynamicAttributeConfiguration dac in dacs)
                    {
                        sObject.SetValue(dac.attribute_name__v, null);
                    }
                }

                if (das != null && das.Count > 0)
                {
                    // Grouping by configuration id brings a multi-select picklist's
                    // one-record-per-value rows together, so they can be joined into one field
                    // value.
                    var groups = das.GroupBy(x => x.dynamic_attribute_configuration__v);
                    if (groups != null)
                    {
                        foreach (var daGrpByDAC in groups)
                        {
                            List<MDynamicAttribute> tmp = daGrpByDAC.ToList();

                            // A single record of a single-value type is copied from its typed
                            // column into the field named after it. A group with more than one
                            // record of a single-value type, or a record with no loaded
                            // configuration, matches neither branch and is skipped.
                            if (tmp != null && tmp.Count == 1 && tmp[0] != null && tmp[0].DynamicAttributeConfiguration != null
                                    && !tmp[0].DynamicAttributeConfiguration.IsMultiSelectPicklist)
                            {
                                switch (tmp[0].DynamicAttributeConfiguration.RecordTypeDeveloperName)
                                {
                                    case "text__v":
                                    case "picklist__v":
                                        sObject.SetValue(tmp[0].dynamic_attribute_name__v, tmp[0].dynamic_attribute_value_text__v);
                                        break;
                                    case "text_area__v":
                                        sObject.SetValue(tmp[0].dynamic_attribute_name__v, tmp[0].dynamic_attribute_value_text_area__v);
                                        break;
                                    case "checkbox__v":
                                        sObject.SetValue(tmp[0].dynamic_attribute_name__v, tmp[0].dynamic_attribute_value_checkbox__v);
                                        break;
                                    case "date__v":
                                        sObject.SetValue(tmp[0].dynamic_attribute_name__v, tmp[0].dynamic_attribute_value_date__v);
                                        break;
                                    case "datetime__v":
                                        sObject.SetValue(tmp[0].dynamic_attribute_name__v, tmp[0].dynamic_attribute_value_date_time__v);
                                        break;
                                    case "number__v":
                                        sObject.SetValue(tmp[0].dynamic_attribute_name__v, tmp[0].dynamic_attribute_value_number__v);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else if (tmp != null && tmp.Count() >= 1 && tmp[0] != null && tmp[0].DynamicAttributeConfiguration != null && tmp[0].DynamicAttributeConfiguration.IsMultiSelectPicklist)
                            {
                                // The selected values are written in the order of
                                // available_values__v, not record order. Splitting on ';' with
                                // empty entries removed also works for a ";;"-joined list. For
                                // example, available "Red;;Green;;Blue" with records Blue and Red
                                // gives "Red;Blue". A value not in the available list is left out,
                                // and the loop stops once every record has been matched.
                                String[] strArray = tmp[0].DynamicAttributeConfiguration.available_values__v?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                StringBuilder sb = new StringBuilder();
                                if (strArray != null && strArray.Length > 0)
                                {
                                    int ct = 0;
                                    foreach (string mplistEntry in strArray)
                                    {
                                        if (tmp.Any(x => mplistEntry == x.dynamic_attribute_value_text__v))
                                        {
                                            sb.Append(mplistEntry).Append(";");
                                            ct++;
                                            if (ct == tmp.Count)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // strip final semicolon
                                    if (sb.Length > 0)
                                    {
                                        sb.Remove(sb.Length - 1, 1);
                                    }

                                    // When available_values__v is null or empty, this assignment
                                    // is skipped and the field keeps its earlier value, which is
                                    // null if init cleared it.
                                    sObject.SetValue(tmp[0].DynamicAttributeConfiguration.attribute_name__v, sb.ToString());
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a column name of the form "prefix.id" and returns the trimmed part after the dot.
        /// Any other number of dots gives an empty string: "x.ABC" returns "ABC", while "a.b.c"
        /// returns "".
        /// </summary>
        public static string GetDynamicAttributeConfigurationId(string column)
        {
            string id = string.Empty;
            if (!string.IsNullOrEmpty(column))
            {
                var arrs = column.Split(new char[] { '.' });
                if (arrs != null && arrs.Length == 2)
                {
                    id = arrs[1]?.Trim();
                }
            }
            return id;
        }

        /// <summary>
        /// Accepts criteria such as "dynamic_attribute_configuration__v.ID:::eq:::5". It returns
        /// ID, untrimmed, and sets searchCriteria to "ID:::eq:::5". Input without the prefix,
        /// without ":::" or without exactly three parts returns an empty string with searchCriteria
        /// null.
        /// </summary>
        public static string GetDynamicAttributeConfigurationIdAndCriteria(string criteria, ref String searchCriteria)
        {
            string id = string.Empty;
            searchCriteria = null;
            if (!string.IsNullOrEmpty(criteria))
            {
                criteria = criteria.Trim();
                if (criteria.StartsWith("dynamic_attribute_configuration__v.") && criteria.Contains(":::"))
                {
                    // The "dynamic_attribute_configuration__v." prefix is cut off, so the split
                    // sees only "id:::operator:::value".
                    var arrs = criteria.Substring("dynamic_attribute_configuration__v.".Length).Split(":::", StringSplitOptions.None);
                    if (arrs != null && arrs.Length == 3)
                    {
                        id = arrs[0];
                        searchCriteria = criteria.Substring("dynamic_attribute_configuration__v.".Length);
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Builds a where clause from criteria of the form "configurationId:::operator:::value",
        /// joining the clauses with " and ". Entries that do not split into three parts are
        /// skipped. An unknown or filtered-out configuration id sets isValidView to false and
        /// returns null at once. When no clause is produced, the result is an empty string.
        /// </summary>
        public static String BuildDataServiceDAWhereClause(List<String> daSearchCriteria, ref bool isValidView)
        {
            String rst = String.Empty;
            isValidView = true;
            if (daSearchCriteria != null && daSearchCriteria.Count > 0)
            {
                HashSet<String> hashSet = new HashSet<String>();
                StringBuilder sb = new StringBuilder();
                bool hasCriteria = false;
                foreach (String daCriteria in daSearchCriteria)
                {
                    string[] tmpCriterias = daCriteria.Split(new String[] { ":::" }, StringSplitOptions.None);
                    if (tmpCriterias != null && tmpCriterias.Length == 3)
                    {
                        bool isValid = true;
                        bool bString = false;
                        bool bPicklist = false;
                        String oper = String.Empty;
                        String tableColumn = String.Empty;
                        String daColumn = String.Empty;
                        // The value is trimmed unless trimming leaves nothing, in which case the
                        // raw text is kept. So only a truly empty value counts as blank: "  "
                        // stays "  " and is compared as text, while " 5 " becomes "5".
                        String valueStr = String.Empty != tmpCriterias[2].Trim() ? tmpCriterias[2].Trim() : tmpCriterias[2];
                        bool bValueBlank = String.Empty == valueStr;
                        // The lookup goes through the cached by-id method, so a configuration
                        // hidden by the feature flag or the product filter makes the whole view
                        // invalid.
                        var da = RepoDynamicAttribute.GetDynamicAttributeConfigurationById(tmpCriterias[0].Trim());
                        if (da != null)
                        {
                            // daColumn is the expression compared with the value; date, datetime
                            // and number columns are wrapped in date(), datetime() or a cast to
                            // double, so the literal is converted the same way. tableColumn is the
                            // raw column used for blank checks. bString enables contains and
                            // starts-with; bPicklist makes equality an IN list. An unknown type
                            // leaves daColumn empty, and the criterion is ignored.
                            switch (da.RecordTypeDeveloperName)
                            {
                                case "text__v":
                                    tableColumn = daColumn = "dynamic_attribute_value_text__v";
                                    valueStr = $"'{StringUtils.Escape(valueStr)}'";
                                    bString = true;
                                    break;
                                case "multi_select_picklist__v":
                                case "picklist__v":
                                    tableColumn = daColumn = "dynamic_attribute_value_text__v";
                                    valueStr = $"'{StringUtils.Escape(valueStr)}'";
                                    bPicklist = true;
                                    break;
                                case "text_area__v":
                                    tableColumn = daColumn = "dynamic_attribute_value_text_area__v";
                                    valueStr = $"'{StringUtils.Escape(valueStr)}'";
                                    bString = true;
                                    break;
                                case "checkbox__v":
                                    tableColumn = daColumn = "dynamic_attribute_value_checkbox__v";
                                    valueStr = $"'{StringUtils.Escape(valueStr)}'";
                                    break;
                                case "date__v":
                                    daColumn = "date(dynamic_attribute_value_date__v)";
                                    tableColumn = "dynamic_attribute_value_date__v";
                                    valueStr = $"date('{StringUtils.Escape(valueStr)}')";
                                    break;
                                case "datetime__v":
                                    daColumn = "datetime(dynamic_attribute_value_date_time__v)";
                                    tableColumn = "dynamic_attribute_value_date_time__v";
                                    valueStr = $"datetime('{StringUtils.Escape(valueStr)}')";
                                    break;
                                case "number__v":
                                    daColumn = "cast(dynamic_attribute_value_number__v as double)";
                                    tableColumn = "dynamic_attribute_value_number__v";
                                    valueStr = $"cast('{StringUtils.Escape(valueStr)}' as double)";
                                    break;
                                default:
                                    break;
                            }
                            if (!String.IsNullOrEmpty(daColumn))
                            {
                                hashSet.Add(tmpCriterias[1].ToLower());
                                // Track changes counts only when the metadata has the field and
                                // the configuration has it set, because only then do older history
                                // records need to be excluded.
                                bool trackChanges = MetadataProvider.DoesFieldExist("dynamic_attribute_configuration__v", "track_changes__v") && da.track_changes__v;
                                // A blank value is handled separately, because comparing with an
                                // empty literal would not find accounts that have no record at
                                // all.
                                if (bValueBlank)
                                {
                                    BuildDataServiceDAValueBlankWhereClause(tmpCriterias[0].Trim(), tmpCriterias[1].ToLower(), tableColumn, trackChanges, ref hasCriteria, ref sb);
                                }
                                else
                                {
                                    switch (tmpCriterias[1].ToLower())
                                    {
                                        case "eq":
                                        case "ne":
                                        case "inc":
                                        case "exc":
                                            if (bPicklist)
                                            {
                                                // Picklist choices arrive separated by ",,". The
                                                // replacement runs after quoting, so "A,,B" becomes
                                                // 'A,,B' and then 'A','B', giving " in ('A','B')".
                                                valueStr = valueStr.Replace(",,", "','");
                                                oper = $" in ({valueStr})";
                                            }
                                            else
                                            {
                                                // eq, ne, inc and exc build the same comparison; the
                                                // negated ones are handled later by wrapping it in
                                                // "not in".
                                                oper = $" = {valueStr}";
                                            }
                                            break;
                                        case "lt":
                                            oper = $" < {valueStr}";
                                            break;
                                        case "gt":
                                            oper = $" > {valueStr}";
                                            break;
                                        case "lte":
                                            oper = $" <= {valueStr}";
                                            break;
                                        case "gte":
                                            oper = $" >= {valueStr}";
                                            break;
                                        case "nc":
                                        case "c":
                                            if (bString)
                                            {
                                                // Contains and starts-with patterns are built from
                                                // the original untrimmed value, and are rejected for
                                                // non-text types, so those criteria add no clause.
                                                oper = $" like '%{StringUtils.Escape(tmpCriterias[2])}%'";
                                            }
                                            else
                                            {
                                                isValid = false;
                                            }
                                            break;
                                        case "sw":
                                            if (bString)
                                            {
                                                oper = $" like '{StringUtils.Escape(tmpCriterias[2])}%'";
                                            }
                                            else
                                            {
                                                isValid = false;
                                            }
                                            break;
                                        default:
                                            isValid = false;
                                            break;
                                    }
                                    if (isValid && !string.IsNullOrEmpty(oper))
                                    {
                                        if (hasCriteria)
                                        {
                                            sb.Append(" and ");
                                        }
                                        // With track changes on, each account can have older
                                        // history records, so this extra condition keeps only the
                                        // newest active record per account and configuration, or
                                        // per value for multi-select picklists, before the
                                        // comparison applies.
                                        String subSql = $"and id in (select id from (select id, max(modified_date__v) from {"dynamic_attribute__v"} where dynamic_attribute_configuration__v = '{tmpCriterias[0]}' and active__v = 'true' and dynamic_attribute_record_type__v != 'multi_select_picklist__v' group by account__v, dynamic_attribute_configuration__v)"
                                            + $" union select id from (select id, max(modified_date__v) from {"dynamic_attribute__v"} where dynamic_attribute_configuration__v = '{tmpCriterias[0]}' and active__v = 'true' and dynamic_attribute_record_type__v = 'multi_select_picklist__v' group by account__v, dynamic_attribute_configuration__v, dynamic_attribute_value_text__v))";
                                        // Negated operators exclude accounts that have a matching
                                        // active record. An account with no record for this
                                        // configuration therefore passes "ne X" too.
                                        if ("ne" == tmpCriterias[1].ToLower() || "nc" == tmpCriterias[1].ToLower() || "exc" == tmpCriterias[1].ToLower())
                                        {
                                            if (!trackChanges)
                                            {
                                                // The outer row's id is matched against account__v
                                                // of value records, so the clause filters account
                                                // rows by their stored attribute values.
                                                sb.Append($"id not in (Select distinct account__v from {"dynamic_attribute__v"} where {daColumn}{oper} and active__v = 'true' and dynamic_attribute_configuration__v = '{tmpCriterias[0]}')");
                                            }
                                            else
                                            {
                                                sb.Append($"id not in (Select distinct account__v from {"dynamic_attribute__v"} where {daColumn}{oper} and active__v = 'true' and dynamic_attribute_configuration__v = '{tmpCriterias[0]}' {subSql})");
                                            }
                                        }
                                        else
                                        {
                                            if (!trackChanges)
                                            {
                                                sb.Append($"id in (Select distinct account__v from {"dynamic_attribute__v"} where {daColumn}{oper} and active__v = 'true' and dynamic_attribute_configuration__v = '{tmpCriterias[0]}')");
                                            }
                                            else
                                            {
                                                sb.Append($"id in (Select distinct account__v from {"dynamic_attribute__v"} where {daColumn}{oper} and active__v = 'true' and dynamic_attribute_configuration__v = '{tmpCriterias[0]}' {subSql})");
                                            }
                                        }
                                        hasCriteria = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            isValidView = false;
                            return null;
                        }
                    }
                }
                // Nothing is returned unless at least one clause was added, so a list that only
                // held skipped or rejected criteria yields an empty string.
                if (hasCriteria)
                {
                    rst = sb.ToString();
                }
            }
            return rst;
        }

        /// <summary>
        /// Builds the clause for a blank search value and appends it to sb. eq and c select
        /// accounts with no record holding a non-empty value in the field; ne, nc and sw select
        /// accounts that have one. lt, gt, lte, gte and unknown operators add nothing and leave
        /// hasCriteria unchanged.
        /// </summary>
        private static void BuildDataServiceDAValueBlankWhereClause(String dacId, String oper, String field, bool traceChanges, ref bool hasCriteria, ref StringBuilder sb)
        {
            bool isValid = true;
            switch (oper)
            {
                case "c":
                case "eq":
                    if (hasCriteria)
                    {
                        sb.Append(" and ");
                    }
                    if (!traceChanges)
                    {
                        sb.Append($"id not in (Select distinct account__v from {"dynamic_attribute__v"} where length({field}) > 0 and dynamic_attribute_configuration__v = '{dacId}')");
                    }
                    else
                    {
                        // With track changes, only each account's newest record for the
                        // configuration is checked. This subquery groups by account and
                        // configuration without an active__v filter.
                        String subSql = $"and id in (Select id from (Select id, max(modified_date__v) from {"dynamic_attribute__v"} where dynamic_attribute_configuration__v = '{dacId}' group by account__v, dynamic_attribute_configuration__v))";
                        sb.Append($"id not in (Select distinct account__v from {"dynamic_attribute__v"} where length({field}) > 0 and dynamic_attribute_configuration__v = '{dacId}' {subSql})");
                    }
                    break;
                case "nc":
                case "ne":
                case "sw":
                    if (hasCriteria)
                    {
                        sb.Append(" and ");
                    }
                    if (!traceChanges)
                    {
                        sb.Append($"id in (Select distinct account__v from {"dynamic_attribute__v"} where length({field}) > 0 and dynamic_attribute_configuration__v = '{dacId}')");
                    }
                    else
                    {
                        String subSql = $"and id in (Select id from (Select id, max(modified_date__v) from {"dynamic_attribute__v"} where dynamic_attribute_configuration__v = '{dacId}' group by account__v, dynamic_attribute_configuration__v))";
                        sb.Append($"id in (Select distinct account__v from {"dynamic_attribute__v"} where length({field}) > 0 and dynamic_attribute_configuration__v = '{dacId}' {subSql})");
                    }
                    break;
                case "lt":
                case "gt":
                case "lte":
                case "gte":
                    isValid = false;
                    break;
                default:
                    isValid = false; 
                    break;
            }

            if (isValid)
            {
                hasCriteria = true;
            }
        }

        /// <summary>
        /// Builds the UI field descriptor for a configuration from its record type, with length,
        /// scale and range taken from the matching value column's metadata when present. The result
        /// is cached by configuration id, so metadata read once is not read again until Clear.
        /// </summary>
        public static DynamicAttributeField GetFieldByDynamicAttributeConfiguration(MDynamicAttributeConfiguration item)
        {
            if (item == null)
            {
                return null;
            }

            if (DynamicAttributeConfigurationFieldDict.ContainsKey(item.id))
            {
                return DynamicAttributeConfigurationFieldDict[item.id];
            }
            DynamicAttributeField field = new DynamicAttributeField()
            {
                Name = item.attribute_name__v,
                Label = item.attribute_label__v,
                DefaultValueFormula = item.default_value__v,
                HelpContent = item.help_text__v,
                SectionName = item.section_name__v
            };

            switch (item.RecordTypeDeveloperName)
            {
                case "text__v":
                    field.Type = VaultObject.FieldType.String;
                    // Text length comes from the value column's metadata; 255 is used when that
                    // column is not defined.
                    VaultObject.Field tmpField = MetadataProvider.GetFieldDefn("dynamic_attribute__v", "dynamic_attribute_value_text__v");
                    if (tmpField != null)
                    {
                        field.MaxLength = tmpField.MaxLength;
                    }
                    else
                    {
                        field.MaxLength = 255;
                    }
                    break;
                case "text_area__v":
                    field.Type = VaultObject.FieldType.LongText;
                    // Text area length follows the same rule, with 32768 as the fallback.
                    VaultObject.Field tmpField2 = MetadataProvider.GetFieldDefn("dynamic_attribute__v", "dynamic_attribute_value_text_area__v");
                    if (tmpField2 != null)
                    {
                        field.MaxLength = tmpField2.MaxLength;
                    }
                    else
                    {
                        field.MaxLength = 32768;
                    }
                    break;
                case "checkbox__v":
                    field.Type = VaultObject.FieldType.Boolean;
                    field.CheckBox = true;
                    break;
                case "date__v":
                    field.Type = VaultObject.FieldType.Date;
                    break;
                case "datetime__v":
                    field.Type = VaultObject.FieldType.DateTime;
                    break;
                case "number__v":
                    field.Type = VaultObject.FieldType.Number;
                    // Number fields take scale, minimum and maximum from the value column's
                    // metadata. Without it they fall back to scale 0, minimum 0 and maximum
                    // 99999999999999.
                    VaultObject.Field tmpField3 = MetadataProvider.GetFieldDefn("dynamic_attribute__v", "dynamic_attribute_value_number__v");
                    if (tmpField3 != null)
                    {
                        field.Scale = tmpField3.Scale;
                        field.MinValue = tmpField3.MinValue;
                        field.MaxValue = tmpField3.MaxValue;
                    }
                    else
                    {
                        field.Scale = 0;
                        field.MinValue = 0;
                        field.MaxValue = 99999999999999L;
                    }
                    break;
                case "picklist__v":
                    field.Type = VaultObject.FieldType.Picklist;
                    if (!String.IsNullOrEmpty(item.available_values__v))
                    {
                        // Picklist choices are split on ";;" with empty entries dropped, and each
                        // choice is used as both label and name and marked active. For example,
                        // "Red;;Green" gives two entries. An empty list leaves PicklistValues
                        // unset.
                        String[] vals = item.available_values__v.Split(";;", StringSplitOptions.RemoveEmptyEntries);
                        if (vals != null && vals.Length > 0)
                        {
                            VaultObject.PicklistEntry[] entries = new VaultObject.PicklistEntry[vals.Length];
                            for (int i = 0; i < vals.Length; i++)
                            {
                                VaultObject.PicklistEntry entry = new VaultObject.PicklistEntry()
                                {
                                    Label = vals[i],
                                    Name = vals[i],
                                    Active = true
                                };
                                entries[i] = entry;
                            }
                            field.PicklistValues = entries;
                        }
                    }
                    break;
                case "multi_select_picklist__v":
                    field.Type = VaultObject.FieldType.Picklist;
                    // Multi-select picklists use the same choice parsing as single picklists; only
                    // the Multivalue flag sets them apart.
                    field.Multivalue = true;
                    if (!String.IsNullOrEmpty(item.available_values__v))
                    {
                        String[] vals = item.available_values__v.Split(";;", StringSplitOptions.RemoveEmptyEntries);
                        if (vals != null && vals.Length > 0)
                        {
                            VaultObject.PicklistEntry[] entries = new VaultObject.PicklistEntry[vals.Length];
                            for (int i = 0; i < vals.Length; i++)
                            {
                                VaultObject.PicklistEntry entry = new VaultObject.PicklistEntry()
                                {
                                    Label = vals[i],
                                    Name = vals[i],
                                    Active = true
                                };
                                entries[i] = entry;
                            }
                            field.PicklistValues = entries;
                        }
                    }
                    break;
                // Any other record type is shown as a 255-character text field.
                default:
                    field.Type = VaultObject.FieldType.String;
                    field.MaxLength = 255;
                    break;
            }

            DynamicAttributeConfigurationFieldDict[item.id] = field;
            return field;
        }

        /// <summary>
        /// Record type id given to every value record SaveDynamicAttributes creates. It is looked
        /// up by api name on dynamic_attribute__v, record types only, and cached unless the lookup
        /// returns empty.
        /// </summary>
        private static String GetDynamicAttributeRecordTypeId()
        {
            if (!String.IsNullOrEmpty(_dynamic_Attribute_RecordTypeId))
            {
                return _dynamic_Attribute_RecordTypeId;
            }

            _dynamic_Attribute_RecordTypeId = MetadataProvider.GetObjectTypeIdByApi("dynamic_attribute__v", "dynamic_attribute__v", ObjectTypeFilter.RecordTypesOnly);

            return _dynamic_Attribute_RecordTypeId;
        }

        /// <summary>
        /// Record type id of multi-select picklist configurations, used in the where clauses that
        /// hide them when the feature flag is off. It is cached the same way as the value record
        /// type id.
        /// </summary>
        private static String GetDynamicAttributeMultiSelectPlicklistRecordTypeId()
        {
            if (!String.IsNullOrEmpty(_dynamic_Attribute_MSP_RecordTypeId))
            {
                return _dynamic_Attribute_MSP_RecordTypeId;
            }

            _dynamic_Attribute_MSP_RecordTypeId = MetadataProvider.GetObjectTypeIdByApi("multi_select_picklist__v", "dynamic_attribute_configuration__v", ObjectTypeFilter.RecordTypesOnly);
            return _dynamic_Attribute_MSP_RecordTypeId;
        }

    }
}
