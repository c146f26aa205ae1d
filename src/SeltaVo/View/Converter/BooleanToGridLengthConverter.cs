/*
 * Turns a bound boolean into a grid row or column size: true opens the track and false or null
 * shrinks it to zero. Converting back is not supported.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public sealed class BooleanToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (value == null)
            {
                return new GridLength(0);
            }

            bool con = (bool)(value);
            
            // A double parameter sets a fixed size, so true with 40.0 gives 40 pixels. A string
            // from markup such as "40" is not a double, so true then takes one star of the
            // remaining space.
            if (parameter is double param)
            {
                return con ? new GridLength(param, GridUnitType.Pixel) : new GridLength(0);
            }
            else
            {
                return con ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            throw new NotSupportedException();
        }
    }
}
