using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using PInvoke;
using WinUIEx;

namespace SeltaVo.Service;

/// <summary>
/// Sets the icon and title and greys out the system menu Close item.
/// </summary>
public static class WindowInitializationHelper
{
    // Constants
    private const uint MF_BYCOMMAND = 0x00000000;
    /// <summary>
    /// Combined with MF_BYCOMMAND (zero), SC_CLOSE is treated as a command id rather than a menu
    /// position.
    /// </summary>
    private const uint MF_GRAYED = 0x00000001;
    private const uint SC_CLOSE = 0xF060;

    // Native methods
    [DllImport("user32.dll")]
    private static extern bool EnableMenuItem(nint hMenu, uint uIDEnableItem, uint uEnable);

    [DllImport("user32.dll")]
    private static extern nint DestroyMenu(nint hWnd);

    // Method to initialize window properties
    public static void InitializeWindow(WindowEx window)
    {
        // Get the HWND for this window
        nint hwnd = window.GetWindowHandle();

        // Get AppWindow for better title bar and icon control
        var appWindow = window.AppWindow;

        // Set the icon and title
        appWindow.SetIcon(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", "CRMDesktopResources", "Logos", "VaultLogo.ico"));

        // Set after the icon so that both come from AppWindow.
        appWindow.Title = "Vault CRM";

        // Disable close button
        nint hMenu = PInvoke.User32.GetSystemMenu(hwnd, false);
        if (hMenu != nint.Zero)
        {
            // Only the system menu Close entry is greyed, through its command id.
            EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
        }
    }
}
