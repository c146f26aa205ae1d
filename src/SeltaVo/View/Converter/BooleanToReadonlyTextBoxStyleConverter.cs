/*
 * Picks a TextBox style from a read-only flag, with both styles looked up in application
 * resources.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    public class BooleanToReadonlyTextBoxStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // True gives TortenexValueTextBoxStyle and anything else gives TortenexTextBox. The as
            // cast gives null if a resource is not a Style.
            return value is bool readonlyBool && readonlyBool
                ? Application.Current.Resources["TortenexValueTextBoxStyle"] as Style
                : Application.Current.Resources["TortenexTextBox"] as Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
