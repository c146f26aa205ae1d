/*
 * Names the mouse buttons, including the two extra side buttons.
 */
namespace Tortenex.CrmDesktop.DisplayFunctions;

public enum MouseButton
{
    Left,
    Middle,
    Right,
    XButton1,
    XButton2
}
