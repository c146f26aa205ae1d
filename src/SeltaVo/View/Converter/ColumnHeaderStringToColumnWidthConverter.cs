using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Globalization;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// If the string is not empty, this will return the GridLength container based on the parameter passed in. If the 
    /// parameter is empty, it converts to a width of 1 star. If the string passed in is null or empty, a width of 0 is
    /// returned.
    /// </summary>
    public class ColumnHeaderStringToColumnWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // An empty or missing header hides the column by giving it zero width.
            if(value is string fieldHeader && !string.IsNullOrEmpty(fieldHeader))
            {
                // The parameter is read in invariant culture, so "2.5" means two and a half stars
                // in every locale.
                if(double.TryParse(parameter as string ?? string.Empty, NumberStyles.Number, CultureInfo.InvariantCulture, out double fixedWidth))
                {
                    // The parsed number is a star weight, not pixels; "2" gives a column twice as
                    // wide as a one-star column.
                    return new GridLength(fixedWidth, GridUnitType.Star);
                }   
                else
                {
                    return new GridLength(1, GridUnitType.Star);
                }
            }

            return new GridLength(0, GridUnitType.Pixel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language) 
        {
            // Column widths are never written back to the header text.
            return null;
        }
    }
}
