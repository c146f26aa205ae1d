/*
 * A vertical direction with None first, so an unset value is zero and means none.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public enum Direction
{
    None,
    Up,
    Down
}
