namespace ClmPlayer.Utils;

public enum Actions
{
    None,
    ContextMenu,
    PreviousSlide,
    NextSlide,
    LastSlide,
    SlideTray,
    Exit,
    FocusPreviousSlide,
    FocusNextSlide,
    FocusedSlide,
    MouseMove,
    ZoomIn,
    ZoomOut,
    ResetZoom,
    // A new presentation is started while this one is open (ClmPlayerContainerPageVM first closes its popups).
    eStartNewPres
}
