/*
 * Picks a brush from the application resources: the "ColorG" brush when the bound value is boolean
 * true, the "Black" brush otherwise.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    public sealed class SyncBooleanToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // False, null and any non-boolean value all take the "Black" branch.
            if ( value is bool && (bool)value )
            {
                return Application.Current.Resources["ColorG"] as SolidColorBrush;
            }
            else
            {
                return Application.Current.Resources["Black"] as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Writing back yields null, so a two-way binding gets no boolean from this converter.
            return null;
        }
    }
}
