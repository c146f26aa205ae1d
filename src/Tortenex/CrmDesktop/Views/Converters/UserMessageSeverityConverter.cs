using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.Views.Converters
{
    /// <summary>
    /// Turns a UserMessageSeverity into the InfoBar severity that shows it; anything else shows as
    /// Informational.
    /// </summary>
    public class UserMessageSeverityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is UserMessageSeverity severity ? severity.ToInfoBarSeverity() : InfoBarSeverity.Informational;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
