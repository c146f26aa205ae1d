/*
 * Picks a border brush for an account-plan percentage and supplies the shared GetPercentage helper
 * that the other account-plan converters call. Only a value of exactly zero gets a faint border.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Converter
{
    public class AccountPlanPercentBorderBushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // GetPercentage turns the bound fraction into a 0–100 scale, or gives null when the
            // input is not a decimal.
            decimal? percentage = GetPercentage(value);

            // Only an input of 0m passes this check. Null and any other value fall through to a
            // transparent brush.
            if (percentage.HasValue && percentage == 0)
            {
                // The alpha of 15 out of 255 makes the black border very faint.
                return new SolidColorBrush(ColorHelper.FromArgb(15, 0, 0, 0));
            }

            return new SolidColorBrush(Colors.Transparent);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }

        /// <summary>
        /// For example, a boxed decimal 0.25 becomes 25. A double, an int or null gives null.
        /// </summary>
        public static decimal? GetPercentage(object value)
        {
            decimal? percentage = null;
            if (value is decimal decimalValue)
            {
                percentage = decimalValue * 100;
            }
            else
            {
                // The as cast returns null for any value that is not a decimal, so percentage
                // stays null.
                decimal? nullableDecimal = value as decimal?;
                if (nullableDecimal.HasValue)
                {
                    percentage = nullableDecimal.Value * 100;
                }
            }

            return percentage;
        }
    }
}
