/*
 * Rotation commands; Left is 0 and so the default value.
 */
namespace ClmPlayer.View.Controls;

public enum RotateAction
{
    Left,
    Right,
    Reset
}
