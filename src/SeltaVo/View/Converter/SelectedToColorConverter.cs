/*
 * Picks a brush from application resources based on an integer count: "ColorV" for values above
 * zero and "ColorD" otherwise.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Changes the color of the image based on the selected value
    /// </summary>
    public class SelectedToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {

            if (value == null)
            {
                return Microsoft.UI.Xaml.Application.Current.Resources["ColorD"] as SolidColorBrush;

            }

            // Only a boxed int passes this cast; a long, double or numeric string gives null here
            // and so gets "ColorD".
            int? val = value as int?;

            if (!val.HasValue)
            {
                return Microsoft.UI.Xaml.Application.Current.Resources["ColorD"] as SolidColorBrush;
            }

            // For example, 3 selects "ColorV", while 0 or -1 selects "ColorD".
            if (val.Value > 0)
            {
                return Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as SolidColorBrush;
            }

            return Microsoft.UI.Xaml.Application.Current.Resources["ColorD"] as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Converting back returns the value unchanged.
            return value;
        }
    }
}
