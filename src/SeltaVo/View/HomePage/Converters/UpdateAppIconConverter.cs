/*
 * Chooses between two DataTemplate icons from a bool: true selects the upgrade-needed icon and
 * false selects the up-to-date icon. ConvertBack throws, so only one-way bindings work.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.HomePage.Converters
{
    public class UpdateAppIconConverter : IValueConverter
    {
        public DataTemplate UpToDateIcon { get; set; }
        public DataTemplate UpgradeNeededIcon { get; set; }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null or unset input is treated like false and shows the up-to-date icon.
            if (value == null || value == DependencyProperty.UnsetValue)
                return UpToDateIcon;

            if ((bool)value)
                return UpgradeNeededIcon;
            
            return UpToDateIcon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
