/*
 * Formats a raw field value for display in an Align list, choosing the format from the
 * AlignFieldType named by the converter parameter. Dates and date-times go through
 * LocalizationUtils, numbers get culture-specific grouping, booleans and URLs go through
 * ValueFormatter, and text-like types pass through unchanged. Formatting errors are logged and the
 * raw value is shown instead.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.Sync.Align;
using SeltaVo.Localization;
using System.Globalization;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.View.Converter
{
    public class ValueToViewOnAlignList : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Either argument missing leaves nothing to format, so the binding shows nothing.
            if (value == null || parameter == null)
            {
                return null;
            }

            // The parameter must name an AlignFieldType member; this parse runs before the try
            // block, so its exceptions are not caught here.
            var type = (AlignFieldType)Enum.Parse(typeof(AlignFieldType), parameter.ToString());

            // The app's localization culture is used rather than the binding's language argument,
            // which this method ignores.
            CultureInfo culture = LocalizationUtils.Culture;
            try
            {
                switch (type)
                {
                    case AlignFieldType.Date:
                        // Date and DateTime require a boxed DateTime; any other type throws inside
                        // the try and ends up returned raw.
                        return LocalizationUtils.DateToString((DateTime)value, culture);
                    case AlignFieldType.DateTime:
                        return LocalizationUtils.DatetimeToString((DateTime)value, culture, false);
                    case AlignFieldType.Number:
                    {
                        // The "n" format adds group separators and the culture's default decimals,
                        // so 1234 in an en-US culture shows as "1,234.00".
                        if (value is int)
                        {
                            return ((int)value).ToString("n", culture);
                        }

                        if (value is long)
                        {
                            return ((long)value).ToString("n", culture);
                        }

                        if (value is decimal)
                        {
                            return ((decimal)value).ToString("n", culture);
                        }

                        // String numbers are parsed with invariant rules, so they must use "." as
                        // the decimal mark; "1234.5" shows as "1,234.50" in an en-US culture.
                        if (value is string)
                        {
                            var val = value as string;
                            // An empty string is returned as is rather than passed to
                            // decimal.Parse, where it would throw.
                            if (val == string.Empty)
                            {
                                return val;
                            }

                            return decimal.Parse(val, CultureInfo.InvariantCulture).ToString("n", culture);
                        }

                        // Other numeric types such as double are not formatted and pass through
                        // unchanged.
                        return value;
                    }
                    case AlignFieldType.String:
                    case AlignFieldType.Picklist:
                    case AlignFieldType.Component:
                    case AlignFieldType.Object:
                    {
                        return value;
                    }
                    case AlignFieldType.Boolean:
                        return ValueFormatter.ValueToBoolean(value);
                    case AlignFieldType.URL:
                        return ValueFormatter.ValueToURI(value);
                }
            }
            catch (Exception e)
            {
                // Logs at debug level only and falls through, so the raw value is shown in place
                // of the formatted one.
                Service.Logger.Debug("VMValueToViewConvertor", e.Message);
            }

            // Also reached by any AlignFieldType with no case in the switch above.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
