using System;
using ClmPlayer.ViewModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;

namespace ClmPlayer.View.Controls;

/// <summary>
/// Remote variant of the "All Slides" tray. It is hosted in its own Popup,
/// sized to the ContentGrid.
/// </summary>
public sealed partial class RemoteClmSlideTrayUserControl : IDisposable
{
    public RemoteClmSlideTrayUserControl()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Size the popup + inner pane to the ContentGrid.
    /// </summary>
    private void ContentGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // All three heights follow the grid because the Popup does not take part in the grid's
        // layout, so it would not stretch on its own.
        this.SlideTrayPopup.Height = e.NewSize.Height;
        this.PopupGrid.Height = e.NewSize.Height;
        this.VThumbnailPane.Height = e.NewSize.Height;
    }

    public void Dispose()
    {
        // Detaches the handlers wired in XAML; after this the tray no longer resizes or scrolls on
        // open.
        this.ContentGrid.SizeChanged -= ContentGrid_OnSizeChanged;
        this.SlideTrayPopup.Opened -= SlideTrayPopup_OnOpened;
    }

    /// <summary>
    /// Scroll the tray to the current selection when it opens.
    /// </summary>
    private void SlideTrayPopup_OnOpened(object sender, object e)
    {
        // Any other DataContext, or none, leaves the scroll position as it was.
        if (this.DataContext is VMRemoteClmPlayer vmRemoteClmPlayer)
        {
            vmRemoteClmPlayer.ScrollToSelection();
        }
    }
}
