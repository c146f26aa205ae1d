/*
 * Exposes the slideshow window being mirrored, its mirror id, fullscreen and end-of-present-mode
 * control, and the navigation target. It also provides sharing and presenting state and a
 * ConcurrentDictionary keyed by nint for browser popups.
 */
using ClmPlayer.Utils;
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Windows;
using Windows.Foundation;

namespace ClmPlayer.View.Controls;
public interface ISlideshowMirrorSource
{
    public WindowBase SlideshowWindow { get; }
    public string SlideshowMirrorId { get; }
    public void EnsureFullscreen(bool fullscreen);
    public void EndPresentMode();
    public INavigationActionTarget NavigationActionTarget { get; }
    /// <summary>
    /// Typed as the concrete VMClmPlayer, not the IVMClmPlayer interface.
    /// </summary>
    public ClmPlayer.ViewModel.VMClmPlayer ClmPlayerVM { get; }

    public SharingInEngageStatus SharingThisPresStatus { get; }

    public bool IsPresenting { get; }

    public ConcurrentDictionary<nint, nint> BrowserPopupsHwnd2MirrorId { get; }
}
