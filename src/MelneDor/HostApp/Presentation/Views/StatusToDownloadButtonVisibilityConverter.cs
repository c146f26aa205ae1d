/*
 * Maps a boolean binding value to visibility: only a boxed true shows the element, while false,
 * null or any non-boolean value collapses it.
 */
using MDF.Common.Shared.LocalizationBridge;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace MelneDor.HostApp.Presentation.Views
{
    public class StatusToDownloadButtonVisibilityConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, string? language)
        {
            Visibility visibility = Visibility.Collapsed;

            if (value is bool status && status)
            {
                visibility = Visibility.Visible;
            }

            return visibility;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, string? language)
        {
            // Hands the visibility back unchanged rather than turning it into a boolean.
            return value;
        }
    }
}
