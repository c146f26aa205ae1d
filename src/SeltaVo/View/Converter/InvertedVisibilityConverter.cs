using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Returns a visibility value with the opposite value of the one assigned
    /// </summary>
    public class InvertedVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Only Collapsed turns into Visible; Visible, and any non-Visibility input, give
        /// Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is Visibility)
            {
                return (Visibility)value == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
