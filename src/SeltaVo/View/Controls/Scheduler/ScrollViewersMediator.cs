/*
 * Keeps several ScrollViewers scrolled to the same vertical offset. Each ScrollClient wraps one
 * viewer and forwards its user-driven ViewChanged offsets to the mediator, which passes them to
 * every other registered client. A client does not register itself, so AddClient must be called
 * for it to receive offsets.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Scheduler;

public class ScrollViewersMediator
{
    private System.Collections.Generic.List<ScrollClient> _clients = new System.Collections.Generic.List<ScrollClient>();

    public ScrollViewersMediator()
    {
    }

    public void AdjustScrollingOffset(ScrollClient originator, double offset)
    {
        foreach (var client in _clients)
        {
            // The originator is skipped so it does not scroll itself again.
            if (client != originator)
            {
                client.ReceiveFromMediator(offset);
            }
        }
    }

    public void AddClient(ScrollClient client)
    {
        // Null and duplicate clients are ignored, so no client receives the same offset twice.
        if (client != null && _clients.Contains(client) == false)
        {
            _clients.Add(client);
        }
    }

    public void CleanUp()
    {
        foreach (var client in _clients)
        {
            // Each client is detached from its ScrollViewer before the list is emptied.
            client.CleanUp();
        }
        
        _clients.Clear();
    }
}

[System.Diagnostics.DebuggerDisplay("Name = {Name} Offset = {ClientVerticalOffset} MaxOffset = {ClientMaxOffset}")]
public class ScrollClient
{
    private readonly ScrollViewersMediator _mediator = null;
    private readonly ScrollViewer _scrollViewer = null;
    /// <summary>
    /// Set while a mediator-driven scroll is in progress, so this viewer's resulting ViewChanged
    /// events are swallowed instead of being sent back out.
    /// </summary>
    private bool _isApplyingMediatorOffset = false;

    public string Name { get; private set; }

    public ScrollClient(ScrollViewer scrollViewer, ScrollViewersMediator mediator, string name)
    {
        _mediator = mediator;
        _scrollViewer = scrollViewer;
        // Removing the handler before adding it keeps it from being attached twice to this viewer.
        _scrollViewer.ViewChanged -= _scrollViewer_ViewChanged;
        _scrollViewer.ViewChanged += _scrollViewer_ViewChanged;

        Name = name;
    }

    public void SendToMediator(double offset)
    {
        _mediator.AdjustScrollingOffset(this, offset);
    }

    public void ReceiveFromMediator(double offset)
    {
        // Scrolls with animation disabled so followers jump straight to the offset; the ViewChanged
        // this raises is not relayed back, so the originator is not pulled to a clamped offset.
        double target = System.Math.Max(0, System.Math.Min(offset, _scrollViewer.ScrollableHeight));
        // For example, with the viewer at 0 and ScrollableHeight 300, an offset of 120 gives a
        // target of 120, which differs from 0, so the flag is set. When the viewer is already at
        // that target, the flag stays clear.
        if (target != _scrollViewer.VerticalOffset)
        {
            _isApplyingMediatorOffset = true;
        }
        _scrollViewer.ChangeView(null, offset, null, true);
    }

    public void CleanUp()
    {
        _scrollViewer.ViewChanged -= _scrollViewer_ViewChanged;
    }

    private void _scrollViewer_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
    {
        if (_isApplyingMediatorOffset)
        {
            // Intermediate events are dropped while the flag stays set. The final event clears it,
            // so later user scrolling is relayed again.
            if (!e.IsIntermediate)
            {
                _isApplyingMediatorOffset = false;
            }
            return;
        }

        ScrollViewer scrollViewer = sender as ScrollViewer;
        if (scrollViewer != null)
        {
            SendToMediator(scrollViewer.VerticalOffset);
        }
    }

    public double ClientVerticalOffset
    {
        get
        {
            return _scrollViewer.VerticalOffset;
        }
    }
    public double ClientMaxOffset
    {
        get
        {
            return _scrollViewer.ScrollableHeight;
        }
    }
}
