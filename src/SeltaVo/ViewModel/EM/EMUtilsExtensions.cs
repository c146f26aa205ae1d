/*
 * Helpers for the events timeline: sorting timeline objects by event dates, building translation
 * maps and the active status list from em_event__v picklists, and reading the excluded team member
 * roles from settings. The translation helpers share loadEMTranslationsEntries, which flattens
 * each field's picklist into EMTranslationsPicklistEntry values tagged with their field name.
 */
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.EM;

public static class EMUtilsExtensions
{
    public static List<IEventsTimelineObject> sortEventsTimelineObjects(this IEnumerable<IEventsTimelineObject> objects, EMTimelineSortType sortType, IMetadataProvider metadata)
    {
        // If Verify does not pass for the start and end time fields of em_event__v, the objects
        // come back as a new list in their input order.
        if (!metadata.Verify(FieldPermission.None, ["start_time__v", "end_time__v"], "em_event__v"))
        {
            return objects.ToList();
        }
        
        var result = objects.ToList();
        var ascending = sortType.IsAscending();
        
        // A descending sort negates each comparison, which also moves empty dates from the front
        // to the end. List.Sort is unstable, so objects with equal dates may change their relative
        // order.
        result.Sort((emEvent1, emEvent2) =>
        {
            var date1 = sortType.ComparisonDate(emEvent1.emEvent);
            var date2 = sortType.ComparisonDate(emEvent2.emEvent);

            var comparison = CompareTimes(date1, date2);
            return ascending ? comparison : -comparison;
        });
        
        return result;
    }

    /// <summary>
    /// Compares dates as strings with string.Compare, so the order follows the text rather than a
    /// parsed date. A null or empty date sorts before any value and equals another empty one: ("",
    /// "x") gives -1, and ("", null) gives 0.
    /// </summary>
    private static int CompareTimes(string date1, string date2)
    {
        if (string.IsNullOrEmpty(date1)) return string.IsNullOrEmpty(date2) ? 0 : -1;
        if (string.IsNullOrEmpty(date2)) return 1;
        return string.Compare(date1, date2);
    }

    public static (Dictionary<string, Dictionary<string, string>> emTranslationsMap, List<(string Value, string Label)> statuses) loadEMTranslations(IMetadataProvider metadata)
    {
        string objectName = "em_event__v";
        var emTranslationsMap = loadEMTranslationsMap(metadata, objectName);
        var emTranslationsActiveStatuses = loadEMTranslationsActiveStatuses(metadata, objectName);
        return (emTranslationsMap, emTranslationsActiveStatuses);
    }

    public static Dictionary<string, Dictionary<string, string>> loadEMTranslationsMap(IMetadataProvider metadata, string objectName)
    {
        var fieldNames = new List<string>
        {
            "em_event_status__v",
            "time_zone__v",
            "program_type__v",
            "event_format__v",
        };
        
        // A field with no picklist adds no entries, so it is missing as a key rather than mapped
        // to an empty dictionary. A repeated value within one field makes the inner ToDictionary
        // throw.
        var entries = fieldNames.SelectMany<string, EMTranslationsPicklistEntry>(fieldName => loadEMTranslationsEntries(metadata, objectName, fieldName)).ToList();
        var resultMap = entries.GroupBy(entry => entry.FieldName)
            .ToDictionary(group => group.Key, group => group.ToDictionary(entry => entry.Value, entry => entry.Label));
        
        return resultMap;
    }

    public static List<(string Value, string Label)> loadEMTranslationsActiveStatuses(IMetadataProvider metadata, string objectName)
    {
        var fieldName = "em_event_status__v";
        // Keeps only active statuses, as value and label pairs in picklist order, for the timeline
        // status filter.
        var entries = loadEMTranslationsEntries(metadata, objectName, fieldName)
            .Where(entry => entry.FieldName == fieldName && entry.Active)
            .Select(entry => (entry.Value, entry.Label))
            .ToList();
        
        return entries;
    }
    
    public struct EMTranslationsPicklistEntry
    {
        public EMTranslationsPicklistEntry(string fieldName, string value, string label, bool active)
        {
            FieldName = fieldName;
            Value = value;
            Label = label;
            Active = active;
        }

        public string FieldName { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
        public bool Active { get; set; }
    }
    
    public static List<EMTranslationsPicklistEntry> loadEMTranslationsEntries(IMetadataProvider metadata, string objectName, string fieldName)
    {
        var picklistEntries = metadata.GetPicklistEntries(objectName, fieldName);
        // A null picklist becomes an empty list, so callers can chain LINQ calls on the result
        // without a null check.
        if (picklistEntries == null)
        {
            return new List<EMTranslationsPicklistEntry>();
        }

        return picklistEntries.Select(entry => new EMTranslationsPicklistEntry(fieldName, entry.Name, entry.Label, entry.Active)).ToList();
    }
    
    /// <summary>
    /// Reads a comma-separated setting, and a missing or empty setting yields an empty array. Split
    /// does not trim, so "a, b" yields "a" and " b".
    /// </summary>
    public static string[] ExcludedTeamMemberRoles()
    {
        var excludedTeamMemberRoles =
            ( TortenexSettings.GetSetting("exclude_team_member_roles__v",
                "events_management_settings__v"));

        if (string.IsNullOrEmpty(excludedTeamMemberRoles))
        {
            return [];
        }
        
        return excludedTeamMemberRoles.Split(',');
    }
}
