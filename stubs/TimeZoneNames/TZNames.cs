// Stand-in for TimeZoneNames (package TimeZoneNames, not served): TZNames.GetAbbreviationsForTimeZone, the
// abbreviations of a time zone's standard and daylight time. The abbreviations come from the tz database through the
// served NodaTime package; it has no per-language names, so the language key does not change them, and a zone whose
// tz database entry has no letter abbreviation (only an offset such as "+03") gives null, as a missing name does.
using NodaTime;

namespace TimeZoneNames
{
    public class TimeZoneValues
    {
        public string Standard { get; set; }

        public string Daylight { get; set; }
    }

    public static class TZNames
    {
        public static TimeZoneValues GetAbbreviationsForTimeZone(string timeZoneId, string languageKey)
        {
            var zone = FindZone(timeZoneId);
            var values = new TimeZoneValues();
            if (zone == null)
            {
                return values;
            }

            var year = DateTime.UtcNow.Year;
            var start = Instant.FromUtc(year, 1, 1, 0, 0);
            var end = Instant.FromUtc(year + 1, 1, 1, 0, 0);
            foreach (var interval in zone.GetZoneIntervals(start, end))
            {
                var name = IsAbbreviation(interval.Name) ? interval.Name : null;
                if (interval.Savings == Offset.Zero)
                {
                    values.Standard ??= name;
                }
                else
                {
                    values.Daylight ??= name;
                }
            }
            return values;
        }

        private static DateTimeZone FindZone(string timeZoneId)
        {
            var tzdb = DateTimeZoneProviders.Tzdb;
            var id = timeZoneId;
            if (tzdb.GetZoneOrNull(id) == null && TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZoneId, out var ianaId))
            {
                id = ianaId;
            }
            return tzdb.GetZoneOrNull(id);
        }

        private static bool IsAbbreviation(string name)
        {
            return !string.IsNullOrEmpty(name) && char.IsLetter(name[0]);
        }
    }
}
