/*
 * Binding converter that shows a clear button only while the bound string has text: a non-empty
 * string maps to Visible, and null or empty maps to Collapsed. Converting back always returns
 * Collapsed, whatever the input.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Tortenex.CrmDesktop.Views.Controls.Labels
{
    public class LabelValueToClearButtonVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null || string.IsNullOrEmpty((string)value))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return Visibility.Collapsed;
        }
    }
}
