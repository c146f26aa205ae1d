/*
 * Maps a boolean to a width for layout. True passes the converter parameter string through
 * unchanged, and false gives the string "0". Converting back is not supported.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public sealed class BooleanToWidthConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (value == null)
            {
                return 0;
            }

            bool con = (bool)(value);
            // A parameter that is not a string becomes null, so a true value then returns null.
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
