/*
 * Formats a double as a whole-number percentage for a tooltip.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public class ThumbToolTipToPercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is double v)
            {
                // P0 multiplies by 100 and rounds in the current culture, so 0.456 becomes 46% in
                // en-US; the language argument is ignored.
                return v.ToString("P0");
            }
            // Non-double values pass through unchanged, as they do in ConvertBack.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
