/*
 * Exposes PDF overlay content as a FrameworkElement.
 */
using Microsoft.UI.Xaml;

namespace ClmPlayer.ViewModel;

public interface IVmPdfOverlay
{
    public FrameworkElement OverlayContent { get; }
}
