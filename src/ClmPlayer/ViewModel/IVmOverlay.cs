/*
 * Overlay view model: a close command and label, and enabled, open and showing flags for primary
 * and secondary content. It also opens content by URI, closes, deactivates, and reports the
 * browser process id.
 */
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.Input;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.ViewModel;

public interface IVmOverlay
{
    public RelayCommand CloseCmd { get; }
    public string CloseLabel { get; }

    public bool IsOverlayEnabled { get; }
    public bool IsOverlayOpen { get; set; }
    public bool IsShowingOverlay { get; }
    public bool IsShowingSecondaryOverlay { get; }
    public FrameworkElement OverlayContent { get; }
    public FrameworkElement SecondaryOverlay { get; }

    public bool OpenOverlay(string uri);

    public void Close();
    public void DeActivate();
    public uint GetBrowserPid();
}
