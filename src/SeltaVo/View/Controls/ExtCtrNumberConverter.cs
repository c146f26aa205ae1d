/*
 * Converts a bound decimal into display text using the app's localization culture and drops
 * trailing fractional zeros; any other value, including null, becomes an empty string. ConvertBack
 * hands its input back unchanged.
 */
using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Localization;

namespace SeltaVo.View.Controls
{
    public class ExtCtrNumberConverter : IValueConverter
    {
        /// <summary>
        /// The leading 0 keeps at least one integer digit and each optional # drops a trailing
        /// zero, so 12.5000m becomes "12.5" and 3.00m becomes "3".
        /// </summary>
        private const string DecimalFormatRemovingTrailingZeros = "0.############################";

        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            string strValue = String.Empty;
            if (obj is decimal)
            {
                // remove any trailing zeros after the decimal
                strValue = ((decimal)obj).ToString(DecimalFormatRemovingTrailingZeros,
                    LocalizationUtils.Culture); // use local formatting
            }

            return strValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
