/*
 * Formats a date or nullable date as date-and-time text in the app's current localization culture.
 * Null, or anything that is not a date, gives an empty string. Converting back always returns
 * null.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Localization;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    public class DateTimeToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object obj, Type targetType, object parameter, string language)
        {


            if (obj == null)
                return string.Empty;

            // A boxed nullable date that holds a value arrives as a plain DateTime and matches
            // this test.
            if(obj is DateTime)
            {
                return LocalizationUtils.DatetimeToString((DateTime)obj, LocalizationUtils.Culture);
            }
            else if(obj is DateTime?)
            {
                DateTime? date = obj as DateTime?;
                if(date.HasValue)
                {
                    return LocalizationUtils.DatetimeToString(date.Value, LocalizationUtils.Culture);
                }
            }
            return string.Empty;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
        #endregion
    }
}
