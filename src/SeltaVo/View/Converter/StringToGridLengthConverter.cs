/*
 * Returns a grid length as text: the parameter string when both the bound value and the parameter
 * are non-blank strings, otherwise "0".
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public sealed class StringToGridLengthConverter : IValueConverter
    {
        private const string zeroGridLength = "0";

        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (value is not string stringValue
                || parameter is not string parameterValue
                || string.IsNullOrWhiteSpace(stringValue)
                || string.IsNullOrWhiteSpace(parameterValue))
            {
                return zeroGridLength;
            }

            // For example, value "Notes" with parameter "Auto" returns "Auto", while value "  "
            // returns "0".
            return parameterValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            return null;
        }
    }
}
