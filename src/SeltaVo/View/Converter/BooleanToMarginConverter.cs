/*
 * Applies a margin taken from the converter parameter when the bound flag is true. Otherwise the
 * margin is zero.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public class BooleanToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // With no parameter, the margin is zero whatever the flag is.
            if (parameter is null)
            {
                return new Thickness(0.0D);
            }

            // The parameter must list left, top, right and bottom, for example "4,0,4,0".
            string[] strArray = parameter.ToString().Split(',');
            if (strArray.Length != 4)
            {
                // Any other count throws, even when the flag is false.
                throw new InvalidOperationException("Expecting 4 values for margin");
            }

            // A part that does not parse is left at 0. For example, "4,x,4,0" gives top 0.
            double.TryParse(strArray[0], out var left);
            double.TryParse(strArray[1], out var top);
            double.TryParse(strArray[2], out var right);
            double.TryParse(strArray[3], out var bottom);

            // Null or non-bool input counts as false and gives a zero margin.
            return value is bool && (bool)value ? new Thickness(left, top, right, bottom) : new Thickness(0.0D);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
