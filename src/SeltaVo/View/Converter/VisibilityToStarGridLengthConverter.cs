/*
 * Turns a Visibility into a column or row size: Visible gives a star GridLength whose weight comes
 * from the converter parameter, and anything else gives zero pixels.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System.Globalization;

namespace SeltaVo.View.Converter
{
    public sealed class VisibilityToStarGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                // A null value returns the integer 0 rather than a GridLength.
                return 0;
            }

            // The value must be a boxed Visibility; any other type throws on this cast.
            bool isVisible = (Visibility)value == Visibility.Visible;

            double dValue = 0;
            // The weight is parsed with invariant rules, so parameter "2" gives 2* and "1.5" gives
            // 1.5*; a missing or non-numeric parameter gives zero width even when visible.
            if (double.TryParse(parameter as string, NumberStyles.Number, CultureInfo.InvariantCulture, out dValue))
            {
                GridLength g2Value = new GridLength(dValue, GridUnitType.Star);
                return isVisible ? g2Value : new GridLength(0);
            }

            return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
