namespace MelneDor.HostApp.Presentation.Views
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Data;

    /// <summary>
    /// Converts selected count to visibility for filter clear button
    /// </summary>
    public class SelectedCountToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts selected count to visibility
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // Null counts as zero; any non-null value that is not a boxed int throws
            // InvalidCastException. Example: 3 gives Visible, 0 gives Collapsed.
            int count = value != null ? (int)value : 0;
            // Negative counts also collapse the button.
            return count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the value unchanged
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            // Passes the Visibility value back untouched; it is not turned into a count.
            return value;
        }
    }
}
