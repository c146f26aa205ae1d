/*
 * Formats strings for display in one of two modes chosen by ParameterAsFormat, and passes values
 * back unchanged.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public class StringFormatConverter : IValueConverter
    {
        /// <summary>
        /// Boolean value to indicate if parameter should be used as format
        /// instead of final value
        /// </summary>
        public bool ParameterAsFormat { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // In this mode the bound value is the format and the parameter fills its {0}: value
            // "Total: {0}" with parameter "5" gives "Total: 5". A malformed format throws a
            // FormatException.
            if (!ParameterAsFormat)
            {
                string stringValue = value as string;
                string stringFormat = parameter as string;

                if (stringValue == null)
                    return null;
                if (stringFormat == null)
                    return stringValue;
                
                return string.Format(stringValue, stringFormat);
            }
            else
            {
                // Here the parameter is the format and the value fills {0}: parameter "Qty: {0}"
                // with value 7 gives "Qty: 7".
                if (value == null)
                    return null;
                if (parameter == null)
                    return value;

                return string.Format((string)parameter, value);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
