/*
 * Shortens a bound value's text to a maximum length given by the converter parameter and appends
 * "..." when anything was cut. Conversion is one-way only.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public sealed class StringTruncateConverter : IValueConverter
    {
        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            string culture)
        {
            // A null source shows as an empty string rather than as null.
            if (value == null)
            {
                return String.Empty;
            }

            // With no parameter or a non-numeric one there is no limit, so the original object
            // comes back unconverted, not its string form.
            if (parameter == null)
            {
                return value;
            }
            
            int parameterInt;
            if (!Int32.TryParse(parameter.ToString(), out parameterInt))
            {
                return value;
            }

            string retVal = value.ToString();
            // Example: parameter "5" and "Hello world" (11 characters) give "Hello...", while "Hi"
            // comes back unchanged.
            if (retVal.Length > parameterInt)
            {
                retVal = retVal.Substring(0, parameterInt) + "...";
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            throw new NotImplementedException();
        }
    }
}
