/*
 * Zoom commands; Reset is 0 and so the default value.
 */
namespace ClmPlayer.View.Controls;

public enum ZoomAction
{
    Reset,
    ZoomIn,
    ZoomOut
}
