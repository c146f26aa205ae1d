/*
 * Maps the player window state to the visibility of the maximize button, the restore button and
 * the title bar. Each converter shows its element in every state but one and collapses it for that
 * state or for any value that is not a window state, while ConvertBack always returns Visible.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using MelneDor.Common.Applications.Models.Events;

namespace ClmPlayer.View.Converter
{
    public class ViewConverters
    {
    }

    public sealed class ViewStateToMaximizeBtnVisibilityConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, string language)
        {
            // Hidden only in FullScreen; any other state shows the maximize button.
            if (value is ClmPlayerWindowState && ((ClmPlayerWindowState)value) != ClmPlayerWindowState.FullScreen)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack( object value, Type targetType, object parameter, string language)
        {
            return Visibility.Visible;
        }
    }

    public sealed class ViewStateToRestoreBtnVisibilityConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, string language)
        {
            // Hidden only in Windowed; any other state, including FullScreen, shows the restore
            // button.
            if (value is ClmPlayerWindowState && ((ClmPlayerWindowState)value) != ClmPlayerWindowState.Windowed)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack( object value, Type targetType, object parameter, string language)
        {
            return Visibility.Visible;
        }
    }

    public sealed class ViewStateToTitleBarVisibilityConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, string language)
        {
            // Only Compact hides the title bar.
            if (value is ClmPlayerWindowState && ((ClmPlayerWindowState)value) != ClmPlayerWindowState.Compact)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack( object value, Type targetType, object parameter, string language)
        {
            return Visibility.Visible;
        }
    }
}
