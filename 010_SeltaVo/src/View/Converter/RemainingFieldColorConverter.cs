using Microsoft.UI.Xaml.Data;
using System;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Colour of an order line's Remaining quantity: the critical text colour once more has been
    /// split off than the line holds (a negative remainder), the label colour otherwise.
    /// </summary>
    public class RemainingFieldColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var isNegative = value switch
            {
                long number => number < 0,
                int number => number < 0,
                decimal number => number < 0,
                double number => number < 0,
                _ => false
            };
            return ResourceLookup.GetThemeBrush(isNegative ? ColorThemeResourceKey.AccentCriticalTextBrush : ColorThemeResourceKey.LabelText);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
