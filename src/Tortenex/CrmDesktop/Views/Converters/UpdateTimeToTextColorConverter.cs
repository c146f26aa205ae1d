/*
 * Selects the update text brush for a TimeSinceUpdate: yellow for Warning, red for Critical, green
 * for Fine and for any other value.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public class UpdateTimeToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is TimeSinceUpdate timeSinceUpdate)
            {
                switch (timeSinceUpdate)
                {
                    case TimeSinceUpdate.Warning:
                        return Application.Current.Resources["UpdateYellowTextBrush"] as SolidColorBrush;
                    case TimeSinceUpdate.Critical:
                        return Application.Current.Resources["UpdateRedTextBrush"] as SolidColorBrush;
                    case TimeSinceUpdate.Fine:
                    // Undefined enum values reach this default and get green text.
                    default:
                        return Application.Current.Resources["UpdateGreenTextBrush"] as SolidColorBrush;
                }
            }
            // Null or any other type also gets the green text brush, or null if that resource is
            // not a SolidColorBrush.
            return Application.Current.Resources["UpdateGreenTextBrush"] as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Throws on any attempt to convert back, so two-way bindings fail.
            throw new NotImplementedException();
        }
    }
}
