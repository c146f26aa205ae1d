using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Controls.Email;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Text colour of an email page alert by its level: critical for Error, caution for Warning, the label
    /// colour for any other level or value.
    /// </summary>
    public class EmailPageAlertForeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var level = value is EmailAlertLevel alertLevel ? alertLevel : EmailAlertLevel.None;
            return ResourceLookup.GetThemeBrush(level switch
            {
                EmailAlertLevel.Error => ColorThemeResourceKey.AccentCriticalTextBrush,
                EmailAlertLevel.Warning => ColorThemeResourceKey.AccentCautionTextBrush,
                _ => ColorThemeResourceKey.LabelText
            });
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
