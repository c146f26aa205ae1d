/*
 * Maps a remote meeting's status to a foreground brush taken from the theme, falling back to a
 * transparent brush.
 */
using SeltaVo.ViewModel.Call;
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Converter
{
    public class RemoteMeetingStatusToForegroundBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is RemoteMeetingStatus status)
            {
                // Error, Warning and Success map to the VidyoErrorRed, VidyoWarningYellow and
                // VidyoSuccessGreen theme brushes; any other status value gets transparent.
                switch (status)
                {
                    case RemoteMeetingStatus.Error: return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VidyoErrorRed);
                    case RemoteMeetingStatus.Warning: return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VidyoWarningYellow);
                    case RemoteMeetingStatus.Success: return ResourceLookup.GetThemeBrush(ColorThemeResourceKey.VidyoSuccessGreen);
                    default: return new SolidColorBrush(Colors.Transparent);
                }
            }
            // Null, or a value that is not a RemoteMeetingStatus, also yields a new transparent
            // brush, so the content is not drawn in any visible color.
            return new SolidColorBrush(Colors.Transparent);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
