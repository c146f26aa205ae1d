namespace MelneDor.HostApp.Presentation.Views;

using ClmPlayer.Interfaces;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using Microsoft.UI.Xaml.Controls;

/// <summary>
/// The media library as one control: top bar, filters and the presentation list, bound to the
/// root media library view model set as its DataContext. Hosted by the media library window and,
/// as the find-presentation pane, by the player container page.
/// </summary>
public sealed partial class MediaLibraryControl : UserControl, IFocusableElement
{
    public MediaLibraryControl()
    {
        InitializeComponent();
    }

    public IMediaLibraryRootVM ViewModel => DataContext as IMediaLibraryRootVM;

    /// <summary>Focuses the presentation with this id in the list, or the list itself.</summary>
    public void SetFocus(string id) => LibraryView.SetFocus(id);

    /// <summary>Selects the presentation in the list and scrolls it into view.</summary>
    internal void SelectAndScrollIntoView(IMediaLibraryClmPresentationViewModel selectPres) =>
        LibraryView.SelectAndScrollIntoView(selectPres);
}
