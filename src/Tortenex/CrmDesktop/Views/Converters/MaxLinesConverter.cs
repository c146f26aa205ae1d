/*
 * Turns a line height into the total height for a number of lines.
 */
using Microsoft.UI.Xaml.Data;

namespace Tortenex.CrmDesktop.Views.Converters;

public class MaxLinesConverter : IValueConverter
{

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        try
        {
            // Only a boxed double is accepted; other numeric types and null give null.
            double? lineHeight = value as double?;

            if (!lineHeight.HasValue)
            {
                return null;
            }

            // A ConverterParameter written in XAML arrives as a string, so it falls back to 2
            // lines; a line height of 20 then gives 40.
            double? linesCount = parameter as double?;

            if (!linesCount.HasValue)
            {
                linesCount = 2;
            }

            return linesCount * lineHeight;
        }
        catch
        {
            return null;
        }


    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }


}
