/*
 * Colors a date header: today's date gets the TortenexDarkOrange resource brush and other dates
 * the Black resource, while null or unset values return UnsetValue.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace SeltaVo.View.Controls.Scheduler.Converters
{
    public class DateToForegroundConverter: IValueConverter
    {
        public object Convert(object value,Type targetType, object parameter,String language)
        {
            if(value == DependencyProperty.UnsetValue || value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            else if(((DateTime)value).Date == DateTime.Today)
            {
                // Compares only the date part, so any time of day today matches; the bound value
                // must be a boxed DateTime for the cast to succeed.
                return Application.Current.Resources["TortenexDarkOrange"] as SolidColorBrush;
            }
            return Application.Current.Resources["Black"];
        }
        public object ConvertBack(object value, Type targetType, object parameter, String language)
        {
            throw new NotImplementedException();
        }
    }
}
