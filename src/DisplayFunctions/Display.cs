/*
 * Queries the Windows monitor and DPI APIs and turns the results into DisplayInfo and DpiScale
 * values. GetAllScreens enumerates every monitor and builds one DisplayInfo for each through
 * ConvertMonitorInfoToDisplayInfo. The primary-screen and point lookups then scan that freshly
 * built list. FindFromWindowHandle asks for the window's monitor directly and falls back to the
 * primary screen. The DPI helpers divide the reported DPI by 96, and no state is kept between
 * calls, so every lookup enumerates the monitors again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Tortenex.CrmDesktop.WindowsFunctions;
using Vanara.PInvoke;
using Windows.Foundation;
using User32 = Vanara.PInvoke.User32;


namespace DisplayFunctions;



public static class Display
{
    private const string PRIMARYFLAG = "PInvoke.User32.MONITORINFO_Flags.MONITORINFOF_PRIMARY";


    public static Rect WorkArea()
    {
        RECT r = new RECT();
        User32.SystemParametersInfo(User32.SPI.SPI_GETWORKAREA, out r);
        return new Rect(r.X, r.Y, r.Width, r.Height);
    }

    /// <summary>
    /// The window's DPI is rebuilt from its scale before asking for the drag threshold, e.g. 144
    /// DPI gives 1.5, then 1.5 * 96 = 144.
    /// </summary>
    public static Point GetMinimumDragDistance(IntPtr hwnd)
    {
        DpiScale dpi = GetWindowDPIScale(hwnd);
        int cx = User32.GetSystemMetricsForDpi(User32.SystemMetric.SM_CXDRAG, (uint)(dpi.DpiScaleY * DPI_SCALE));
        int cy = User32.GetSystemMetricsForDpi(User32.SystemMetric.SM_CYDRAG, (uint)(dpi.DpiScaleY * DPI_SCALE));

        return new Point(cx, cy);
    }


    /// <summary>
    /// Returns an empty string when no monitor carries the primary flag; if several did, the last
    /// one enumerated would win.
    /// </summary>
    public static string FindPrimaryScreenName()
    {
        List<DisplayInfo> displays = GetAllScreens();

        string name = string.Empty;

        foreach (DisplayInfo display in displays)
        {
            if (display.Primary)
            {
                name = display.DeviceName;
            }
        }

        return name;
    }


    /// <summary>
    /// Returns null when no enumerated monitor is marked primary.
    /// </summary>
    public static DisplayInfo FindPrimaryScreen()
    {
        List<DisplayInfo> displays = GetAllScreens();

        DisplayInfo info = null;

        foreach (DisplayInfo display in displays)
        {
            if (display.Primary)
            {
                info = display;
            }
        }

        return info;

    }


    private static bool isMutliMonitorSupported()
    {
        // SM_CMONITORS counts visible display monitors, so any nonzero count takes the per-monitor
        // path.
        return User32.GetSystemMetrics(User32.SystemMetric.SM_CMONITORS) != 0;
    }



    public static DisplayInfo FindFromWindowHandle(IntPtr handle)
    {
        if (isMutliMonitorSupported())
        {
            // get the screen that this window is currently on.
            HMONITOR monitor = User32.MonitorFromWindow(handle, User32.MonitorFlags.MONITOR_DEFAULTTONEAREST);
            User32.MONITORINFOEX monitorInfo = new User32.MONITORINFOEX();
            // cbSize must be set before GetMonitorInfo so the call knows the extended structure is
            // being filled, including the device name.
            monitorInfo.cbSize = (uint)Marshal.SizeOf(monitorInfo);
            if (User32.GetMonitorInfo(monitor, ref monitorInfo))
            {
                return ConvertMonitorInfoToDisplayInfo(monitor.DangerousGetHandle(), monitorInfo);
            }
            // If the monitor query fails, the primary screen is used instead of returning nothing.
            return FindPrimaryScreen();
        }
        else
        {
            // return the info for the primary screen, since there can't
            // be more than one monitor on the sytem.
            return FindPrimaryScreen();
        }

    }


    public static DisplayInfo FindFromPoint(Point point)
    {
        // get the screen that this window is currently on.
        HMONITOR monitor = User32.MonitorFromPoint(new POINT((int)point.X, (int)point.Y), User32.MonitorFlags.MONITOR_DEFAULTTONEAREST);
        List<DisplayInfo> screens = GetAllScreens();

        DisplayInfo info = null;

        foreach (DisplayInfo display in screens)
        {
            // The handle is matched against a fresh enumeration, so info stays null if the monitor
            // is not in it.
            if (display.hMonitor == monitor.DangerousGetHandle())
            {
                info = display;
            }
        }

        return info;
    }


    public static List<DisplayInfo> GetAllScreens()
    {
        List<DisplayInfo> col = new List<DisplayInfo>();

        // The callback runs synchronously inside EnumDisplayMonitors, so col is complete when that
        // call returns.
        Tortenex.CrmDesktop.WindowsFunctions.Delegates.EnumMonitors callback = (IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData) => {
            User32.MONITORINFOEX info = new User32.MONITORINFOEX();
            info.cbSize = (uint)Marshal.SizeOf(info);
            var s = hMonitor;

            // A monitor whose info cannot be read is skipped rather than added with empty data.
            if (User32.GetMonitorInfo(s, ref info))
            {
                DisplayInfo di = ConvertMonitorInfoToDisplayInfo(hMonitor, info);
                col.Add(di);
            }

            // Returning true keeps the enumeration going over the remaining monitors.
            return true;
        };

        // Null device context and clip rectangle enumerate all monitors on the desktop.
        Tortenex.CrmDesktop.WindowsFunctions.User32.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, callback, IntPtr.Zero);

        return col;
    }


    private static DisplayInfo ConvertMonitorInfoToDisplayInfo(IntPtr hMonitor, User32.MONITORINFOEX mi)
    {
        // Equality rather than a bit test works because primary is the only flag MONITORINFO
        // defines.
        bool primaryDisplay = mi.dwFlags == User32.MonitorInfoFlags.MONITORINFOF_PRIMARY;

        // Sizes come from edge differences, so a monitor left of the primary with left -1920 and
        // right 0 is 1920 wide.
        return new DisplayInfo()
        {
            ScreenWidth = mi.rcMonitor.right - mi.rcMonitor.left,
            ScreenHeight = mi.rcMonitor.bottom - mi.rcMonitor.top,
            DeviceName = new string(mi.szDevice.AsSpan()),
            WorkingArea = new Rect()
            {
                X = mi.rcWork.X,
                Y = mi.rcWork.Y,
                Width = mi.rcWork.Width,
                Height = mi.rcWork.Height
            },
            Bounds = new Rect()
            {
                X = mi.rcMonitor.X,
                Y = mi.rcMonitor.Y,
                Width = mi.rcMonitor.Width,
                Height = mi.rcMonitor.Height
            },
            Primary = primaryDisplay,
            hMonitor = hMonitor
        };
    }



    public static double DPI_SCALE
    {
        get
        {
            // windows UI standard is 96
            // the DPI Scale must be relative to that.
            return 96.0;
        }
        
    }



    public static DpiScale GetWindowDPIScale(IntPtr hwnd)
    {

        try
        {
            // A window at 120 DPI gives a scale of 120 / 96 = 1.25 on both axes.
            uint iDPIScale = User32.GetDpiForWindow(hwnd);
            DpiScale dpiScale = new DpiScale();
            dpiScale.DpiScaleX = (iDPIScale / DPI_SCALE);
            dpiScale.DpiScaleY = (iDPIScale / DPI_SCALE);
            return dpiScale;
        }
        catch
        {
            // Any exception from the DPI query yields an unscaled 1.0 result.
            return new DpiScale()
            {
                DpiScaleX = 1.0,
                DpiScaleY = 1.0
            };
        }
    }


    public static DpiScale GetScreenDPIScale(HMONITOR hScreen)
    {
        try
        {
            // get monitor DPI
            if (SHCore.GetDpiForMonitor(hScreen, SHCore.MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out var dpiX, out var dpiY) == HRESULT.S_OK)
            {
                DpiScale dpiScale = new DpiScale();
                dpiScale.DpiScaleX = (dpiX / DPI_SCALE);
                dpiScale.DpiScaleY = (dpiY / DPI_SCALE);
                return dpiScale;
            }
        }
        catch
        {
        }

        return new DpiScale()
        {
            DpiScaleX = 1.0,
            DpiScaleY = 1.0
        };
    }



    public static Point ClientToScreen(IntPtr hwnd, Point pt)
    {
        POINT xpt = new POINT((int)pt.X, (int)pt.Y);
        // The point is converted in place through the ref argument.
        User32.ClientToScreen(hwnd, ref xpt);

        return new Point(xpt.X, xpt.Y);
    }
}


/// <summary>
/// Scale factors relative to 96 DPI, where 1.0 means unscaled.
/// </summary>
public struct DpiScale
{
    public double DpiScaleX;
    public double DpiScaleY;

}
