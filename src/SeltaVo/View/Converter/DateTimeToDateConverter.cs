/*
 * Formats a date or nullable date as short date text through the app's localization helpers. Null
 * or any non-date input gives an empty string. Converting back is not supported.
 */
using System;
using SeltaVo.Localization;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    public class DateTimeToDateConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            DateTime? date = null;

            // A boxed nullable date arrives either as a plain DateTime or as null, so this test
            // matches every boxed date value.
            if (obj is DateTime?)
            {
                DateTime? d = obj as DateTime?;
                if (d.HasValue)
                {
                    date = d.Value;
                }
            }
            else if (obj is DateTime)
            {
                date = (DateTime)obj;
            }

            if (!date.HasValue)
            {
                return string.Empty; 
            }
            // The "d" format asks for the short date pattern, which drops the time of day.
            return LocalizationUtils.DateToString(date.Value, "d");
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
