/*
 * Names whether a length is measured vertically or horizontally.
 */
namespace Tortenex.CrmDesktop.DisplayFunctions;

public enum LengthDirection
{
    Vertical = 0,
    Horizontal = 1
}
