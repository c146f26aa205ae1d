/*
 * Shows an element only when the bound value is an MProduct or a subclass of it, and collapses it
 * for null and for every other type.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

using SeltaVo.Model;

namespace SeltaVo.View.Converter
{
    public class EmptyProductToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            else if (value is MProduct)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            // Only one-way bindings can use this converter, because ConvertBack throws.
            throw new NotImplementedException();
        }
    }
}
