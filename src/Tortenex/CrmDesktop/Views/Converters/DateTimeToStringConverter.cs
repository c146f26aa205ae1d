/*
 * Formats a DateTime for display through LocalizationUtils, choosing date, time or both from the
 * DateTimeEntryMode. That mode is carried in a DateTimeToStringConverterParameteres passed as the
 * ConverterParameter. The parameter object is immutable, and in date-and-time mode it also decides
 * whether a time zone name is appended.
 */
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.Localization;

namespace Tortenex.CrmDesktop.Views.Converters;

public class DateTimeToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Falls back to the value's own ToString, or an empty string for null, when the value is
        // not a DateTime or the parameter is not the parameters object, such as a plain string
        // written in XAML.
        if(value is not DateTime date || parameter is not DateTimeToStringConverterParameteres parameteres)
        {
            return value?.ToString() ?? string.Empty;
        }

        switch (parameteres.DateTimeEntryMode)
        {
            case DateTimeEntryMode.DateOnly:
                return LocalizationUtils.DateToString(date, "d");
            case DateTimeEntryMode.TimeOnly:
                return LocalizationUtils.TimeToString(date);
            case DateTimeEntryMode.DateAndTime:
                string dateString = LocalizationUtils.DateToString(date, "g");

                // Both the caller's flag and the global LocalizationUtils check must be true; the
                // result is then the date string followed by ", " and the zone's short name.
                if (parameteres.ShowTimeZone && LocalizationUtils.ShouldDisplayTimeZone())
                {
                    dateString += $", {LocalizationUtils.TimeZoneShortName(date)}";
                }

                return dateString;
            default:
                // Entry modes other than the three handled give an empty string.
                return string.Empty;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}

public class DateTimeToStringConverterParameteres
{
    public DateTimeToStringConverterParameteres(DateTimeEntryMode dateTimeEntryMode, bool showTimeZone)
    {
        DateTimeEntryMode = dateTimeEntryMode;
        ShowTimeZone = showTimeZone;
    }

    public DateTimeEntryMode DateTimeEntryMode { get; }

    public bool ShowTimeZone { get; }
}
