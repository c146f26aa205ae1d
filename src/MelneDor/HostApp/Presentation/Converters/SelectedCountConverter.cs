/*
 * Formats a count as a "+N" label with a floor of 2; null gives an empty string, and ConvertBack
 * returns its input unchanged.
 */
using Microsoft.UI.Xaml.Data;

namespace MelneDor.HostApp.Presentation.Converters
{
    public class SelectedCountConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // The unboxing cast throws if value is anything other than a boxed int.
            var valueCount = (int)value;
            //Always show minimum "+2" to ensure Layout 
            if (valueCount < 2)
            {
                valueCount = 2;
            }

            // Examples: 0 gives "+2", and 5 gives "+5".
            return $"+{valueCount}";
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
