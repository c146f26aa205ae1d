using System;
using System.Globalization;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// 0 for an empty or white-space text; otherwise the number given as the converter parameter (invariant culture), or NaN (auto size) without a usable parameter.
    /// </summary>
    public class NoneEmptyStringToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (string.IsNullOrEmpty((value as string)?.Trim()))
            {
                return 0d;
            }

            return parameter is string param && double.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                ? number
                : double.NaN;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
