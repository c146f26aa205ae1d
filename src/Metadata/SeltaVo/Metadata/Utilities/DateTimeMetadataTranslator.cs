using System.Globalization;
using Tortenex.CrmDesktop.Common.Features;

namespace Metadata.SeltaVo.Metadata.Utilities;

/// <summary>
/// Time and date picklist values are stored with platform-agnostic
/// suffixes in Vault, but require specific suffixes when stored in a mobile database.
/// This class is intended to handle specific suffix substitutions when converting between
/// these environments.
/// </summary>
public static class DateTimeMetadataTranslator
{
    /// <summary>
    /// h is the hour from 1 to 12 with no leading zero. The underscores and "v" are literal, so
    /// 6:00 AM formats as "6_00_AM__v".
    /// </summary>
    private const string TimePicklistEntryFormat = "%h_mm_tt__v";

    /// <summary>
    /// Converts the values stored for day of the week picklists in Vault to the values Tortenex CRM uses.
    /// E.g. Monday -> monday__v
    /// </summary>
    public static string ConvertDayOfWeekToPicklistEntry(DayOfWeek dayOfWeek)
    {
        // Saturday becomes "saturday__v".
        return dayOfWeek.ToString().ToLower() + "__v";
    }
    
    /// <summary>
    /// Converts the values stored for time picklists in Vault to the values Tortenex CRM uses.
    /// E.g. 6_00_AM -> 6_00_am__v
    /// </summary>
    public static string ConvertTimeToPicklistEntry(DateTime dateTime)
    {
        // The designator comes from the invariant culture. Lowercasing turns "6_00_AM__v" into
        // "6_00_am__v".
        return dateTime.ToString(TimePicklistEntryFormat, CultureInfo.InvariantCulture).ToLowerInvariant();
    }

    /// <summary>
    /// Converts the values used in mobile to corresponding value in Vault.
    /// E.g. monday__v -> Monday
    /// </summary>
    /// <returns>
    /// Returns false if string casting failure for incorrect values.
    /// </returns>
    public static bool TryConvertPicklistEntryToDayOfWeek(string dayOfWeekEntry, out DayOfWeek result)
    {
        // The shortest accepted entry is one character longer than "__v", which is 4 characters.
        if (dayOfWeekEntry.IsNothing(true) || dayOfWeekEntry.Length < "__v".Length + 1)
        {
            result = default;
            return false;
        }
        // Every "__v" in the string is removed, and the day name is matched ignoring case, so
        // "MONDAY__v" gives Monday.
        if (!Enum.TryParse(dayOfWeekEntry.Replace("__v", ""), true, out DayOfWeek parsedValue))
        {
            result = default;
            return false;
        }
        result = parsedValue;
        return true;
    }

    /// <summary>
    /// Converts the values used in mobile to corresponding value in Vault.
    /// E.g. 12_00_am__c -> 12:00:00AM
    /// </summary>
    /// <returns>
    /// Returns false if string casting failure for incorrect values.
    /// </returns>
    public static bool TryConvertPicklistEntryToTime(string timeEntry, out DateTime result)
    {
        // The "__c" suffix is rewritten to "__v" first, because the format only matches "__v".
        timeEntry = ConvertToStandardVaultSuffix(timeEntry);
        
        // The AM/PM designator is matched ignoring case, so the lowercased entries parse. The date
        // part is today's date, and the Kind is Local.
        if (DateTime.TryParseExact(timeEntry, TimePicklistEntryFormat, CultureInfo.InvariantCulture,  DateTimeStyles.AssumeLocal, out DateTime parsedValue))
        {
            result = parsedValue;
            return true;
        }
        result = default;
        return false;
    }

    /// <summary>
    /// Only a trailing "__c" is replaced, and the match is case-sensitive. For example,
    /// "12_00_am__c" becomes "12_00_am__v". Null, empty strings and other suffixes are returned
    /// unchanged.
    /// </summary>
    public static string ConvertToStandardVaultSuffix(string fieldName)
    {
        if (!string.IsNullOrEmpty(fieldName) && fieldName.EndsWith("__c"))
        {
            string fieldNameWithoutLegacySuffix = fieldName;
            return $"{fieldNameWithoutLegacySuffix[..^("__c".Length)]}__v";
        }
        return fieldName;
    }
}
