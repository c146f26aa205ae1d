/*
 * Names the two states a mouse button can be in.
 */
namespace Tortenex.CrmDesktop.DisplayFunctions;

public enum MouseButtonState
{
    Released,
    Pressed
}
