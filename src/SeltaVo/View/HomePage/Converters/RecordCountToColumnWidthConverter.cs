/*
 * Sizes a grid column from a record count: any count of 0 or more gives 1*, while -1 or lower,
 * null or unset gives Auto.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace SeltaVo.View.HomePage.Converters
{
    public class RecordCountToColumnWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
                return new GridLength(0, GridUnitType.Auto);

            // Zero counts as present, so 0 records still stretches the column, and only negative
            // values shrink it to its content.
            if ((int)value > -1)
                return new GridLength(1.0, GridUnitType.Star);

            return new GridLength(0, GridUnitType.Auto);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }

    }


}
