/*
 * Generic converter that keeps its output for true and its output for false in two dependency
 * properties, so XAML can set or bind them. The catalog subclasses fix T to Brush, double,
 * GridLength, string, Style and Thickness. Convert picks one of the two stored values from the
 * source, and ConvertBack compares the target against TrueValue.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Runtime.CompilerServices;

namespace Tortenex.CrmDesktop.Views.Converters.Catalog
{
    public class ConfigurableBooleanToValueConverter<T> : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Registered with null metadata, so no default value or change callback is supplied.
        /// </summary>
        public static readonly DependencyProperty TrueValueProperty =
            DependencyProperty.Register(
                nameof(TrueValue),
                typeof(T),
                typeof(ConfigurableBooleanToValueConverter<T>),
                null);

        public static readonly DependencyProperty FalseValueProperty =
            DependencyProperty.Register(
                nameof(FalseValue),
                typeof(T),
                typeof(ConfigurableBooleanToValueConverter<T>),
                null);

        public T TrueValue
        {
            get => (T)GetValue(TrueValueProperty);
            set => SetValue(TrueValueProperty, value);
        }

        public T FalseValue
        {
            get => (T)GetValue(FalseValueProperty);
            set => SetValue(FalseValueProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null, false and any non-Boolean value all select FalseValue.
            var isTrue = value is bool boolValue && boolValue;
            return isTrue
                ? TrueValue
                : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Uses the target's own Equals, so a null target, FalseValue or any unmatched value
            // all give false.
            return value?.Equals(TrueValue) == true;
        }
    }
}
