using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

using Tortenex.CrmDesktop.ViewModels.Features;

namespace MelneDor.HostApp.Presentation.Views
{
    /// <summary>
    /// Converter to set whether the Table/List button is checked based on the current 
    /// <see cref="DataViewMode"/> and the <see cref="DataViewMode"/> from the button's CommandParameter.
    /// </summary>
    public class DataViewModeToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="DataViewMode"/> to a Boolean value.
        /// </summary>
        /// <param name="value">The object produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property (unused).</param>
        /// <param name="parameter">The <see cref="DataViewMode"/> to compare against.</param>
        /// <param name="language">The language of the conversion (unused).</param>
        /// <returns><c>true</c> if they match, <c>false</c> otherwise.</returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The cast throws if the bound value is null or not a DataViewMode. Unlike the
            // visibility converter, a null parameter throws a NullReferenceException here.
            var mode = (DataViewMode)value;
            // The comparison uses the string names, so the CommandParameter can be written in XAML
            // as plain text such as the enum member name. A parameter whose text differs in case
            // or spelling never matches.
            return (parameter.ToString() == mode.ToString());
        }

        /// <summary>
        /// Convert from a Boolean value to a <see cref="DataViewMode"/>. This isn't used.
        /// </summary>
        /// <param name="value">The object that is produced by the target.</param>
        /// <param name="targetType">The target type (unused).</param>
        /// <param name="parameter">The converter parameter to use (unused).</param>
        /// <param name="language">The language of the conversion (unused).</param>
        /// <returns>Returns <paramref name="value"/> unchanged.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Returning the value unchanged only suits one-way bindings. A two-way binding would
            // push a bool back to the source.
            return value;
        }
    }

    /// <summary>
    /// Converter to set the visibility of a button based on the current <see cref="DataViewMode"/>.
    /// </summary>
    public class DataViewModeToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a <see cref="DataViewMode"/> to a <see cref="Visibility"/>.
        /// </summary>
        /// <param name="value">The object produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property (unused).</param>
        /// <param name="parameter">The <see cref="DataViewMode"/> to compare against.</param>
        /// <param name="language">The language of the conversion (unused).</param>
        /// <returns>If the <paramref name="parameter"/> and <paramref name="value"/> match, returns <see cref="Visibility.Visible"/>, otherwise, returns <see cref="Visibility.Collapsed"/>.</returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var mode = (DataViewMode)value;
            // A null parameter gives Collapsed, so a button without a parameter stays hidden
            // instead of throwing.
            return (parameter != null && parameter.ToString() == mode.ToString()) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Convert from a Boolean value to a <see cref="Visibility"/>. This isn't used.
        /// </summary>
        /// <param name="value">The object that is produced by the target.</param>
        /// <param name="targetType">The target type (unused).</param>
        /// <param name="parameter">The converter parameter to use (unused).</param>
        /// <param name="language">The language of the conversion (unused).</param>
        /// <returns>Returns <paramref name="value"/> unchanged.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }

      /// <summary>
      /// Chooses the filter icon resource. The value is read as "filter set", and the parameter as
      /// "disabled", so each of the four resource keys covers one pair of those flags.
      /// </summary>
      public class FilterButtonImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var disabled = false;
            // Only the exact lowercase strings "true" and "false" set the disabled flag. Any other
            // parameter, "True" included, leaves it false, so the enabled icons are shown.
            if (parameter != null)
            {
                if (parameter.ToString() == "true")
                {
                    disabled = true;
                }
                else if (parameter.ToString() == "false")
                {
                    disabled = false;
                }
            }

            // A null value counts as no filter set. A non-null value that is not a bool throws an
            // InvalidCastException here.
            if (value != null && (bool)value)
            {
                // if the filter is modified, show the filter with checkmark
                return disabled ? Application.Current.Resources["DisabledFilterModifiedIcon"] : Application.Current.Resources["FilterModifiedIcon"];
            }
            // Otherwise show just the filter icon
            return disabled ? Application.Current.Resources["DisabledFilterIcon"] : Application.Current.Resources["FilterIcon"];
        }

        /// <summary>
        /// The icon cannot be mapped back to a flag, so this only suits one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
