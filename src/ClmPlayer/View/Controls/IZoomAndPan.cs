/*
 * Extends IZoom with pan and rotation switches, availability checks for rotate actions, the
 * current rotation, the pointer point and cleanup.
 */
using Microsoft.UI.Input;

namespace ClmPlayer.View.Controls;

public interface IZoomAndPan: IZoom
{
    bool IsZoomAndPanEnabled { get; set; }
    bool IsRotationEnabled { get; set; }

    bool IsRotateActionAvailable(RotateAction rotateAction);
    void Rotate(RotateAction rotateAction);
    RotationState Rotation { get; set; }

    PointerPoint CurrentPointerPoint { get; set; }

    void CleanUp();
}
