/*
 * Static helpers shared by the sphere-of-influence screens. They check whether affiliation fields
 * exist and are editable, turn picklist keys into labels, cache the custom picklist fields on the
 * affiliation layout, and query affiliations to or from a set of accounts. GetCustomFieldsInfo
 * fills the static DataAffiliationCustomAttributes list. PrepareAffiliationDataService and
 * SOI_Affiliation.FilterPassed both read that list, so it must be filled for the current record
 * type before affiliations are loaded and filtered, or custom fields are neither selected nor
 * matched. The metadata helpers resolve IMetadataProvider from the service locator on every read
 * rather than holding it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Compatibility;
using SeltaVo.Configuration.PathSettings;
using SeltaVo.Model;
using SeltaVo.Project;
using SeltaVo.Repository;
using SeltaVo.Repository.DataReader;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.SphereOfInfluence
{
    public static class SOI_Utils
    {
        #region constants
        public const int MaxChildCount = 8;

        public const double SOI_ArrowLineThickness_Weak = 2;
        public const double SOI_ArrowLineThickness_Medium = 6;
        public const double SOI_ArrowLineThickness_Strong = 10;
        #endregion

        #region Tortenex RIA-Server helpers

        private static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        public static bool HasAccessToCountBadge
        {
            get
            {
                // Access is decided only by whether the count field exists in the affiliation
                // metadata.
                return MetadataProvider.GetObjectField("to_account_affiliation_count__v", "affiliation__v", true) == null ? false : true;
            }
        }

        public static bool CountBageEditable
        {
            get
            {
                Field @field = MetadataProvider.GetObjectField("to_account_affiliation_count__v", "affiliation__v", true);
                // Editable only when the field exists and its metadata marks it editable.
                return @field != null && @field.Editable;
            }
        }

        /// <summary>
        /// attribute cache of custom fields.
        /// </summary>
        public static List<SOI_Affiliation_CustomAttribute> DataAffiliationCustomAttributes { get; set; } = new List<SOI_Affiliation_CustomAttribute>();

        /// <summary>
        /// Get custom fields info includes multipicklist with selected recordType.
        /// </summary>
        public static void GetCustomFieldsInfo(string recordTypeId)
        {
            // Cleared first so a record-type change, or the setting being off, leaves no stale
            // attributes. When the setting is not "1" the list stays empty.
            DataAffiliationCustomAttributes.Clear();
            if (TortenexSettings.GetSetting("enable_custom_relationship_fields__v", "tortenex_settings__v", null) == "1") // custom fields setting 
            {
                IEnumerable<Field> Fields = MetadataProvider.GetFieldsOnLayout("affiliation__v", recordTypeId, false);
                if (Fields != null)
                {
                    // Keeps only picklist fields whose names end in "__c", leaving out role,
                    // influence, relationship strength and therapeutic area.
                    foreach (Field field in Fields)
                    {

                        // not include role/influence/relationship strength/therapeutic area or non-custom fields.
                        if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Picklist &&
                            field.Name != "role__v" &&
                            field.Name != "influence__v" &&
                            field.Name != "relationship_strength__v" &&
                            field.Name != "therapeutic_area__v" &&
                            field.Name.EndsWith("__c"))
                        {
                            var customAttribute = new SOI_Affiliation_CustomAttribute
                            {
                                fieldName = field.Name,
                                fieldLabel = field.Label,
                                CustomAttributeEditable = field.Editable,
                                PicklistEntries = field.ActivePicklistValues.ToArray(),
                                IsMultiPicklist = field.Multivalue
                            };
                            // Builds two lists per field: plain entries for editing, and filter
                            // entries that start with an "All" item keyed by an empty string,
                            // followed by each active value in order.
                            if (field.ActivePicklistValues != null)
                            {
                                customAttribute.DataPicklistEntries = new ObservableCollection<TortenexPicklistEntry>();
                                customAttribute.DataPicklistEntriesWithAll = new ObservableCollection<MyKeyValue>();
                                SOI_Utils.ResetListWithAll(customAttribute.DataPicklistEntriesWithAll);

                                foreach (var entry in customAttribute.PicklistEntries)
                                {
                                    customAttribute.DataPicklistEntries.Add(new TortenexPicklistEntry(entry.Label, entry.Name, false));
                                    customAttribute.DataPicklistEntriesWithAll.Add(new MyKeyValue(entry.Name, entry.Label));
                                }
                            }

                            DataAffiliationCustomAttributes.Add(customAttribute);
                        }


                    }
                }
            }
        }

        public static void ResetListWithAll(ObservableCollection<MyKeyValue> list)
        {
            if (list != null)
            {
                // The "All" text comes from the message catalog, with "All" as the default.
                string allText = MessageManager.getMessageCatalogWithDefault("ALL_LABEL", MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE, "All");
                list.Clear();
                list.Add(new MyKeyValue(string.Empty, allText));
            }
        }

        /// <summary>
        /// key string => compose human-readable text.
        /// </summary>
        /// <param name="list">picklistEntry items</param>
        /// <param name="keysString">picklist key delimited by ;</param>
        /// <returns> key1, key2, key3</returns>
        public static string GetMatchingPicklistValuesFromKeys(ObservableCollection<TortenexPicklistEntry> list, string keysString)
        {
            var result = string.Empty;
            StringBuilder keyBuilder = new StringBuilder();
            if (list != null && !string.IsNullOrEmpty(keysString))
            {
                // Keys are split on ";" and empty pieces are dropped. Labels come out in list
                // order, not key order, so keys "b;a" over entries a, b give "LabelA, LabelB".
                // Null or empty input returns an empty string.
                var keys = keysString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (keys != null && keys.Length > 0)
                {
                    for (int index = 0; index < list.Count; index++)
                    {
                        if (keys.Contains<string>(list[index].Value))
                        {
                            keyBuilder.Append(list[index].Label).Append(", ");
                        }
                    }
                    result = keyBuilder.ToString();
                    if (result.EndsWith(", "))
                    {
                        // Trims the trailing separator left by the last appended label.
                        result = result.Substring(0, result.Length - 2);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Translate value to human-readable text.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetPicklistLabel(PicklistEntry[] list, string val)
        {
            PicklistEntry picklist = SOI_Utils.GetPicklistEntry(list, val);
            if (picklist != null)
            {
                // Falls back to the raw value when the matching entry has no label, as it does
                // when no entry matches.
                return string.IsNullOrEmpty(picklist.Label) ? val : picklist.Label;
            }
            else
            {
                return val;
            }
        }

        ///<summary>
        /// get Picklist Entry with key
        ///</summary>
        ///
        public static PicklistEntry GetPicklistEntry(PicklistEntry[] list, string val)
        {
            PicklistEntry picklist = null;
            if (list != null && list.Length > 0)
            {
                foreach (var entry in list)
                {
                    // Only active entries count and the first match wins. The comparison is
                    // ordinal and case-sensitive, and a null val matches nothing.
                    if (entry.Active && entry.Name.Equals(val))
                    {
                        picklist = entry;
                        break;
                    }
                }
            }
            return picklist;
        }

        /// <summary>
        /// Check whether comments__v field exists in metadata.
        /// </summary>
        /// <returns></returns>
        public static bool IsCommentFieldAccessable(out bool updateable)
        {
            updateable = false;
            var field = MetadataProvider.GetObjectField("comments__v", "affiliation__v", true);
            if (field != null)
            {
                updateable = field.Editable;
            }
            // The return value reports whether the field exists. updateable stays false unless the
            // field exists and is editable.
            return field != null;
        }

        public static bool IsRoleFieldAccessable(out bool updateable)
        {
            // Same pattern as the comment field check, for role__v.
            updateable = false;
            var field = MetadataProvider.GetObjectField("role__v", "affiliation__v", true);
            if (field != null)
            {
                updateable = field.Editable;
            }
            return field != null;
        }

        public static bool IsInfluenceFieldAccessable(out bool updateable)
        {
            updateable = false;
            // Same pattern again, for influence__v.
            var field = MetadataProvider.GetObjectField("influence__v", "affiliation__v", true);
            if (field != null)
            {
                updateable = field.Editable;
            }
            return field != null;
        }
        #endregion

        #region Affiliation Services
        /// <summary>
        /// Get affiliations from or to the given accounts.
        /// </summary>
        /// <param name="accountIds"></param>
        /// <param name="isFromAccount"></param>
        /// <returns></returns>
        public static List<MAffiliation> GetAffiliations(List<string> accountIds, bool isFromAccount)
        {
            if (!accountIds.Any())
            {
                // No ids means no query and an empty list.
                return new List<MAffiliation>();
            }

            var dataService = PrepareAffiliationDataService();

            //Add mobile_id__v of all accounts in query because Affiliations may be linked that way
            var accounts = accountIds
                .Select(id => DataServiceUtils.GetObjectFromId("account__v", id, new List<string> { "id", "mobile_id__v" }))
                .Where(a => a != null)
                .ToList();
            // Ids that do not resolve to an account are dropped. If none resolve, the result is
            // empty even though raw ids were passed.
            if (!accounts.Any())
            {
                return new List<MAffiliation>();
            }
            // The query set is the resolved ids, plus any non-empty mobile ids, plus the original
            // ids, without duplicates. For example, ["A1"] whose account has mobile id "M1" gives
            // A1 and M1.
            List<string> ids = accounts.Select(a => a.id).ToList();
            ids.AddRange(accounts.Where(a => !string.IsNullOrEmpty(a.mobile_id__v)).Select(a => a.mobile_id__v));
            // union with a set of accountIds
            ids = ids.Union(accountIds).Distinct().ToList();
            // Single quotes are doubled, then the ids are joined with "','" so the wrapping
            // ('...') below yields 'A1','M1'.
            string idString = string.Join("','", ids.Select(id => id?.Replace("'", "''")));
            //get Affiliations from or to accounts.
            if (isFromAccount)
            {
                // isFromAccount chooses which side must match the ids. The opposite side must be
                // neither empty nor null.
                dataService.WhereClause =
                    $"{"from_account__v"} IN ('{idString}') " +
                    $"AND {"to_account__v"} != '' " +
                    $"AND {"to_account__v"} IS NOT NULL";

            }
            else
            {
                dataService.WhereClause =
                    $"{"to_account__v"} IN ('{idString}') " +
                    $"AND {"from_account__v"} != '' " +
                    $"AND {"from_account__v"} IS NOT NULL";
            }
            dataService.Execute(true);

            // Results are filtered to MAffiliation, so records of any other type are dropped.
            return dataService.GetSObjects().OfType<MAffiliation>().ToList();
        }

        /// <summary>
        /// Prepare DataService with select fields.
        /// </summary>
        /// <returns>datasource</returns>
        private static IDataService PrepareAffiliationDataService()
        {
            // A fresh data service per call, with a fixed set of standard affiliation fields to
            // select.
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "affiliation__v";
            dataService.SelectFields = new HashSet<string>
            {
                "from_account__v",
                "to_account__v",
                "role__v",
                "influence__v",
                "relationship_strength__v",
                "to_account_name__v",
                "parent__v",
                "to_account_record_type__v",
                "therapeutic_area__v",
                "comments__v",
                "child_affiliation__v"
            };
            // add custom fields
            if (DataAffiliationCustomAttributes?.Count > 0)
            {
                // Cached custom fields are added to the select list; the HashSet ignores names
                // already present.
                dataService.SelectFields.UnionWith(DataAffiliationCustomAttributes.Select(item => item.fieldName));
            }

            return dataService;
        }
        #endregion
    }
}
