/*
 * Presenter window view model, itself an IModalHost. It exposes child view models for mirrored
 * content, the next slide, slide actions, the slide tray and notes. It also offers commands to end
 * the show, swap displays, return to slideshow view and find a presentation, and the labels a
 * window binds. It handles window close, activation and deactivation, and hosts a nested
 * find-presentation flow with its own player and media library view models.
 */
using System.Windows.Input;
using ClmPlayer.Interfaces;
using ClmPlayer.Utils;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace ClmPlayer.ViewModel;

public interface IVMPresenterWindow: IModalHost
{
    IVMMirrorClmContentControl MirrorClmContentControlVM { get; }
    VMClmContentViewer NextSlideClmContentViewerVM { get; }
    IVMSlideActions SlideActionsVM { get; }
    VMPresenterViewThumbnailPane SlideTrayVM { get; }

    VmSlideNotes VmSlideNotes { get; }

    /// <summary>
    /// Commands are System.Windows.Input.ICommand, so any command implementation can back them.
    /// </summary>
    ICommand EndShow { get; }
    ICommand SwapDisplays { get; }
    ICommand SlideshowView { get; }
    ICommand FindPresentation { get; }

    /// <summary>
    /// IsVisible is the only settable member of this interface.
    /// </summary>
    bool IsVisible { get; set; }
    bool IsNextSlideVisible { get; }
    bool IsSwapDisplaysAvailable { get; }
    bool IsNextSlideRequired { get; }
    bool HasSlideNotes { get; }

    string WindowTitleLabel { get; }
    string EndShowLabel { get; }
    string SwapDisplaysLabel { get; }
    string SlideShowViewLabel { get; }
    string FindPresentationLabel { get; }
    string NextSlideRegionLabel { get; }
    string SlideNotesRegionLabel { get; }
    string ElapsedTimeLabel { get; }
    string CurrentTimeLabel { get; }

    string RequiredLabel { get; }

    IPresenterView PresenterView { get; }
    void OnPresenterWindowClose();
    void OnPresenterWindowActivated();
    void OnPresenterWindowDeactivated();

    void Cleanup();

    public bool IsFindPresentationOpen { get; }
    /// <summary>
    /// Typed as IVMClmPlayer, the same interface OpenFindPresentationClmPlayer receives.
    /// </summary>
    public IVMClmPlayer FindPresentationClmPlayerVM { get; }
    public bool IsFindPresentationClmPlayerVisible { get; }
    public IMediaLibraryRootVMCommon FindPresentationMediaLibraryRootVM { get; }
    /// <summary>
    /// isCurrentPresentation has no default and must always be passed.
    /// </summary>
    void OpenFindPresentation(bool isCurrentPresentation);
    void OpenFindPresentationClmPlayer(IVMClmPlayer vmClmPlayer);
    void OnCloseFindPresentationClmPlayer();

    /// <summary>
    /// Returns a bool; unlike IVMClmPlayer.BeforeWindowClosing, it takes no sender.
    /// </summary>
    public bool BeforeWindowClosing();
    public bool IsAnyPopupOpen { get; }
}
