/*
 * Keeps the slide tray popup, its grid and the thumbnail pane exactly as tall as the content grid,
 * and asks the player view model to scroll to its selection each time the popup opens. Dispose
 * detaches both the size and the open handlers.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ClmPlayer.ViewModel;
using Tortenex.CrmDesktop.Views.CustomControls.VThumbnailPane;

namespace ClmPlayer.View.Controls;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0001:Simplify Names", Justification = "<Pending>")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
public sealed partial class SlideTrayUserControl : UserControl, IDisposable
{
    public SlideTrayUserControl()
    {
        InitializeComponent();
    }

    private void ContentGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        SlideTrayPopup.Height = e.NewSize.Height;
        PopupGrid.Height = e.NewSize.Height;
        VThumbnailPane.Height = e.NewSize.Height;
    }

    public void Dispose()
    {
        ContentGrid.SizeChanged -= ContentGrid_OnSizeChanged;
        SlideTrayPopup.Opened -= SlideTrayPopup_OnOpened;
    }

    private void SlideTrayPopup_OnOpened(object sender, object e)
    {
        // Only a VMClmPlayer data context is scrolled; a null or other context leaves the tray as
        // it opened.
        if (DataContext is VMClmPlayer viewModel)
        {
            viewModel.ScrollToSelection();
        }
    }
}
