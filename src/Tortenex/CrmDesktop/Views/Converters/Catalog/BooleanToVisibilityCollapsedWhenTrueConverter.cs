/*
 * Maps true to Collapsed, and anything else, including null or a non-Boolean, to Visible.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public sealed class BooleanToVisibilityCollapsedWhenTrueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
            => value is bool booleanValue && booleanValue
                ? Visibility.Collapsed
                : Visibility.Visible;

        /// <summary>
        /// Only Collapsed converts back to true; Visible or any other value gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
            => value is Visibility visibilityValue && visibilityValue == Visibility.Collapsed;
    }
}
