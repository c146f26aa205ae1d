/*
 * Carries a native window handle; unlike WindowSelectedForScreenSharing, its property stays
 * publicly settable.
 */
using System;
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models
{
    public class ZoomSharingStartedArguments
    {
        public ZoomSharingStartedArguments(IntPtr windowId)
        {
            WindowId = windowId;
        }
        public IntPtr WindowId { get; set; }
    }
}
