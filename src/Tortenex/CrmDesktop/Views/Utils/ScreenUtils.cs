/*
 * Answers display questions for one WindowBase: which monitor it is on, that monitor's work area
 * and bounds, and the window's position. It also switches the window's WindowState. The monitor
 * comes from Display.FindFromWindowHandle. CurrentDisplay caches it on first use and only
 * UpdateScreen refreshes it, while GetCurrentScreenBounds looks it up again each time. Lookups
 * that throw yield null or 0 instead.
 */
using Microsoft.UI.Xaml;
using System;
using DisplayFunctions;
using Microsoft.UI.Windowing;
using Tortenex.CrmDesktop.Views.Windows;
using Windows.Graphics;
using Windows.Graphics.Display;

using Vanara.PInvoke;
using Windows.Foundation;
using WindowState = Tortenex.CrmDesktop.Views.Windows.WindowState;

namespace Tortenex.CrmDesktop.Views.Utils;

public class ScreenUtils: IDisposable
{
    private WindowBase _window;
    /// <summary>
    /// Null until first read or when the lookup failed; a null value is looked up again on the next
    /// read of CurrentDisplay.
    /// </summary>
    private DisplayInfo _currentDisplay;

    public DisplayInfo CurrentDisplay
    {
        get
        {
            if (_currentDisplay == null)
            {
                _currentDisplay = GetScreen();
            }

            return _currentDisplay;
        }
    }
    
    public int NumberOfScreens
    {
        get
        {
            // Queried on every read, not cached.
            return Display.GetAllScreens().Count;
        }
    }
    
    public Rect WorkArea
    {
        get
        {
            // With one monitor, or when the window's monitor is unknown, falls back to
            // Display.WorkArea(); otherwise copies the cached monitor's WorkingArea, which is only
            // as current as the last UpdateScreen.
            if (NumberOfScreens == 1 || CurrentDisplay == null)
            {
                return Display.WorkArea();
            }
            
            return new Rect(
                CurrentDisplay.WorkingArea.X,
                CurrentDisplay.WorkingArea.Y,
                CurrentDisplay.WorkingArea.Width,
                CurrentDisplay.WorkingArea.Height
                );
        }
    }
    
    public ScreenUtils(WindowBase window)
    {
        _window = window;
    }
    
    public void UpdateScreen()
    {
        _currentDisplay = GetScreen();
    }

    public DisplayInfo GetScreen()
    {
        try
        {
            return Display.FindFromWindowHandle(_window.WindowHandle);
        }
        catch (Exception e)
        {
            return null;
        }
    }

    public double GetMaximizedScreenHeight()
    {
        // Only a single-monitor setup or the primary monitor gets a concrete height; any other
        // monitor, and an unknown one when several exist, gives PositiveInfinity.
        if (NumberOfScreens == 1 || (CurrentDisplay != null && CurrentDisplay.Primary))
        {
            return Display.WorkArea().Height;
        }
        
        return double.PositiveInfinity;
    }

    /// <summary>
    /// Returns the AppWindow's X position, or 0 if reading it throws.
    /// </summary>
    public double GetWindowActualLeft(Microsoft.UI.Xaml.Window window)
    {
        try
        {
            return window.AppWindow.Position.X;
        }
        catch (Exception e)
        {
            return 0;
        }
    }

    /// <summary>
    /// Reads the top of the window position and returns 0 if the read fails.
    /// </summary>
    public double GetWindowActualTop(Microsoft.UI.Xaml.Window window)
    {
        try
        {
            return window.AppWindow.Position.Y;
        }
        catch (Exception e)
        {
            return 0;
        }
    }

    public Rect GetCurrentScreenBounds(bool excludeTaskbar, bool adjustForDpiScaling = true)
    {
        //workaround to fix window placement when passing from a screem to another
        //with a different DPI appling  a ratio to the window top left placement
        var screen = GetScreen();
        Rect rect = excludeTaskbar ? screen.WorkingArea : screen.Bounds;
        if (adjustForDpiScaling)
        {
            DpiScale dpiScale = Display.GetWindowDPIScale(_window.WindowHandle);
            // Each value is divided by the window's DPI scale and truncated to int; e.g. an area
            // at left 1920 that is 3840 wide, at scale 1.5, becomes left 1280 and width 2560.
            rect = new Rect((int) (rect.Left / dpiScale.DpiScaleX), (int) (rect.Top / dpiScale.DpiScaleY), (int)(rect.Width /  dpiScale.DpiScaleX),
                (int) (rect.Height / dpiScale.DpiScaleY));
        }
        return rect;
    }

    public void MaximizeWindow()
    {
        // An already maximized window is first set to Restored so that the following assignment is
        // a change of state rather than a repeat.
        if(_window.WindowState == WindowState.Maximized)
        {
            _window.WindowState = WindowState.Restored;
        }
        _window.WindowState = WindowState.Maximized;
    }

    public void FullScreen()
    {
        // Same restore-then-set order as MaximizeWindow, for full screen.
        if(_window.WindowState == WindowState.FullScreen)
        {
            _window.WindowState = WindowState.Restored;
        }
        _window.WindowState = WindowState.FullScreen;
    }

    public void RestoreWindow()
    {
        _window.WindowState = WindowState.Restored;
    }

    public void Dispose()
    {
        // Only the window reference is released; members that use _window are not to be called
        // afterwards.
        _window = null;

    }
}
