using System;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Text colour of a survey target row by its alert flag (SurveyItem.IsAlertRow, set for targets
    /// the alert query returns): the critical text colour for an alert row, the label colour otherwise.
    /// </summary>
    public class SurveyTargetAlertColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return ResourceLookup.GetThemeBrush(value is bool isAlertRow && isAlertRow
                ? ColorThemeResourceKey.AccentCriticalTextBrush
                : ColorThemeResourceKey.LabelText);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
