using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// True when the value is set (not null): the line pages open their edge slide-in panel while a
    /// line is selected.
    /// </summary>
    public class ObjectToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
