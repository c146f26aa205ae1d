/*
 * Passes a bound flag through as an enabled state, unless the converter parameter forces it off.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public sealed class BooleanToEnabledParameterOverrideConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A parameter of "True" in any casing sets the override. A missing or unparseable
            // parameter leaves overrideBool false.
            bool.TryParse((string)parameter, out var overrideBool);

            if (overrideBool)
            {
                return false;
            }

            // Without the override, only a boxed true gives true.
            return value is bool && (bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
