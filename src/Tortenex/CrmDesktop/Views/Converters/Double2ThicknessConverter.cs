/*
 * Turns a double into a Thickness of that width on all four sides, so 4.0 gives 4,4,4,4.
 */
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml;
using System;

namespace Tortenex.CrmDesktop.Views.Converters
{
    public sealed class Double2ThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is double v)
            {
                return new Thickness(v);
            }
            // Any non-double value, including a boxed int, gives zero thickness.
            return new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Returns the int 0 whatever the target value.
            return 0;
        }
    }
}
