/*
 * Mirror view model joining the presenter view, the slideshow source and a settable mirror
 * control. It adds pointer, mirroring and minimized flags, Engage sharing status, a host window, a
 * minimized label, presenter clearing and cleanup.
 */
using ClmPlayer.Utils;
using ClmPlayer.View.Controls;
using ClmPlayer.View.Windows;

namespace ClmPlayer.ViewModel;

public interface IVMMirrorClmContentControl
{
    public IPresenterView PresenterView { get; }
    public ISlideshowMirrorSource SlideshowMirrorSource { get; }
    public IMirrorClmContentControl MirrorClmContentControl { get; set; }

    public bool IsPointerOpen { get; set; }

    public bool IsMirroringActive { get; set; }

    public bool IsSlideshowWindowMinimized { get; set; }

    /// <summary>
    /// Returns a SharingInEngageStatus value, not a bool, despite the Is prefix.
    /// </summary>
    public SharingInEngageStatus IsSharingInEngage { get; }

    public IHostWindow HostWindow { get; set; }

    public string AttendeeViewMinimizedLabel { get; }

    void ClearPresenter();
    void Cleanup();
}
