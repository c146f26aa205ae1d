using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// IsEnabled from a flag that disables the control: true gives false (e.g. the call address
    /// picker locks once an attendee has signed); anything but true gives true.
    /// </summary>
    public sealed class BooleanToDisableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
