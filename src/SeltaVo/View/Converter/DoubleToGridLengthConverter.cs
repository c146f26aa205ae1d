using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// This will convert a double to a GridLength.  If used as a parameter in a AlternatingGrid style, it will convert a 
    /// GridLength to a double.  This will be usually paired with a GridSplitter that can resize the row heights of the AlternatingGrid_Detail_ComponentTemplate.
    /// </summary>
    public class DoubleToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Only a boxed double is accepted; the value becomes a star weight, e.g. 2.0 is two
            // stars.
            return new GridLength((double)value, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Only the number is returned and the unit is dropped, so a splitter resize keeps the
            // bound double in step.
            return ((GridLength)value).Value;
        }
    }

    /// <summary>
    /// This will convert a double to a GridLength in Pixels.  If used as a parameter in a AlternatingGrid style, it will convert a 
    /// GridLength to a double.  This will be usually paired with a GridSplitter that can resize the row heights of the AlternatingGrid_Detail_ComponentTemplate.
    /// </summary>
    public class DoubleToGridLengthInPixelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Non-double values give zero pixels, which hides the row or column.
            return new GridLength(value is double ? (double)value : 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // The value must be a GridLength, otherwise the cast throws.
            return ((GridLength)value).Value;
        }
    }

    /// <summary>
    /// This will convert a GridLength to a Visibility based on its value.  If greater than zero, visible is returned,
    /// otherwise collapsed is returned.
    /// </summary>
    public class GridLengthToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Any positive size shows the element, whatever its unit; Auto has value 1 here and so
            // counts as visible.
            return (value is GridLength && ((GridLength)value).Value > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // This returns a double, not a Visibility, and throws when the value is not a
            // GridLength.
            return ((GridLength)value).Value;
        }
    }
}
