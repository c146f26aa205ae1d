/*
 * Zoom contract with availability flags, an enable switch, reset, and ApplyZoomAction, whose
 * presenter view defaults to null and point to default.
 */
using ClmPlayer.Utils;
using Windows.Foundation;

namespace ClmPlayer.View.Controls;

public interface IZoom
{
    void ResetZoom();

    bool IsZoomInAvailable { get; }
    bool IsZoomOutAvailable { get; }
    bool IsZoomResetAvailable { get; }
    bool IsZoomEnabled { get; set; }

    void ApplyZoomAction(ZoomAction zoomAction, IPresenterView presenterView = null, Point point = default);
}
