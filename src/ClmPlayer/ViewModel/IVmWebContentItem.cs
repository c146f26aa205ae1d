/*
 * Web content item exposing its browser both as a FrameworkElement and as a ClmPlayerWebBrowser,
 * with a settable shared key message and overlay.
 */
using ClmPlayer.Browser;
using Microsoft.UI.Xaml;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.ViewModel;

public interface IVmWebContentItem
{
    public FrameworkElement Browser { get; }
    public ClmPlayerWebBrowser WebBrowser { get; }
    public LogicalKeyMessage SharedKeyMessage { get; set; }
    public VmOverlay OverlayVm { get; set; }
}
