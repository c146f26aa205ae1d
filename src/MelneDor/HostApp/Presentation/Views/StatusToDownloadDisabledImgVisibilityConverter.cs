/*
 * Shows the disabled-download image only when the bound presentation status equals Unauthorized,
 * and collapses it for every other status.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace MelneDor.HostApp.Presentation.Views
{
    public class StatusToDownloadDisabledImgVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object? parameter, string? language)
        {
            // Unboxing needs a boxed PresentationStatus, so null or a value of another type throws
            // here instead of collapsing the image.
            PresentationStatus status = (PresentationStatus)value;
            return PresentationStatus.Unauthorized == status ? Visibility.Visible : Visibility.Collapsed;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, string? language)
        {
            return value;
        }
    }
}
