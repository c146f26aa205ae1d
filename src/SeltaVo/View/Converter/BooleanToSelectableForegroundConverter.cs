/*
 * Chooses between two configurable brushes from a loosely typed truth value, with an optional
 * Invert parameter.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// It derives from DependencyObject so that TrueBrush and FalseBrush can be dependency
    /// properties set or bound in XAML.
    /// </summary>
    public class BooleanToSelectableForegroundConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// When not set, TrueBrush is black.
        /// </summary>
        public static readonly DependencyProperty TrueBrushProperty = DependencyProperty.Register("TrueBrush", typeof(Brush), typeof(BooleanToSelectableForegroundConverter), new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public Brush TrueBrush
        {
            get { return (Brush)GetValue(TrueBrushProperty); }
            set { SetValue(TrueBrushProperty, value); }
        }

        /// <summary>
        /// When not set, FalseBrush is gray.
        /// </summary>
        public static readonly DependencyProperty FalseBrushProperty = DependencyProperty.Register("FalseBrush", typeof(Brush), typeof(BooleanToSelectableForegroundConverter), new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

        public Brush FalseBrush
        {
            get { return (Brush)GetValue(FalseBrushProperty); }
            set { SetValue(FalseBrushProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool realValue;
            // A truth value is taken from a bool, from a string that parses as true in any casing,
            // or from a nonzero int. Anything else, including null, counts as false.
            if (value is bool)
            {
                realValue = (bool)value;
            }
            else if (value is string v)
            {
                realValue = bool.TryParse(v, out var parsedBool) && parsedBool;
            }
            else
            {
                realValue = value is int && (int)value != 0;
            }

            // The parameter "Invert" in any casing flips the result. For example, an int 0 with
            // "invert" gives TrueBrush.
            if (parameter is string pString && pString.Equals("Invert", StringComparison.OrdinalIgnoreCase))
            {
                realValue = !realValue;
            }

            return realValue ? TrueBrush : FalseBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
