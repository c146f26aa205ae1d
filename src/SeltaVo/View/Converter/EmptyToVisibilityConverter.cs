/*
 * Two converters decide visibility from whether a bound value is empty. EmptyToVisibilityConverter
 * shows non-empty values, and InvertedEmptyToVisibilityConverter shows empty ones. Empty means
 * null, a null or empty string, a Viewbox with no Child, or an ICollection whose Count is zero,
 * tested in that order. In both converters a value of any other type collapses the element, and
 * ConvertBack throws, so only one-way bindings work.
 */
using System;
using System.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public class EmptyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // Only zero length counts as empty, so a whitespace-only string keeps the element
            // visible.
            if (value is string || value is string)
            {
                string sValue = value as string;
                return string.IsNullOrEmpty(sValue) ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (value is Viewbox)
            {
                Viewbox vValue = value as Viewbox;
                return vValue.Child == null ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (value is ICollection)
            {
                // Arrays and List<T> implement the non-generic ICollection and are judged by
                // Count; an IEnumerable that is not an ICollection falls through to Collapsed.
                ICollection cValue = value as ICollection;
                return cValue.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Reverses the outcome for null, strings, Viewbox and ICollection: empty shows the element and
    /// content collapses it.
    /// </summary>
    public class InvertedEmptyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (value == null)
            {
                return Visibility.Visible;
            }

            if (value is string || value is string)
            {
                string sValue = value as string;
                return string.IsNullOrEmpty(sValue) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is Viewbox)
            {
                Viewbox vValue = value as Viewbox;
                return vValue.Child == null ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is ICollection)
            {
                ICollection cValue = value as ICollection;
                return cValue.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }

            // Unrecognized types collapse here too, the same result the non-inverted converter
            // gives them.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            throw new NotImplementedException();
        }
    }
}
