using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// Converts a Signature Method Option Enabled Status to a TextColor
    /// Bind this converter to the Enabled status
    /// e.g. "{Binding Enabled, Converter={StaticResource SignatureMethodOptionTextColorConverter}}"
    /// </summary>
    public class SignatureMethodOptionTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            try
            {
                // True gives TortenexDarkBlue and false DarkLineGrey; a missing key or a non-brush
                // resource gives null.
                return (bool)value ? (Application.Current.Resources["TortenexDarkBlue"] as SolidColorBrush) : (Application.Current.Resources["DarkLineGrey"] as SolidColorBrush);
            }
            catch (Exception e)
            {
                // A null or non-bool value lands here and is drawn as enabled.
                return Application.Current.Resources["TortenexDarkBlue"] as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            string language)
        {
            // One-way only; the returned value is a placeholder.
            return Application.Current.Resources["TortenexDarkBlue"] as SolidColorBrush;
        }
    }
}
