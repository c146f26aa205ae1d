using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// A yes/no status (the call address's state distributor status) to the StatusState its status
    /// control shows: true is Valid, false Invalid, no value None.
    /// </summary>
    public sealed class BooleanToStatusStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool b)
            {
                return b ? StatusState.Valid : StatusState.Invalid;
            }

            if (value is string text && bool.TryParse(text, out bool parsed))
            {
                return parsed ? StatusState.Valid : StatusState.Invalid;
            }

            return StatusState.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
