/*
 * Maps a bool to Visible or Collapsed, with an optional inversion through the Invert property; the
 * conversion is one-way only.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace MelneDor.HostApp.Presentation.Converters
{
    public class BoolToVisibilityInvertConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null and non-bool values count as false, so they give Collapsed, or Visible when
            // Invert is set.
            bool booleanValue = value is bool bValue && bValue;

            // Example: value true with Invert true gives false, which returns Collapsed.
            if (Invert)
            {
                booleanValue = !booleanValue;
            }

            return booleanValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
