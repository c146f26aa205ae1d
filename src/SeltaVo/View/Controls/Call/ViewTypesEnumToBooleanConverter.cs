/*
 * XAML converter that returns true when the enum value matches the member named in the converter
 * parameter. ConvertBack turns a checked state back into the SampleQuantityViewTypes member of
 * that name.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls.Call
{
    public class ViewTypesEnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string enumString = parameter as string;
            if (enumString == null)
                return Microsoft.UI.Xaml.DependencyProperty.UnsetValue;

            // A null parameter or an undefined enum value returns UnsetValue, so the binding uses
            // its fallback rather than false.
            if (!Enum.IsDefined(value.GetType(), value))
                return Microsoft.UI.Xaml.DependencyProperty.UnsetValue;

            var enumValue = Enum.Parse(value.GetType(), enumString);

            return enumValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            string enumString = parameter as string;
            if (parameter == null)
                return Microsoft.UI.Xaml.DependencyProperty.UnsetValue;

            if (!(value is bool isChecked && isChecked))
                return Microsoft.UI.Xaml.DependencyProperty.UnsetValue;

            return Enum.Parse(typeof(ViewModel.Call.SampleQuantityViewTypes), enumString);
        }

    }
}
