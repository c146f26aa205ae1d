/*
 * Turns a status value into an image for a XAML binding. The value's string form is compared with
 * two exact status strings, and each match is looked up as an image resource in the application's
 * resources.
 */
using MDF.Common.Shared.LocalizationBridge;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;

namespace MelneDor.HostApp.Presentation.Views
{
    public class ApprovedStatusToImageConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, string? language)
        {
            var status = value?.ToString();
            if (!string.IsNullOrEmpty(status))
            {
                if ("approved__v".Equals(status))
                {
                    // Because the lookup uses 'as', a resource of some other type yields null
                    // instead of throwing.
                    return Application.Current.Resources["DownloadCompleteImgSrc"] as ImageSource;
                }
                else if ("staged__v".Equals(status))
                {
                    return Application.Current.Resources["ClockStagedImgSrc"] as ImageSource;
                }
            }
            // Null, empty and unrecognised statuses all reach this line, so the binding receives
            // no image.
            return null;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, string? language)
        {
            return value;
        }
    }
}
