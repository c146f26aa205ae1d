using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls.ProductRatings
{
    /// <summary>
    /// Maps the view model index, where -1 means nothing is selected, to the combo box, where index
    /// 0 is a placeholder item. For example, -1 becomes 0 and 3 stays 3; on the way back, 0 becomes
    /// -1. Null or unset values map to -1.
    /// </summary>
    public class MetricComboBoxSelectedIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            //can occur when the data context has been set to null
            if(value == null || value == DependencyProperty.UnsetValue)
                return -1;

            //if -1, select the dummy item at index 0,
            //otherwise keep the index as it is
            return (int)value == -1 ? 0 : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            //can occur when the data context has been set to null
            if (value == null || value == DependencyProperty.UnsetValue)
                return -1;

            //if 0, this is the dummy item, return -1 (do not select anything)
            return (int)value == 0 ? -1 : value;
        }
    }
}
