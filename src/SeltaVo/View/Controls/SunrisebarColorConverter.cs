/*
 * Ignores the bound value and returns the application resource "StandardSunrise" cast to Brush, or
 * null when that resource is not a Brush.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using Windows.UI;

namespace SeltaVo.View.Controls {
    public partial class SunriseBarColorConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, string language) {
            return Application.Current.Resources["StandardSunrise"] as Brush;
        }

        /// <summary>
        /// Binding back is not supported, so only one-way bindings can use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language) {
            throw new NotSupportedException();
        }
    }
}
