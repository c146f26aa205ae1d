using System;
using System.Globalization;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Width of a line's app bar: the width given as the converter parameter (invariant culture) while
    /// a line is selected (the value is set), none while no line is.
    /// </summary>
    public class SelectedLineToAppbarWidth : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value == null)
            {
                return 0d;
            }

            return parameter is string text && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var width)
                ? width
                : double.NaN;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
