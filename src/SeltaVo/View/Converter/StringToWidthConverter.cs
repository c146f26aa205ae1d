/*
 * Gives a width based on whether a value has text. Null, or a value whose string form is empty,
 * yields "0"; otherwise the converter parameter string is returned as the width. Converting back
 * is not supported.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public sealed class StringToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (value == null)
            {
                return "0";
            }

           // Any object is judged by its ToString text, so a number such as 0 counts as present
           // and returns the parameter.
           bool con =  !string.IsNullOrEmpty(value.ToString());
            // A parameter that is not a string becomes null, so present text then returns null.
            string param = parameter as string;

            if (!con)
            {
                return "0";
            }

            return param;


        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            throw new NotSupportedException();
        }
    }
}
