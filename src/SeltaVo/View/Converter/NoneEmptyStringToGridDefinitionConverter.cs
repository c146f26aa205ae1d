/*
 * Turns text into a GridLength so that a grid row or column shrinks to nothing when the bound text
 * is empty.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Globalization;

namespace SeltaVo.View.Converter
{
    public sealed class NoneEmptyStringToGridDefinitionConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null, non-string, empty and whitespace-only values all count as empty and give a
            // zero length.
            bool allEmpty = string.IsNullOrEmpty((value as string)?.Trim());

            if (allEmpty)
            {
                return new GridLength(0); 
            }
            else if (parameter is string param && 
                double.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out var numberGridLength) && 
                numberGridLength >= 0)
            {
                // A parameter of "120" gives a 120-pixel length; a negative or unparsable
                // parameter falls through to one star.
                return new GridLength(numberGridLength);
            }

            return new GridLength(1d, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
