/*
 * Picks a background brush from an int for XAML bindings: even values get white, odd values the
 * application resource ColorC. Conversion back is not supported.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace SeltaVo.ViewModel.Suggestions
{
     class AlternateBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The value must be a boxed int, or the cast throws.
            if (((int)value % 2) == 0)
            {
                return new SolidColorBrush(Colors.White);
            } else
            {
                return Microsoft.UI.Xaml.Application.Current.Resources["ColorC"] as Brush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
