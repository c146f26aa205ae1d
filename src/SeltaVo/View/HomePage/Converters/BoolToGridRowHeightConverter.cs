/*
 * Turns a bool into a grid row height: true gives 1*, so the row takes the remaining space, and
 * false gives a zero-pixel row that hides its content. ConvertBack throws.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.HomePage.Converters
{
    public class BoolToGridRowHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (bool)value ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
