/*
 * Translates an EmailAlertLevel into the InfoBarSeverity an InfoBar expects: Error and Warning map
 * directly, and every other level becomes Informational.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation.Collections;
using SeltaVo.View.Controls.Email;

namespace SeltaVo.View.Converter
{
    public class EmailPageAlertSeverityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Null or a value of another type skips the checks and also yields Informational.
            if (value is EmailAlertLevel)
            {
                var alertLevel = (EmailAlertLevel)value;

                if (alertLevel == EmailAlertLevel.Error)
                {
                    return InfoBarSeverity.Error;
                }
                else if (alertLevel == EmailAlertLevel.Warning)
                {
                    return InfoBarSeverity.Warning;
                }
            }

            return InfoBarSeverity.Informational;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // ConvertBack returns the severity unchanged instead of mapping it back to an alert
            // level.
            return value;
        }
    }
}
