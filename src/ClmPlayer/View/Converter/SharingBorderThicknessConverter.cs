using ClmPlayer.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using MelneDor.Common.Applications.Models.Events;
using Windows.UI;

namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// Converter for the thickness of the grid
    /// </summary>
    public class SharingBorderThicknessConverter : IValueConverter
    {
        /// <summary>
        /// Thickness of the grid based on the SharingControlVisible
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>the Thickness</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // Only a boxed true gives a thickness of 4. False, null and non-bool values give 0.
            return (value is bool && (bool)value) ? new Thickness(4) : new Thickness(0);
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>An empty Thickness</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return new Thickness(0);
        }
    }

    /// <summary>
    /// Converter for the color of the Sharing grid
    /// </summary>
    public class SharingBorderColorConverter : IValueConverter
    {
        /// <summary>
        /// Color of the Sharing Grid on SharingControlVisible
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>the SolidColorBrush</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // True gives the first color. False, null and non-bool values give the second.
            return (value is bool && (bool)value) ? new SolidColorBrush((Color)XamlBindingHelper.ConvertValue(typeof(Color), "#FFCC00")) : new SolidColorBrush((Color)XamlBindingHelper.ConvertValue(typeof(Color), "#7ED321"));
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

    /// <summary>
    /// Converter for the grid column based on the SharingControl visibility
    /// </summary>
    public class SharingBorderGridColumn : IValueConverter
    {
        /// <summary>
        /// Grid column based on the SharingControlVisible
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Column</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // True puts the element in column 0. Anything else, including non-bool values, puts it
            // in column 2.
            return (value is bool && (bool)value) ? 0 : 2;
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Column 0</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return 0;
        }
    }

    /// <summary>
    /// Converter for the grid row
    /// </summary>
    public class SharingBorderGridRow : IValueConverter
    {
        /// <summary>
        /// Row of the grid
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Row</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // The value must be a ClmPlayerWindowState, or the cast throws. Flyout uses row 0 and
            // every other state uses row 1.
            return (ClmPlayerWindowState)value != ClmPlayerWindowState.Flyout ? 1 : 0;
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Row 1</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return 1;
        }
    }

    /// <summary>
    /// Converter for the grid row span
    /// </summary>
    public class SharingBorderGridRowSpan : IValueConverter
    {
        /// <summary>
        /// Row span of the grid
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Row span</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // Used with SharingBorderGridRow: Flyout spans two rows from row 0, and other states
            // span one row at row 1.
            return (ClmPlayerWindowState)value == ClmPlayerWindowState.Flyout ? 2 : 1;
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Row span 1</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return 1;
        }
    }
}
