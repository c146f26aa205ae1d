using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// Converter for adding a colon to a string. Typically used to format MD header-detail labels/
    /// </summary>
    public class AddColonToStringConverter : IValueConverter
    {
        /// <summary>
        /// Add colon to string
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>the string with a colon (:) added to the end if applicable</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // "Name" becomes "Name:" and an empty string becomes ":". Null and non-string values
            // pass through unchanged.
            return value is string stringValue ? stringValue + ":" : value;
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>A transparent brush</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        }
    }
}
