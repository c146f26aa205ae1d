using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// An amount as currency text, with the ISO code given as the converter parameter in place of the
    /// culture's symbol (ValueFormatter.ValueToCurrency); a value that is not a number gives an empty text.
    /// </summary>
    public class DecimalToCurrencyStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            decimal? amount = value switch
            {
                decimal number => number,
                double number => (decimal)number,
                int number => number,
                long number => number,
                _ => null
            };
            return amount.HasValue ? ValueFormatter.ValueToCurrency(amount, parameter as string) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
