/*
 * Rotation result; None is 0, the default for an unset field.
 */
namespace ClmPlayer.View.Controls;

public enum RotationState
{
    None,
    Left,
    Right,
    Down
}
