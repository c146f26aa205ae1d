/*
 * Binding converter that maps a field-type string to a grid column width; ConvertBack is not
 * supported and returns null.
 */
using System;

using Microsoft.UI.Xaml.Data;

namespace SeltaVo.ViewModel.Survey
{
    public class FieldTypeToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A null or non-string value becomes null here and so gets the 0.5-star width.
            var fldType = value as string;

            if (fldType == "Description_vod")
                return new Microsoft.UI.Xaml.GridLength(0);
            else
                return new Microsoft.UI.Xaml.GridLength(0.5, Microsoft.UI.Xaml.GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
