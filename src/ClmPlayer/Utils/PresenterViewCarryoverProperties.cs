using MelneDor.Common.Applications.Models.Events;
using Tortenex.CrmDesktop.Common.Features;
using Rect = System.Windows.Rect;

namespace ClmPlayer.Utils;

/// <summary>
/// What a CLM player hands on to the next one about the presenter view: whether it was open, and the slideshow
/// window's normal-view state to restore when the presenter view closes.
/// </summary>
public class PresenterViewCarryoverProperties
{
    public NormalViewWindowState NormalViewWindowState { get; set; }

    public ClmInitialPresenterViewState OpenState { get; set; }
}

/// <summary>
/// The slideshow window's state (view state and position) before the presenter view opened, which
/// PresenterView restores when it closes.
/// </summary>
public class NormalViewWindowState
{
    public ClmPlayerWindowState _viewState;

    public Rect _windowPos;

    public bool _wasPresenterViewOpen;
}
