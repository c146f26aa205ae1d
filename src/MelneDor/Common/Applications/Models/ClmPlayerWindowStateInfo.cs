/*
 * Tracks whether a window started in present mode and whether it is in it now. The current flag
 * starts equal to the initial one and is the only value that can change afterwards, while the
 * window handle stays fixed.
 */
using System;
using MelneDor.Common.Applications.Resources;

namespace MelneDor.Common.Applications.Models
{
    public class ClmPlayerWindowStateInfo
    {
        public bool IsInitialStatePresentMode { get; }
        public bool IsCurrentStatePresentMode { get; set; }
        public IntPtr WindowId { get; }

        public ClmPlayerWindowStateInfo(bool isInitialStatePresentMode, IntPtr windowId)
        {
            IsInitialStatePresentMode = isInitialStatePresentMode;
            IsCurrentStatePresentMode = isInitialStatePresentMode;
            WindowId = windowId;
        }
    }
}
