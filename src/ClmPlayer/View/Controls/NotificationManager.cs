using System;
using ClmPlayer.Model;
using ClmPlayer.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace ClmPlayer.View.Controls
{
    /// <summary>
    /// Shows each notification as a <see cref="NotificationBar"/> stacked in the given panel: the title text as the
    /// bar's title, the message text as its content (shown through the content template), the image as its icon.
    /// A bar closes itself after its display time and is then taken out of the panel. Callers add notifications on
    /// the UI thread.
    /// </summary>
    public class NotificationManager : INotificationService
    {
        private readonly Panel _panel;
        private readonly DataTemplate _contentTemplate;
        private readonly Style _barStyle;

        public NotificationManager(Panel panel, DataTemplate contentTemplate, Style barStyle)
        {
            _panel = panel;
            _contentTemplate = contentTemplate;
            _barStyle = barStyle;
        }

        public void AddNotification(INotificationData notificationData)
        {
            if (notificationData == null || _panel == null)
            {
                return;
            }

            var bar = new NotificationBar
            {
                Title = notificationData.TitleText ?? string.Empty,
                Content = notificationData.MessageText ?? string.Empty,
                ContentTemplate = _contentTemplate,
                IsClosable = true
            };
            if (_barStyle != null)
            {
                bar.Style = _barStyle;
            }

            var icon = CreateIcon(notificationData.ImageSource);
            if (icon != null)
            {
                bar.IconSource = icon;
            }

            bar.Closed += (sender, args) => _panel.Children.Remove(bar);
            _panel.Children.Add(bar);
            bar.IsOpen = true;
        }

        /// <summary>An icon for the image address (SVG or bitmap), or null where there is no valid address.</summary>
        private static IconSource CreateIcon(string imageSource)
        {
            if (string.IsNullOrWhiteSpace(imageSource) || !Uri.TryCreate(imageSource, UriKind.Absolute, out Uri uri))
            {
                return null;
            }

            ImageSource image = uri.AbsolutePath.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)
                ? new SvgImageSource(uri)
                : new BitmapImage(uri);
            return new ImageIconSource { ImageSource = image };
        }
    }
}
