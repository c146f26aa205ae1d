/*
 * Maps Visible to a column span of 1, and any other value, including null or a non-Visibility
 * value, to 2.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View
{
    public class SettingColumnSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is Microsoft.UI.Xaml.Visibility visible && visible == Microsoft.UI.Xaml.Visibility.Visible)
            {
                return 1;
            }
            else
                return 2;
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Returning null gives the binding nothing to write back, so only one-way use is
            // supported.
            return null;
        }
    }
}
