/*
 * Shows a blocking progress overlay: ShowProgress opens a Popup on the app's XamlRoot that holds a
 * GenProgress sized to the window and showing the given message, then returns it so the caller can
 * later call CloseProgressBar, which closes that same popup.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using Windows.Graphics;

namespace SeltaVo.View.Controls
{
    public sealed partial class GenProgress : Microsoft.UI.Xaml.Controls.UserControl
    {
        private Popup popup;

        public static GenProgress ShowProgress(String message)
        {
            var popup = new Popup
            {
                XamlRoot = App.XamlRoot
            };

            var child = new GenProgress(popup, message);

            popup.Child = child;
            popup.VerticalOffset = 0;
            popup.HorizontalOffset = 0;
            // Clicks outside the overlay cannot close it; only CloseProgressBar does.
            popup.IsLightDismissEnabled = false;
            popup.IsOpen = true;

            return child;
        }

        public GenProgress(Popup popup, String message)
        {
            InitializeComponent();
            this.popup = popup;

            this.Width = App.Window.Bounds.Width;
            this.Height = App.Window.Bounds.Height;

            this.labelProgress.Text = message;
        }

        public void CloseProgressBar()
        {
            this.popup.IsOpen = false;
        }
    }
}
