/*
 * Swaps a button's Style on a busy flag: true selects the progress-button style and anything else
 * selects the normal new-button style, both looked up from application resources.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// convert a bool to display progress indicator or the new button
    /// </summary>
    class RLNewButtonStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null and non-bool values count as false.
            if (value is not bool b || !b)
            {
                return Application.Current.Resources["NewButtonStyle"] as Style;
            }
            return Application.Current.Resources["TortenexRelatedListProgressButtonStyle"] as Style;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
    
}
