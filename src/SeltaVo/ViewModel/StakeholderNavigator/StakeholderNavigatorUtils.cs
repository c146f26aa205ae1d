/*
 * Static helpers for the stakeholder navigator. They rewrite object metadata JSON into the
 * snake-case dictionary shape the navigator reads, and answer permission checks on the affiliation
 * and key stakeholder objects from describe metadata. They also build an account hierarchy as a
 * map from parent id to child id lists: PopulateHierarchy fetches child relationship records per
 * layer, groups each child's parent records with GetChildParentMap, filters them through
 * GetPrimaryParent inside GetLayerHierarchy, and recurses one level deeper, sharing a ref counter
 * capped by MaxNumberAccountsInHierarchy. Other helpers turn accounts and affiliations into plain
 * dictionaries, wrap error messages, and collapse multi-column layouts into one column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Dependency;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.UI;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Services.UI;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using CommonServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Runtime.InteropServices;
using Tortenex.CrmDesktop.Common.Providers;
using Metadata.SeltaVo.Metadata.VaultLayout;

namespace SeltaVo.ViewModel.StakeholderNavigator {
    public static class StakeholderNavigatorUtils {
        // Invalid parameters response
        public static readonly Dictionary<string, object> InvalidParametersResponse = new Dictionary<string, object> {
            {"error", "invalid params"}
        };

        // Maximum number of accounts to show in a hierarchy
        public const int MaxNumberAccountsInHierarchy = 20000;

        // Suffix applied to an account layout name when the account detail is
        // rendered in single-column mode (e.g. on the Stakeholder Navigator popout).
        public const string SingleColumnLayoutSuffix = ":sn-single-column";

        /// <summary>
        /// Camel-case key names as they appear in the incoming metadata; GetSNKeyForVaultKey and
        /// IsArrayWithSingleDict compare normalized incoming keys against these.
        /// </summary>
        private static class ObjectKeys {
            // Keys to convert metadata dict
            public const string ObjectTypes = "objectTypes";
            public const string ChildRelationships = "childRelationships";
            public const string Controls = "controls";
            public const string PersonType = "personType";
            /// <summary>
            /// The value is plural while its SN counterpart is singular, so an incoming
            /// 'typeFields' key becomes 'type_field'.
            /// </summary>
            public const string TypeField = "typeFields";
            /// <summary>
            /// 'field' is renamed to fieldName, while 'fields' has no rename case and keeps its
            /// name; Fields serves only as a parent-key context and in the single-object wrapping
            /// list.
            /// </summary>
            public const string Field = "field";
            public const string Fields = "fields";
            public const string ActivePicklistValues = "activePicklistValues";
            public const string DefaultValue = "defaultValueFormula";
            public const string Name = "name";
            public const string MultiValue = "multivalue";
            public const string LabelPlural = "labelPlural";
            public const string IsRequired = "isRequired";
            public const string RelationDeletionStrategy = "relationshipDeletionStrategy";
            public const string ChildObject = "childObject";
            public const string MaxLength = "maxLength";
            public const string CheckBox = "checkBox";
            public const string MaxValue = "maxValue";
            public const string MinValue = "minValue";
            public const string FormatMask = "formatMask";
            public const string SubType = "subType";
            public const string RelationshipInboundName = "relationshipInboundName";
            public const string RelationshipOutboundName = "relationshipOutboundName";
            public const string RelationshipCriteria = "relationshipCriteria";
            public const string ReferenceTo = "referenceTo";
            public const string RelationshipType = "relationshipType";
            public const string RelationshipName = "relationshipName";
            public const string SourceField = "sourceField";
            public const string SourceObject = "sourceObject";
            public const string ControllingField = "controllingField";
        }

        /// <summary>
        /// Target key names the navigator reads; most are snake case, but FieldName stays camel
        /// case and ActivePicklistValues maps to the short 'values'.
        /// </summary>
        private static class SNKeys {
            public const string ObjectTypes = "object_types";
            public const string InboundRelationships = "inbound_relationships";
            public const string ObjectControls = "object_controls";
            public const string PersonType = "person_type";
            public const string TypeField = "type_field";
            public const string FieldName = "fieldName";
            public const string ActivePicklistValues = "values";
            public const string DefaultValue = "default_value";
            public const string Label = "label";
            public const string MultiValue = "multi_value";
            public const string LabelPlural = "label_plural";
            public const string Required = "required";
            public const string DeletionStrategy = "deletion_strategy";
            public const string ObjectName = "object_name";
            public const string MaxLength = "max_length";
            public const string CheckBox = "checkbox";
            public const string MaxValue = "max_value";
            public const string MinValue = "min_value";
            public const string FormatMask = "format_mask";
            public const string SubType = "subtype";
            public const string RelationshipInboundName = "relationship_inbound_name";
            public const string RelationshipOutboundName = "relationship_outbound_name";
            public const string RelationshipCriteria = "relationship_criteria";
            public const string ReferenceTo = "reference_to";
            public const string RelationshipType = "relationship_type";
            public const string RelationshipName = "relationship_name";
            public const string SourceField = "source_field";
            public const string SourceObject = "source_object";
            public const string ControllingField = "controlling_field";
        }

        /// <summary>
        /// Convert stakeholder navigator formatted dict/json string
        /// Converting camel case keys to snake case (objectTypes -> object_types)
        /// </summary>
        /// <returns>dict with object metadata</returns>
        public static Dictionary<string, object> ConvertToSNDict(string metadataJSON) {
            // Null or empty input yields null, the same result as unparsable JSON, so callers need
            // only one null check.
            if (string.IsNullOrEmpty(metadataJSON)) {
                return null;
            }

            try {
                // Nested objects and arrays come back as JObject and JArray values, which is what
                // RecursivelyReplaceKeysInDict branches on; a JSON root that isn't an object
                // throws and lands in the catch.
                var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(metadataJSON);
                // A literal JSON null deserializes to null and falls through to the final return.
                if (dict != null) {
                    return RecursivelyReplaceKeysInDict(dict, string.Empty);
                }
            } catch (Exception e) {
                // Only the exception message is logged; the caller receives null and no exception
                // escapes.
                Logger.Error("Error converting object Metadata: ", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Maps one incoming key to its SN name, using parentKey for three keys whose rename
        /// depends on context: 'name' becomes 'label' only inside objectTypes, 'childObject'
        /// becomes 'object_name' only inside childRelationships, and 'defaultValueFormula' becomes
        /// 'default_value' only inside fields. In other contexts, and for any unlisted key, the key
        /// comes back unchanged. Example: under parent 'objectTypes', 'name' gives 'label'; under
        /// parent 'fields', 'name' stays 'name'.
        /// </summary>
        private static string GetSNKeyForVaultKey(string key, string parentKey = "") {
            return key switch {
                ObjectKeys.ObjectTypes => SNKeys.ObjectTypes,
                ObjectKeys.ChildRelationships => SNKeys.InboundRelationships,
                ObjectKeys.Controls => SNKeys.ObjectControls,
                ObjectKeys.TypeField => SNKeys.TypeField,
                ObjectKeys.PersonType => SNKeys.PersonType,
                ObjectKeys.Field => SNKeys.FieldName,
                ObjectKeys.ActivePicklistValues => SNKeys.ActivePicklistValues,
                ObjectKeys.IsRequired => SNKeys.Required,
                ObjectKeys.RelationDeletionStrategy => SNKeys.DeletionStrategy,
                ObjectKeys.ChildObject => parentKey == ObjectKeys.ChildRelationships ? SNKeys.ObjectName : ObjectKeys.ChildObject,
                ObjectKeys.DefaultValue => parentKey == ObjectKeys.Fields ? SNKeys.DefaultValue : ObjectKeys.DefaultValue,
                ObjectKeys.MultiValue => SNKeys.MultiValue,
                ObjectKeys.LabelPlural => SNKeys.LabelPlural,
                ObjectKeys.Name => parentKey == ObjectKeys.ObjectTypes ? SNKeys.Label : ObjectKeys.Name,
                ObjectKeys.MaxLength => SNKeys.MaxLength,
                ObjectKeys.CheckBox => SNKeys.CheckBox,
                ObjectKeys.MaxValue => SNKeys.MaxValue,
                ObjectKeys.MinValue => SNKeys.MinValue,
                ObjectKeys.FormatMask => SNKeys.FormatMask,
                ObjectKeys.SubType => SNKeys.SubType,
                ObjectKeys.RelationshipInboundName => SNKeys.RelationshipInboundName,
                ObjectKeys.RelationshipOutboundName => SNKeys.RelationshipOutboundName,
                ObjectKeys.RelationshipCriteria => SNKeys.RelationshipCriteria,
                ObjectKeys.ReferenceTo => SNKeys.ReferenceTo,
                ObjectKeys.RelationshipType => SNKeys.RelationshipType,
                ObjectKeys.RelationshipName => SNKeys.RelationshipName,
                ObjectKeys.SourceField => SNKeys.SourceField,
                ObjectKeys.SourceObject => SNKeys.SourceObject,
                ObjectKeys.ControllingField => SNKeys.ControllingField,
                _ => key
            };
        }

        /// <summary>
        /// Resolved from the service locator on each access rather than cached, so every check
        /// below asks the currently registered provider; HasDeleteAffSecurity resolves it several
        /// times in one call.
        /// </summary>
        private static IMetadataProvider MetadataProvider {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        /// <summary>
        /// Builds a new dictionary rather than editing the input. parentKey is the key under which
        /// dict sits and is passed to GetSNKeyForVaultKey for every entry so context-dependent
        /// renames work; each child object or array gets its own incoming key as its parent.
        /// </summary>
        private static Dictionary<string, object> RecursivelyReplaceKeysInDict(
            Dictionary<string, object> dict, 
            string parentKey) {
            var newDict = new Dictionary<string, object>();

            foreach (var entry in dict) {
                // Both keys get a lowercase first letter before lookup, matching the camel-case
                // constants in ObjectKeys. If two incoming keys map to the same new key, the entry
                // enumerated later overwrites the earlier one.
                var newKey = GetSNKeyForVaultKey(entry.Key.FirstCharToLowerCase(), parentKey.FirstCharToLowerCase());
                var value = entry.Value;

                // Object
                if (value is JObject obj) {
                    // ToObject on a JObject yields a dictionary whose nested values are again
                    // JObject or JArray, so the recursion continues through every level.
                    var objectValue = RecursivelyReplaceKeysInDict(
                        obj.ToObject<Dictionary<string, object>>(),
                        entry.Key.FirstCharToLowerCase());
                    // The check uses the incoming key, lowercased at the first letter, so it
                    // matches the listed incoming names.
                    if (IsArrayWithSingleDict(entry.Key.FirstCharToLowerCase())) {
                        // Wrapping a lone object into a one-item list lets readers treat these
                        // keys as lists either way; e.g. objectTypes holding the object {name:
                        // 'A'} becomes object_types holding the list [{label: 'A'}].
                        newDict[newKey] = new List<object> { objectValue };
                        continue;
                    }

                    newDict[newKey] = objectValue;
                    continue;
                }

                // Array
                if (value is JArray array) {
                    // Arrays are rebuilt item by item with this key as parent, so objects inside
                    // an objectTypes array still have 'name' renamed to 'label'.
                    var arrayValue = array.ToObject<List<object>>();
                    newDict[newKey] = RecursivelyFixArrays(arrayValue, entry.Key.FirstCharToLowerCase());
                    continue;
                }

                // Boolean string fix
                if (value is string isBoolean && bool.TryParse(isBoolean, out var boolResult)) {
                    // bool.TryParse accepts 'true' and 'false' in any letter case, so such strings
                    // become real booleans; other strings are kept as they are.
                    newDict[newKey] = boolResult;
                    continue;
                }

                // Numbers, native booleans and nulls pass through as the deserializer produced
                // them.
                newDict[newKey] = value;
            }

            return newDict;
        }

        /// <summary>
        /// Items share the array's key as parent, and nested arrays keep that same parent key, so
        /// every depth of a list under 'objectTypes' is renamed in objectTypes context.
        /// </summary>
        private static List<object> RecursivelyFixArrays(List<object> array, string parentKey) {
            var newArray = new List<object>();

            foreach (var item in array) {
                if (item is JObject jObject) {
                    var dictValue = jObject.ToObject<Dictionary<string, object>>();
                    newArray.Add(RecursivelyReplaceKeysInDict(dictValue, parentKey));
                    continue;
                }

                if (item is JArray jsonArray) {
                    var arrayValue = jsonArray.ToObject<List<object>>();
                    newArray.Add(RecursivelyFixArrays(arrayValue, parentKey));
                    continue;
                }

                // Scalars are added unchanged, including strings such as 'true'; the boolean
                // conversion applies only to dictionary values.
                newArray.Add(item);
            }
            
            return newArray;
        }

        /// <summary>
        /// Keys whose single object value is wrapped into an array
        /// </summary>
        private static bool IsArrayWithSingleDict(string key) {
            // Compared against the normalized incoming key, not the renamed one, so 'fields',
            // 'objectTypes' and 'childRelationships' match here even though two of them are
            // renamed in the output.
            var keysWithSingleValue = new[]
            {
                ObjectKeys.Fields,
                ObjectKeys.ObjectTypes,
                ObjectKeys.ChildRelationships
            };
            return keysWithSingleValue.Contains(key);
        }
        
        /// <summary>
        /// Verifies the user has read and create permissions
        /// to the affiliation__v object and its required fields
        /// </summary>
        public static bool HasProperAffSecurity() {
            // Object
            var desObj = MetadataProvider.GetDescribeObjectResult("affiliation__v", null);
            // A missing describe result counts as no access.
            if (desObj == null) {
                return false;
            }

            // Fields
            if (desObj.Fields.Any(f => f.Name == "id") && desObj.Fields.Any(f => f.Name == "from_account__v")) {
                // Access holds only when id, from_account__v and to_account__v all appear in the
                // describe's field list; names are compared case-sensitively.
                return desObj.Fields.Any(f => f.Name == "to_account__v");
            }

            return false;
        }

        
        /// <summary>
        /// Verifies the user has the required security for deleting affiliations
        /// </summary>
        public static bool HasDeleteAffSecurity() {
            // Delete access builds on the basic affiliation check, so the three required fields
            // must also be present.
            if (!HasProperAffSecurity()) {
                return false;
            }

            var desObj = MetadataProvider.GetDescribeObjectResult("affiliation__v", null);
            // Both the Deletable and the Editable flag must be set on the describe.
            if (desObj == null || !desObj.Deletable || !desObj.Editable) {
                return false;
            }

            // The describe is fetched again here; the check passes only when a field named exactly
            // destroy__v is listed.
            var field = MetadataProvider.GetDescribeObjectResult("affiliation__v", null)?.Fields
                .FirstOrDefault(f => f.Name == "destroy__v");
            return field != null;
        }

        /// <summary>
        /// Requires read permission on key_stakeholder__v, a describe result, and both the
        /// key_stakeholder__v and account_plan__v fields in it; the add, edit and delete checks all
        /// start from this one.
        /// </summary>
        public static bool HasKeyStakeholderReadSecurity() {
            if (!MetadataProvider.HasReadPermission("key_stakeholder__v")) {
                return false;
            }

            // Describe object
            var desObj = MetadataProvider.GetDescribeObjectResult("key_stakeholder__v", null);
            if (desObj == null) {
                return false;
            }

            // Fields
            if (desObj.Fields.Any(f => f.Name == "key_stakeholder__v")) {
                return desObj.Fields.Any(f => f.Name == "account_plan__v");
            }

            return false;
        }

        public static bool HasKeyStakeholderAddSecurity() {
            // Add access also needs create permission on the object and update-or-create rights on
            // both reference fields, checked in HasKeyStakeholderRefFieldFls.
            return HasKeyStakeholderReadSecurity() &&
                   MetadataProvider.CanCreate("key_stakeholder__v", true) &&
                   HasKeyStakeholderRefFieldFls();
        }

        public static bool HasKeyStakeholderEditSecurity() {
            return HasKeyStakeholderReadSecurity() &&
                   MetadataProvider.CanUpdate("key_stakeholder__v", true);
        }

        public static bool HasKeyStakeholderDeleteSecurity() {
            return HasKeyStakeholderReadSecurity() &&
                   MetadataProvider.CanDelete("key_stakeholder__v");
        }

        public static bool HasAddToTerritoryEnabled() {
            // Enabled only when the setting reads exactly '1'; any other returned value counts as
            // off.
            return TortenexSettings.GetSetting(
                "enable_global_account_search__v",
                "global_account_search_settings__v") == "1";
        }

        /// <summary>
        /// Picks one parent relationship for an account. Without a list it queries the account's
        /// relationship records itself; with a list it filters that list to records whose child is
        /// accountId, so an empty or unrelated list returns null without querying. A record whose
        /// primary__v is 'Yes' wins; otherwise the parent whose display name sorts first, ignoring
        /// case, is chosen. Example: parents 'beta' and 'Alpha' with no primary give 'Alpha'.
        /// </summary>
        public static MChildAccount GetPrimaryParent(string accountId, List<MChildAccount> parentsToSearch = null) {
            var parents = parentsToSearch == null
                ? MChildAccount.GetChildAccounts(new List<string> { accountId }, true)
                : parentsToSearch.Where(p => p.child_account__v == accountId).ToList();

            // The first matching record wins if several are marked primary; the comparison is
            // case-sensitive, so 'yes' does not count.
            var primaryParent = parents.FirstOrDefault(r => r.primary__v == "Yes");
            if (primaryParent != null) {
                return primaryParent;
            }
            
            // The sort key is the parent account's formatted name when that account is visible,
            // and otherwise the parent_name__v stored on the relationship, so hidden parents are
            // still ordered by name.
            var orderedParents = parents.OrderBy(r => r.IsParentAccountVisible() ? r.ParentAccount.formatted_name__v : r.parent_name__v, StringComparer.OrdinalIgnoreCase);
            return orderedParents.FirstOrDefault();
        }
        /// <summary>
        /// Called recursively to populate the hierarchy from the root account(s) down to
        /// the leaf child accounts
        /// </summary>
        public static Dictionary<string, object> PopulateHierarchy(Dictionary<string, object> hierarchy, List<string> currentAccountIds, int depth, int maxDepth, ref int numAccounts) {
            // Recursion stops once depth passes maxDepth, so every depth from the starting value
            // through maxDepth is expanded; e.g. starting at 0 with maxDepth 2 queries three
            // layers of children.
            if (depth > maxDepth) {
                return hierarchy;
            }

            // A shallow copy: the input dictionary is left unchanged, but the child id lists are
            // shared between the copy and the input.
            Dictionary<string, object> modifiedHierarchy = new Dictionary<string, object>(hierarchy);
            // GetLayerHierarchy files each returned record under its parent_account__v, so these
            // records are treated as relationships in which the current ids are the parents.
            var childAccounts = MChildAccount.GetChildAccounts(currentAccountIds, false);

            if (childAccounts != null && childAccounts.Any()) {
                // All parent relationships of the found children are gathered in one query, so
                // GetLayerHierarchy can decide each child's primary parent without querying once
                // per child.
                var childParentMap = GetChildParentMap(childAccounts);
                // numAccounts is incremented for each child placed in this layer and carries over
                // to later layers and recursive calls.
                var childHierarchy = GetLayerHierarchy(childAccounts, childParentMap, ref numAccounts);
                
                // Add child hierarchy to the result
                MergeDictionariesKeepCurrent(modifiedHierarchy, childHierarchy);

                // Recursively populate the hierarchy for each child account
                foreach (var accountId in currentAccountIds) {
                    // The shared counter is checked before each branch, so once 20000 children
                    // have been added no further layers are queried, while the results already
                    // gathered are kept.
                    if (numAccounts >= MaxNumberAccountsInHierarchy) {
                        break;
                    }
                 
                    // Children are looked up in this layer's map, not in the merged result, so an
                    // account that already had an entry in the incoming hierarchy still has its
                    // fresh children expanded even though the merge kept its old list.
                    if (childHierarchy.TryGetValue(accountId, out var childList)) {
                        if (childList is List<string> childIds) {
                            // The nested call starts from the current merged map and returns a
                            // superset of it; the merge below then adds only keys that are still
                            // new.
                            var nestedResult = PopulateHierarchy(modifiedHierarchy, childIds, depth + 1, maxDepth, ref numAccounts);
                            
                            // Merge nested results into the result
                            MergeDictionariesKeepCurrent(modifiedHierarchy, nestedResult);
                        }
                    }
                }
            }

            return modifiedHierarchy;
        }

        private static bool HasKeyStakeholderRefFieldFls() {
            // True only when both reference fields on key_stakeholder__v are updatable or
            // creatable for the user.
            return MetadataProvider.IsFieldUpdateOrCreatable(
                "key_stakeholder__v",
                "key_stakeholder__v") && MetadataProvider.IsFieldUpdateOrCreatable(
                "key_stakeholder__v",
                "account_plan__v");
        }

        /// <summary>
        /// Adds each entry of the second dictionary only if its key is absent, so values already
        /// present win and lists under the same key are not combined; e.g. existing 'P' to [A] and
        /// incoming 'P' to [B] leaves 'P' to [A].
        /// </summary>
        private static void MergeDictionariesKeepCurrent(
            Dictionary<string, object> modifiedHierarchy, 
            Dictionary<string, object> childHierarchy) {
            foreach (var keyValuePair in childHierarchy) {
                modifiedHierarchy.TryAdd(keyValuePair.Key, keyValuePair.Value);
            }
        }

        /// <summary>
        /// Returns a dictionary of child account -> parent account
        /// </summary>
        private static Dictionary<string, object> GetChildParentMap(List<MChildAccount> childAccounts) {
            // Null child ids are dropped before the query, which uses the same form
            // GetPrimaryParent uses when it gets no list; the records are grouped by
            // child_account__v below.
            var relatedAccounts = MChildAccount.GetChildAccounts(childAccounts.Select(c => c.child_account__v).Where(id => id != null).ToList(), true);

            var childParentMap = new Dictionary<string, object>();
            foreach (var childRelationship in relatedAccounts) {
                var childId = childRelationship.child_account__v;
                // Records without a child id can't be keyed and are skipped.
                if (string.IsNullOrEmpty(childId)) {
                    continue;
                }

                // A new list is started when the child has no entry yet; writing it back on every
                // pass stores new lists and leaves existing ones in place. Values are typed
                // object, hence the type test.
                if (!childParentMap.TryGetValue(childId, out var existing) || existing is not List<MChildAccount> parentList) {
                    parentList = new List<MChildAccount>();
                }

                parentList.Add(childRelationship);
                childParentMap[childId] = parentList;
            }

            return childParentMap;
        }

        /// <summary>
        /// Returns a dictionary of parent account id -> child account ids
        /// </summary>
        private static Dictionary<string, object> GetLayerHierarchy(List<MChildAccount> childAccounts, Dictionary<string, object> childParentMap, ref int numAccounts) {
            // Maps each parent id to its children's ids in this layer, stored as List<string>
            // under object values so the hierarchy dictionary can be returned as is.
            var childRelationshipHierarchy = new Dictionary<string, object>();
            // Caches the person-type test per record type, so each distinct record type is checked
            // once per layer.
            var isPersonTypeCache = new Dictionary<string, bool?>();

            foreach (var childRelationship in childAccounts) {
                var child = numAccounts;
                // numAccounts counts children across all layers and calls; once it reaches the
                // cap, the rest of this layer is dropped.
                if (child >= MaxNumberAccountsInHierarchy) {
                    break;
                }

                var childId = childRelationship.child_account__v;
                var parentId = childRelationship.parent_account__v;

                // Relationships missing either end can't be placed in the map and are skipped
                // without counting.
                if (string.IsNullOrEmpty(childId) || string.IsNullOrEmpty(parentId)) {
                    continue;
                }

                // A null record type becomes an empty string because a Dictionary key can't be
                // null.
                var childRecordType = childRelationship.child_record_type__v ?? string.Empty;
                if (!isPersonTypeCache.TryGetValue(childRecordType, out var isPerson)) {
                    isPerson = AccountUtils.isPersonType(childRecordType);
                    isPersonTypeCache[childRecordType] = isPerson;
                }

                // A child without an entry gives null, and GetPrimaryParent then queries that
                // child's parents itself.
                var parentList = childParentMap.TryGetValue(childId, out var cachedParentList)
                    ? cachedParentList as List<MChildAccount>
                    : null;

                // Non-person account (i.e. HCP) are only included under one primary parent account. If the relationship is
                // not among the list of valid parents then skip it.
                if (isPerson != true) {
                    // Example: a non-person child with parents P1 (primary__v 'Yes') and P2
                    // appears only under P1; with no primary, it appears under the parent whose
                    // name sorts first. Person-type children are added under every parent.
                    if (childRelationship.id != GetPrimaryParent(childId, parentList)?.id) {
                        continue;
                    }
                }

                if (!childRelationshipHierarchy.TryGetValue(parentId, out var childListValue) || childListValue is not List<string> childList) {
                    childList = new List<string>();
                }

                childList.Add(childId);
                childRelationshipHierarchy[parentId] = childList;
                // Only children actually placed in the map count toward the cap.
                numAccounts++;
            }

            return childRelationshipHierarchy;
        }

        /// <summary>
        /// Maps each account object type id to its object type; a later type with the same id
        /// replaces an earlier one, and a null list from the provider gives an empty map. The cast
        /// throws if a returned type is not an MObjectType.
        /// </summary>
        public static Dictionary<string, MObjectType> GetAccountRecordTypeMap() {
            var recordTypeMap = new Dictionary<string, MObjectType>();
            var objectTypes = MetadataProvider.GetObjectTypes("account__v");
            if (objectTypes == null) {
                return recordTypeMap;
            }

            foreach (var objectType in objectTypes) {
                recordTypeMap[objectType.id] = (MObjectType)objectType;
            }

            return recordTypeMap;
        }

        public static Dictionary<string, object> GetRecordTypeDetails(MObjectType recordType) {
            // A null record type gives an empty dictionary rather than null, so callers can always
            // put it under 'recordType'.
            if (recordType == null) {
                return new Dictionary<string, object>();
            }

            // A null Api_Name__v becomes an empty string; the other values are copied as they are.
            return new Dictionary<string, object> {
                ["DeveloperName"] = recordType.Api_Name__v ?? string.Empty,
                ["IsPersonType"] = recordType.Person_Type__v,
                ["Name"] = recordType.name__v,
                ["Id"] = recordType.id
            };
        }

        /// <summary>
        /// Builds the dictionary the navigator reads for an in-territory account: id, parentId as
        /// given, the user's territory names for the account, record type details and one
        /// value/display pair per requested field. isInTerritory is always true here, unlike in
        /// GetSpoofedAccount.
        /// </summary>
        public static Dictionary<string, object> ConvertAccountToDict(MAccount account, string parentId, List<string> accountFields, string batchIdParentId, Dictionary<string, MObjectType> accountRecordTypeMap) {
            var territoryNames = RepoTerritory.GetAccountTerritoriesForUser(account.id, true)
                .Select(t => t.Name)
                .ToList();

            // A null object type becomes an empty string because TryGetValue throws on a null key;
            // an id not in the map leaves recordType null, which GetRecordTypeDetails turns into
            // an empty dictionary.
            var recordTypeId = account.object_type__v ?? string.Empty;
            MObjectType recordType = null;
            if (accountRecordTypeMap.TryGetValue(recordTypeId, out var mappedRecordType)) {
                recordType = mappedRecordType;
            }

            return new Dictionary<string, object> {
                ["id"] = account.id,
                ["parentId"] = parentId,
                ["territories"] = territoryNames,
                ["isInTerritory"] = true,
                ["recordType"] = GetRecordTypeDetails(recordType),
                ["fields"] = GetAccountFieldsDict(account, accountFields)
            };
        }

        public static Dictionary<string, object> GetAccountFieldsDict(MAccount account, List<string> accountFields) {
            var fieldsDict = new Dictionary<string, object>();
            // Describe fields are indexed by name ignoring case, so requested names match
            // regardless of letter case; without a describe the map is empty and every field's
            // display value is an empty string.
            var fieldsByName = MetadataProvider
                .GetDescribeObjectResult("account__v", null)?
                .Fields?
                .ToDictionary(f => f.Name, StringComparer.OrdinalIgnoreCase)
                ?? new Dictionary<string, Field>();
            foreach (var fieldName in accountFields) {
                fieldsByName.TryGetValue(fieldName, out var field);

                // The raw value is kept alongside the formatted one, so the navigator receives
                // both.
                var fieldValue = account.GetValue(fieldName);
                object displayValue = GetFormattedDisplayValue(fieldValue, account, field);
                fieldsDict[fieldName] = GetFieldValueDict(fieldValue, displayValue);
            }

            return fieldsDict;
        }

        /// <summary>
        /// Returns a field value formatted for display
        /// If no field or value is specified it will return an empty string
        /// </summary>
        public static object GetFormattedDisplayValue(object fldValue, MAccount account, Field field) {
            // A null field or a null value gives an empty string.
            if (field is null || fldValue is null) {
                return string.Empty;
            }

            // Gets the name of the record of the id
            if (field.Type == FieldType.Lookup) {
                var displayString = string.Empty;

                // Looks up reference
                if (fldValue is not string id || string.IsNullOrWhiteSpace(field.Name) ) {
                    // A lookup value must be a string id and the field must have a name; otherwise
                    // an empty string is returned.
                    return displayString;
                }
                
                // Loads the referenced record by the field's target object and the id; if no
                // record comes back, the result is an empty string.
                var obj = DataServiceUtils.GetObjectFromId(field.ReferenceTo, id);
                return obj?.DisplayName ?? displayString;
            }
            
            // Yes or no if the value is true or false
            if (field.Type == FieldType.Boolean) {
                // Integer 1 means true and any other integer false; bools pass through, and other
                // value types fall through to the general formatter.
                if (fldValue is int intBool) {
                    return intBool == 1;
                }
                
                if (fldValue is bool bolBool) {
                    return bolBool;
                }
            }

            // Formats with a fresh culture built from the current UI culture's name.
            return ValueFormatter.ValueToDisplayString(fldValue, field, new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentUICulture.Name), false);
        }
        
        /// <summary>
        /// Every field in the navigator payload has this shape: the raw value and the value to
        /// show.
        /// </summary>
        public static Dictionary<string, object> GetFieldValueDict(object value, object displayValue) {
            return new Dictionary<string, object> {
                ["displayValue"] = displayValue,
                ["value"] = value
            };
        }

        /// <summary>
        /// Builds an account entry only from data stored on the affiliation's target side, without
        /// loading the account. The to-account id, record type and name must all be non-empty;
        /// otherwise an empty dictionary is returned.
        /// </summary>
        public static Dictionary<string, object> GetSpoofedAccount(MAffiliation affiliation, Dictionary<string, MObjectType> accountRecordTypeMap)
        {
            var accountId = affiliation.to_account__v;
            var accountRecordType = affiliation.to_account_record_type__v;
            var accountName = affiliation.to_account_name__v;
            if (string.IsNullOrEmpty(accountId) || string.IsNullOrEmpty(accountRecordType) || string.IsNullOrEmpty(accountName)) {
                return new Dictionary<string, object>();
            }
            
            // The identifier is read by name and falls back to an empty string when it is absent
            // or not a string.
            var accountIdentifier = affiliation.GetValue("to_account_identifier__v") as string ?? string.Empty;
            // Only the name and identifier fields are filled, each using the same text as value
            // and display value.
            var fieldsDict = new Dictionary<string, object> {
                ["formatted_name__v"] = GetFieldValueDict(accountName, accountName),
                ["account_identifier__v"] = GetFieldValueDict(accountIdentifier, accountIdentifier),
            };

            // An unknown record type leaves recordType null, which gives an empty recordType
            // dictionary.
            accountRecordTypeMap.TryGetValue(accountRecordType, out var recordType);
            var recordTypeDict = GetRecordTypeDetails(recordType);

            return new Dictionary<string, object>
            {
                ["id"] = accountId,
                ["recordType"] = recordTypeDict,
                ["isInTerritory"] = false, // Spoofed accounts aren't in territory
                ["parentId"] = null, // Spoofed accounts don't have a parent
                ["territories"] = new List<string>(), // Spoofed accounts don't have territories
                ["fields"] = fieldsDict
            };
        }

        /// <summary>
        /// Wraps one message in a fixed nested shape: errors[0].body.message is always 'Error', and
        /// errors[0].body.output.errors[0].message carries errorMessage, with an empty fieldErrors
        /// map beside it.
        /// </summary>
        public static Dictionary<string, object> CreateErrorResponse(string errorMessage) {
            return new Dictionary<string, object> {
                { "errors", new List<Dictionary<string, object>>() {
                    new Dictionary<string, object>() {
                        {"body", new Dictionary<string, object>{
                            { "message", "Error" },
                            { "output", new Dictionary<string, object> {
                                { "errors", new List<Dictionary<string, object>> {
                                    new Dictionary<string, object> {
                                        { "message", errorMessage }
                                    }
                                }},
                                { "fieldErrors", new Dictionary<string, List<Dictionary<string, object>>>() }
                            }}
                        }}
                    }
                }}
            };
        }

        // ------------------------------------------------------------------
        // Single-column layout helpers
        // ------------------------------------------------------------------

        /// <summary>
        /// Returns a copy of the specified describe layout where every paired
        /// (multi-column) section has been collapsed into a single column.
        /// Items are laid out row-first so the left→right flow is preserved when
        /// rendered at one column: e.g. a two-column section [A, B, C, D, E]
        /// becomes [A, D, B, E, C]. Sections with one column already are returned as-is.
        /// </summary>
        public static DescribeLayout CollapseLayoutToSingleColumn(DescribeLayout layout) {
            // A null layout gives null.
            if (layout == null) {
                return null;
            }

            // Actions and Rules are the same instances as in the source layout, not copies; only
            // the sections are rebuilt, and the suffixed name keeps the single-column layout
            // distinct from its source.
            return new DescribeLayout {
                Name = layout.Name + SingleColumnLayoutSuffix,
                Actions = layout.Actions,
                Rules = layout.Rules,
                Sections = layout.Sections.Select(CollapseSection).ToArray()
            };
        }

        private static DescribeLayoutSection CollapseSection(DescribeLayoutSection section) {
            // Non-detail sections, and detail sections already at one column, are returned as the
            // same instance.
            if (section is not DescribeLayoutDetailSection detail || detail.Columns <= 1) {
                return section;
            }

            // Besides the reordered items, only Type, Title, Name and InitialIndex are carried
            // over.
            return new DescribeLayoutDetailSection {
                Columns = 1,
                Items = ToRowFirst(detail.Items, detail.Columns),
                Type = detail.Type,
                Title = detail.Title,
                Name = detail.Name,
                InitialIndex = detail.InitialIndex
            };
        }

        private static DescribeLayoutItem[] ToRowFirst(DescribeLayoutItem[] items, int columns) {
            var count = items.Length;
            // With one column or at most one item there is nothing to reorder, so the same array
            // is returned.
            if (columns <= 1 || count <= 1) {
                return items;
            }

            // The row count is the item count divided by the column count, rounded up; e.g. 7
            // items in 3 columns give 3 rows.
            var rows = (count + columns - 1) / columns;
            var ordered = new List<DescribeLayoutItem>(count);

            for (var row = 0; row < rows; row++) {
                for (var col = 0; col < columns; col++) {
                    // Items are read as if stored column by column: e.g. 7 items over 3 columns
                    // come out in the order 0, 3, 6, 1, 4, 2, 5, with indexes 7 and 8 skipped
                    // because they lie past the end.
                    var index = col * rows + row;
                    if (index < count) {
                        ordered.Add(items[index]);
                    }
                }
            }

            return ordered.ToArray();
        }
    }
}
