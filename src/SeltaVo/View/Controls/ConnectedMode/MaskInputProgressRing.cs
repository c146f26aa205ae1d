using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace SeltaVo.View.Controls.ConnectedMode;

/// <summary>
/// Shows a spinning progress ring over an element (over the whole main window when no element is
/// given) and masks input to it until StopProgressRing: the ring sits in a popup with a
/// transparent, hit-testable background laid over the element, so clicks and taps do not reach it.
/// </summary>
public class MaskInputProgressRing
{
    private readonly FrameworkElement _target;
    private readonly double _padding;
    private readonly double _ringSize;
    private Popup _popup;

    public MaskInputProgressRing()
        : this(null)
    {
    }

    /// <param name="target">The element to cover; null covers the main window's content.</param>
    /// <param name="padding">How far the mask reaches beyond the element on each side.</param>
    /// <param name="ringSize">Diameter of the ring in pixels.</param>
    public MaskInputProgressRing(FrameworkElement target, double padding = 0, double ringSize = 25.0)
    {
        _target = target;
        _padding = padding;
        _ringSize = ringSize;
    }

    /// <summary>Brush of the ring; null keeps the ring's theme colour.</summary>
    public Brush RingColor { get; set; }

    public void StartProgressRing()
    {
        if (IsShowingProgressRing())
        {
            return;
        }

        var host = _target ?? SeltaVo.App.Window?.Content as FrameworkElement;
        if (host?.XamlRoot == null)
        {
            // Not in a live visual tree: there is nothing on screen to cover.
            return;
        }

        var ring = new ProgressRing
        {
            IsActive = true,
            Width = _ringSize,
            Height = _ringSize,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        if (RingColor != null)
        {
            ring.Foreground = RingColor;
        }

        var mask = new Grid
        {
            Background = new SolidColorBrush(Colors.Transparent),
            Width = host.ActualWidth + 2 * _padding,
            Height = host.ActualHeight + 2 * _padding,
        };
        mask.Children.Add(ring);

        var origin = host.TransformToVisual(null).TransformPoint(new Point(0, 0));
        _popup = new Popup
        {
            XamlRoot = host.XamlRoot,
            Child = mask,
            HorizontalOffset = origin.X - _padding,
            VerticalOffset = origin.Y - _padding,
        };
        _popup.IsOpen = true;
    }

    public void StopProgressRing()
    {
        if (_popup == null)
        {
            return;
        }

        _popup.IsOpen = false;
        _popup.Child = null;
        _popup = null;
    }

    public bool IsShowingProgressRing()
    {
        return _popup != null && _popup.IsOpen;
    }
}
