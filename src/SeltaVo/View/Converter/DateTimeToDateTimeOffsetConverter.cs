/*
 * Bridges DateTime values to bindings that expect a DateTimeOffset. It wraps a date on the way in
 * and takes its DateTime back out on the way back.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Localization;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    public class DateTimeToDateTimeOffsetConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            DateTime obj;
            // Input that is not a date returns an empty string instead of an offset.
            if (value is DateTime)
                obj = (DateTime)value;
            else
                return string.Empty;
            
            // The offset follows the DateTime's Kind: local and unspecified times get the local
            // zone's offset, and UTC gets zero.
            return new DateTimeOffset(obj);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            DateTimeOffset? offset = value as DateTimeOffset?;
            // A null or non-offset value maps back to null. Otherwise the clock time is kept and
            // the offset is dropped.
            DateTime? date = offset == null ? null : offset.GetValueOrDefault().DateTime;
            
            return date;
        }

        #endregion
    }
}
