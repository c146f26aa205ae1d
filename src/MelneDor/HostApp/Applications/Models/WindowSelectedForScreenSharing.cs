/*
 * Payload naming a window by native handle plus two sharing options. All three values are set once
 * in the constructor and exposed only through getters.
 */
using System;

namespace MelneDor.HostApp.Applications.Models;

public class WindowSelectedForScreenSharing
{
    public IntPtr WindowId { get; }
    public bool ShareComputerSound { get; }
    public bool OptimizeForFullScreenVideoClip { get; }

    public WindowSelectedForScreenSharing(IntPtr windowId, bool shareComputerSound, bool optimizeForFullScreenVideoClip)
    {
        WindowId = windowId;
        ShareComputerSound = shareComputerSound;
        OptimizeForFullScreenVideoClip = optimizeForFullScreenVideoClip;
    }
}
