/*
 * Chooses a brush that signals an error state: a new red brush when the bound flag is true,
 * otherwise the app's "LineGrey" resource.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;


namespace SeltaVo.View.Converter
{
    public sealed class PasswordErrorRedColorConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string culture)
        {
            if (value is bool b && b)
            {
                return new SolidColorBrush(Colors.Red);
            }
            // Null, false and non-bool values all take this branch; the result is null if that
            // resource is not a SolidColorBrush.
            return Application.Current.Resources["LineGrey"] as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string culture)
        {
            return null;
        }
    }
}
