/*
 * Shows an element only when the bound SampleWizardStep value's enum name matches the string
 * parameter exactly; any other value, or a non-string or empty parameter, gives Collapsed.
 * ConvertBack passes the value through unchanged.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Converter
{
    public class WizardStepToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (parameter is string)
            {
                string parameterString = (string)parameter;
                if (!string.IsNullOrEmpty(parameterString)
                    && value is SampleWizardStep)
                {
                    // GetName yields null for a value that is not a defined member, and null never
                    // matches a non-empty parameter.
                    string valueString = System.Enum.GetName(typeof(SampleWizardStep), value);
                    if (valueString == parameterString)
                        return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
