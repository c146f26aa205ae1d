/*
 * Decides whether a download spinner shows for a presentation status, returning a bool rather than
 * a Visibility.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.ViewModels.Features;

namespace Tortenex.CrmDesktop.Views.Converters;

public class StatusToDownloadingSpinnerVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Unboxes directly, so the value must be a boxed PresentationStatus; null or any other
        // type throws.
        var status = (PresentationStatus)value;
        // Only Pending and NotDownloaded give true, and a new list is built on every call.
        var visibility = new List<PresentationStatus>
            {
                PresentationStatus.Pending,
                PresentationStatus.NotDownloaded,
            }.Contains(status) ? true : false;

        return visibility;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Returns the value unchanged.
        return value;
    }
}
