using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.View.Converter
{
   /// <summary>
   /// Displays null quantities as 0 and turns edited text back into an int.
   /// </summary>
   public class SampleQuantityConverter: IValueConverter
    {
        /// <summary>
        /// Converter to convert between string and integer values in display
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="language"></param>
        /// <returns>The value, or 0 when it is null</returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if(value == null)
            {
                return 0;
            }
            return value;
        }

        /// <summary>
        /// Converter to convert between string and integer values during edit
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="language"></param>
        /// <returns>int value equivalent of string</returns>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Blank text, and any non-string value, store 0.
            if (value == null || String.IsNullOrEmpty(value as string))
            {
                return 0;
            }
            int? parsedValue =  ValueFormatter.ValueToInt(value, LocalizationUtils.Culture);
            if(!parsedValue.HasValue)
            {
                // Unparseable text becomes Int32.MinValue rather than null, so callers can tell
                // invalid input from an empty field.
                parsedValue = Int32.MinValue;
            }
            return parsedValue;
        }
    }
}
