/*
 * Lets XAML give a ComboBoxItem a binding path as a string attached property. When the string
 * changes, the item's IsEnabled is bound to that path on the item's DataContext. On any element
 * that is not a ComboBoxItem the value is stored but nothing is bound.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml;
using System;

namespace SeltaVo.View.Controls
{
    public class ComboBoxItemBindingHelper
    {
        public static readonly DependencyProperty ComboBoxItemIsEnabledBindingProperty =
                DependencyProperty.RegisterAttached("ComboBoxItemIsEnabledBinding",
                                                    typeof(string),
                                                    typeof(ComboBoxItemBindingHelper),
                                                    new PropertyMetadata(string.Empty, OnComboBoxItemIsEnabledBindingChanged));


        public static string GetComboBoxItemIsEnabledBinding(DependencyObject obj)
        {
            return (string)obj.GetValue(ComboBoxItemIsEnabledBindingProperty);
        }

        public static void SetComboBoxItemIsEnabledBinding(DependencyObject obj, string value)
        {
            obj.SetValue(ComboBoxItemIsEnabledBindingProperty, value);
        }

        private static void OnComboBoxItemIsEnabledBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ComboBoxItem item = sender as ComboBoxItem;
            if (item != null)
            {
                // Convert.ToString turns a null value into an empty string, so PropertyPath always
                // receives a string.
                string bindingPath = Convert.ToString(sender.GetValue(ComboBoxItemIsEnabledBindingProperty));
                Binding binding = new Binding();
                binding.Path = new PropertyPath(bindingPath);
                // The source is taken from DataContext at the moment the path changes. A later
                // DataContext change does not retarget this binding; it is rebuilt only when the
                // path string changes again.
                binding.Source = item.DataContext;
                item.SetBinding(Control.IsEnabledProperty, binding);
            }
        }
    }
}
