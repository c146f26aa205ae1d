using System;
using System.Collections;
using System.Globalization;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The item of a list at the index given as the converter parameter (e.g. parameter 2 gives the
    /// third split date); null when the value is no list or has no item there.
    /// </summary>
    public sealed class IndexToItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not IList list || parameter == null)
            {
                return null;
            }

            if (!int.TryParse(System.Convert.ToString(parameter, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
            {
                return null;
            }

            return index >= 0 && index < list.Count ? list[index] : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
