/*
 * Swaps the save app-bar button's Style on a busy flag: true picks the progress-button style,
 * while false, null or any non-bool value picks the normal save style, both from application
 * resources.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// convert a bool to display progress indicator or the save button
    /// </summary>
    class SaveButtonStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not bool b ||!b)
            {
                return Application.Current.Resources["SaveTortenexAppBarButtonStyle"] as Style;
            }
            return Application.Current.Resources["TortenexAppBarProgressButtonStyle"] as Style;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Converting back returns the value unchanged.
            return value;
        }
    }
    
}
