/*
 * XAML converter that shows an element only when the bound enum value equals the member named in
 * the converter parameter. ConvertBack returns the value unchanged.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls.Call
{
    public class ViewTypesEnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string enumString = parameter as string;
            if (enumString == null)
                return Visibility.Collapsed;

            if (!Enum.IsDefined(value.GetType(), value))
                return Visibility.Collapsed;

            // The parameter must name a member of the bound value's enum type. A parameter naming
            // the current value gives Visible, and any other member gives Collapsed.
            var enumValue = Enum.Parse(value.GetType(), enumString);

            return enumValue.Equals(value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
