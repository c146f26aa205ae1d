/*
 * Shows an element only when the bound value's text is non-empty, with a boolean reverse mapping.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    public class NullOrEmptyStringToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            else if (String.IsNullOrEmpty(value.ToString()))
            {
                // Only an empty ToString result hides the element, so a whitespace-only string
                // such as " " stays visible.
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Gives true only for Collapsed.
            return ((value is Visibility visibility) && visibility == Visibility.Collapsed);
        }
    }
}
