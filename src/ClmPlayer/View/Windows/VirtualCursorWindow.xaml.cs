/*
 * Shows a cursor image in a borderless, transparent, always-on-top window that stays off the
 * taskbar and starts hidden. When the image finishes loading, the window marks itself ready and
 * resizes its client area to the image size in physical pixels.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Tortenex.CrmDesktop.Views.Windows;
using ClmPlayer.ViewModel;
using ClmPlayer.Resources;
using ClmPlayer.Model;

using DisplayFunctions;
using Microsoft.UI.Xaml.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using MelneDor.Common.Wrappers;
using Microsoft.UI.Windowing;
using Windows.Graphics;

namespace ClmPlayer.View.Windows
{
    public partial class VirtualCursorWindow : WindowBase
    {
        /// <summary>
        /// The zero minimum sizes let the window shrink to the size of the cursor image. Hide comes
        /// last so the window stays invisible until something shows it.
        /// </summary>
        public VirtualCursorWindow()
        {
            this.InitializeComponent();
            MinHeight = 0;
            MinWidth = 0;
            SetWindowBackgroundTransparent();
            WindowStyle = Tortenex.CrmDesktop.Views.Windows.WindowStyle.None;
            WindowState = Tortenex.CrmDesktop.Views.Windows.WindowState.Restored;
            ResizeMode = Tortenex.CrmDesktop.Views.Windows.ResizeMode.NoResize;
            IsAlwaysOnTop = true;
            ShowInTaskBar = false;
            Hide();
        }

        /// <summary>
        /// Stays false until the cursor image has loaded and the window has been sized to it.
        /// </summary>
        public bool IsReady { get; private set; }

        private void cursorImage_ImageOpened(object sender, RoutedEventArgs e)
        {
            IsReady = true;
            // Layout size is scaled by the window's DPI and truncated, for example a 33x33 image
            // at scale 1.25 gives 41.25, so a 41x41 client area.
            DpiScale scale = Display.GetWindowDPIScale(WindowHandle);
            AppWindowEx.ResizeClient(new (
                (int)(cursorImage.ActualWidth * scale.DpiScaleX),
                (int)(cursorImage.ActualHeight * scale.DpiScaleY)));
        }
    }
}
