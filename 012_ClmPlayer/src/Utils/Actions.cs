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
    ResetZoom
}
