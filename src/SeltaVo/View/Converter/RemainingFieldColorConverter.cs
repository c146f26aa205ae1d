using System;
using System.Globalization;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The text colour of an order line's remaining quantity: red once it is below zero (more was
    /// ordered than remains); otherwise no value, so the text keeps its style's colour.
    /// </summary>
    public sealed class RemainingFieldColorConverter : IValueConverter
    {
        // The red the page fields use for a value in error (TortenexPageField.BrushRed).
        private static Brush _brushRed;

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value != null && decimal.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal remaining) && remaining < 0)
            {
                return _brushRed ??= new SolidColorBrush(Colors.Red);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
