using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// True while the value is empty (null or an empty string), false once it has one: a call's details stay
    /// editable only until the call is signed, and its medical event field only while the call has no event.
    /// </summary>
    public sealed class EmptyToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value == null || (value is string text && text.Length == 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
