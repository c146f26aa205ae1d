/*
 * Maps an EMStatusIndicator value to one of four dot InfoBadge styles, looked up by key in the
 * application-wide resources, so a badge's look follows the indicator in one-way bindings.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.Converter
{
    public sealed class EMStatusIndicatorToStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null, any non-indicator value and any indicator other than Success, Caution or
            // Critical all fall back to the neutral style key.
            string styleKey = value is EMStatusIndicator indicator ? indicator switch
            {
                EMStatusIndicator.Success => "SuccessDotInfoBadgeStyle",
                EMStatusIndicator.Caution => "CautionDotInfoBadgeStyle",
                EMStatusIndicator.Critical => "CriticalDotInfoBadgeStyle",
                _ => "NeutralDotInfoBadgeStyle"
            } : "NeutralDotInfoBadgeStyle";

            ResourceDictionary resources = Application.Current.Resources;
            // The returned object is whatever the application resources hold under that key.
            return resources[styleKey];
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
