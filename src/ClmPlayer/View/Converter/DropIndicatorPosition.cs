/*
 * Drop indicator sides; None is 0 and so the default value.
 */
namespace ClmPlayer.View.Converter;

public enum DropIndicatorPosition
{
    None,
    Left,
    Top,
    Right,
    Bottom
}
