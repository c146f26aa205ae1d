/*
 * Binding converter that picks a button style from the application resources. A null or empty
 * string, or any value that is not a string, gets the "On" image style. Any other string gets the
 * plain image style.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.InventoryMonitor
{
    internal class InvMonHeadIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (string.IsNullOrEmpty(value as string))
            {
                return Application.Current.Resources["InvMonAppBarRadioButtonImageOnButtonStyle"] as Style;
            }
            else
            {
                return Application.Current.Resources["InvMonAppBarRadioButtonImageButtonStyle"] as Style;
            }
        }
        

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
