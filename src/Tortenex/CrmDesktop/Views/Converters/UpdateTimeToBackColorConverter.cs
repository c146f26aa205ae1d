/*
 * Maps a TimeSinceUpdate state to a background brush from application resources: yellow for
 * Warning, red for Critical, green otherwise.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public class UpdateTimeToBackColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is TimeSinceUpdate timeSinceUpdate)
            {
                switch (timeSinceUpdate)
                {
                    case TimeSinceUpdate.Warning:
                        return Application.Current.Resources["UpdateYellowBrush"] as SolidColorBrush;
                    case TimeSinceUpdate.Critical:
                        return Application.Current.Resources["UpdateRedBrush"] as SolidColorBrush;
                    case TimeSinceUpdate.Fine:
                    // Fine and any undefined enum value share the green brush.
                    default:
                        return Application.Current.Resources["UpdateGreenBrush"] as SolidColorBrush;
                }
            }
            // Null or non-TimeSinceUpdate input also gets green; the as cast gives null if the
            // resource is not a SolidColorBrush.
            return Application.Current.Resources["UpdateGreenBrush"] as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // ConvertBack throws, so only one-way bindings can use this converter.
            throw new NotImplementedException();
        }
    }
}
