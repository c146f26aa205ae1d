/*
 * Converts a bound value to decimal where possible and otherwise passes it through unchanged,
 * applying the same rules when converting and converting back.
 */
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.Localization;

namespace SeltaVo.View.Converter
{
    public class ObjectToDecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            switch (value)
            {
                case int _:
                case long _:
                    return System.Convert.ToDecimal(value);
                // Strings are parsed with the LocalizationUtils culture rather than the binding's
                // language argument, so decimal separators follow that culture.
                case string stringValue when decimal.TryParse(stringValue, LocalizationUtils.Culture, out decimal convertedValue):
                    return convertedValue;
                default:
                    // Unparsable strings and every other type, including double and decimal, come
                    // back unchanged.
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            switch (value)
            {
                case int _:
                case long _:
                    return System.Convert.ToDecimal(value);
                case string stringValue when decimal.TryParse(stringValue, LocalizationUtils.Culture, out decimal convertedValue):
                    return convertedValue;
                default:
                    return value;
            }
        }
    }
}
