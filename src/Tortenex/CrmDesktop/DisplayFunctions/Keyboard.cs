using Vanara.PInvoke;
using Windows.System;
using static Vanara.PInvoke.User32;

namespace Tortenex.CrmDesktop.DisplayFunctions
{
    /// <summary>
    /// Modifier state is read from the calling thread's message queue through GetKeyState, so it
    /// matches the input messages already processed rather than the live keyboard.
    /// </summary>
    public static class Keyboard
    {
        /// <summary>
        /// Returns the current <see cref="VirtualKeyModifiers">VirtualKeyModifiers</see> states for <see cref="VirtualKeyModifiers.Control">Control</see>, <see cref="VirtualKeyModifiers.Menu">Alt (menu)</see>, <see cref="VirtualKeyModifiers.Shift">Shift</see>, and <see cref="VirtualKeyModifiers.Windows">Windows</see> OS key.
        /// </summary>
        /// <returns>The current <see cref="VirtualKeyModifiers">VirtualKeyModifiers</see> states for <see cref="VirtualKeyModifiers.Control">Control</see>, <see cref="VirtualKeyModifiers.Menu">Alt (menu)</see>, <see cref="VirtualKeyModifiers.Shift">Shift</see>, and <see cref="VirtualKeyModifiers.Windows">Windows</see>.</returns>
        public static VirtualKeyModifiers GetModifierKeys()
        {
            VirtualKeyModifiers modifierKey = VirtualKeyModifiers.None;
            // VK_SHIFT covers both left and right Shift, so one check is enough.
            if ((User32.GetKeyState((int)VK.VK_SHIFT) & 0x8000) != 0)
            {
                modifierKey |= VirtualKeyModifiers.Shift;
            }

            // VK_MENU is the Alt key and covers both sides.
            if ((User32.GetKeyState((int)VK.VK_MENU) & 0x8000) != 0)
            {
                modifierKey |= VirtualKeyModifiers.Menu;
            }

            if ((User32.GetKeyState((int)VK.VK_CONTROL) & 0x8000) != 0)
            {
                modifierKey |= VirtualKeyModifiers.Control;
            }

            // There is no combined Windows-key code, so the left and right keys are checked
            // separately and either one sets the flag.
            if ((User32.GetKeyState((int)VK.VK_LWIN) & 0x8000) != 0 || (User32.GetKeyState((int)VK.VK_RWIN) & 0x8000) != 0)
            {
                modifierKey |= VirtualKeyModifiers.Windows;
            }

            return modifierKey;
        }
    }
}
