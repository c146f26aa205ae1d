using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// The text colour of a survey target row from its alert flag (SurveyItem.IsAlertRow): the
    /// caution colour for an alert row; otherwise no value, so the row keeps its style's colour.
    /// </summary>
    public sealed class SurveyTargetAlertColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool isAlert && isAlert)
            {
                return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.AccentCautionTextBrush) ?? DependencyProperty.UnsetValue;
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
