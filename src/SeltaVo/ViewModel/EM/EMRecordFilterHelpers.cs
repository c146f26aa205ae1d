using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM
{
    internal static class EMRecordFilterHelpers
    {
        // Build a group of filter items from a standard picklist field (used in most event object filtering strategies)
        public static ManageSheetFilterItem[] BuildFilterGroup(IMetadataProvider metadata, string objectType, string field, IReadOnlyList<SObject> records, Func<string, string>? getLabel = null)
        {
            // Without field permission the group is empty, so no group is shown and the predicate
            // matches everything for this field.
            if (!metadata.Verify(FieldPermission.None, [field], objectType))
            {
                return [];
            }
            getLabel ??= v => metadata.GetPicklistLabel(v, objectType, field) ?? v;

            // Only non-empty string values appear, each once; e.g. values "A", "", "A", "B" give
            // two items, sorted by label.
            return records
                .Select(r => r.GetValue(field)).OfType<string>().Where(v => v.Length > 0).Distinct()
                // use rawValue as the parameter to create filter item
                .Select(v => new ManageSheetFilterItem(getLabel(v), v))
                .OrderBy(f => f.Name)
                .ToArray();
        }

        // Build a filter group for the boolean fields (used for meal_opt_in__v field)
        public static EMBooleanFilterItem[] BuildMealGroup(IMetadataProvider metadata, string objectType, string field)
        {
            if (!metadata.Verify(FieldPermission.None, [field], objectType))
            {
                return [];
            }

            // Both options are always offered, independent of which values the records hold.
            return [new(EMMessageManager.MealOptInMessage, true),
                    new(EMMessageManager.MealOptOutMessage, false)];
        }

        // Wrap filter items into named group
        public static EMRecordFilterGroup? BuildGroup(IMetadataProvider metadata, string objectType, string field, IEMRecordFilter[] items)
        {
            // Returning null lets BuildGroups drop the group entirely.
            if (items.Length == 0)
            {
                return null;
            }
            var label = metadata.GetFieldDefn(objectType, field, true)?.Label ?? field;
            return new EMRecordFilterGroup(label, items);
        }

        // Is record matches the filter condition
        // If no condition is selected, all records are matched
        public static bool MatchesFilter(SObject sobject, string field, HashSet<string> selected) => selected.Count == 0 || selected.Contains(sobject.GetValue(field) as string ?? string.Empty);

        // MatchesFilter for boolean value filters
        public static bool MatchesMeal(SObject sobject, string field, HashSet<bool> selected) => selected.Count == 0 || (sobject.GetValue(field) is bool value && selected.Contains(value));

        // Collect selected value set from a group of filter items.
        public static HashSet<string> SelectedValues(this ManageSheetFilterItem[] items) => new(
            items.Where(f => f.IsSelected).Select(f => f.Value));

        // Collect selected value set from a boolean filter items group
        public static HashSet<bool> SelectedValues(this EMBooleanFilterItem[] items) => new(
            items.Where(f => f.IsSelected).Select(f => f.MatchValue));

        // After rebuilding a filter group, check if each filter item is in the current selection set and update its value
        public static void RestoreSelection(this ManageSheetFilterItem[] items, HashSet<string> selected)
        {
            foreach (var item in items)
            {
                // Values no longer present in the records simply drop out of the selection.
                item.IsSelected = selected.Contains(item.Value);
            }
        }

        // RestoreSelection for boolean items filter groups
        public static void RestoreSelection(this EMBooleanFilterItem[] items, HashSet<bool> selected)
        {
            foreach (var item in items)
            {
                item.IsSelected = selected.Contains(item.MatchValue);
            }
        }
    }
}
