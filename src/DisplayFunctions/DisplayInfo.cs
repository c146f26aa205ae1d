using System;
using Windows.Foundation;

namespace DisplayFunctions;

/// <summary>
/// One monitor as Display reports it: sizes and rectangles in physical pixels, hMonitor the raw
/// monitor handle for comparing monitors.
/// </summary>
public class DisplayInfo
{
    public int ScreenWidth { get; set; }
    public int ScreenHeight { get; set; }
    public string DeviceName { get; set; }
    public Rect WorkingArea { get; set; }
    public Rect Bounds { get; set; }
    public bool Primary { get; set; }
    public IntPtr hMonitor { get; set; }
}
