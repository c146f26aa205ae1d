/*
 * Chevron directions for a button; values start at 1, so default(0) matches none of them.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public enum DSButtonChevronType
{
    Up = 1,
    Down,
    Left,
    Right
}
