/*
 * Prism events for Zoom screen sharing: one carries the new sharing status from the SDK wrapper
 * type, and the other carries a boolean for pausing or resuming sharing.
 */
using Prism.Events;
using System;

namespace MelneDor.Common.Applications.Models.Events
{
    public class ZoomSharingStatusChangedEvent : PubSubEvent<ZoomSharingStatusChangedArguments>
    {
    }

    public class ZoomSharingStatusChangedArguments
    {
        public ZOOM_SDK_WRAP.SharingStatus Status { get; set; }

        public ZoomSharingStatusChangedArguments(ZOOM_SDK_WRAP.SharingStatus status)
        {
            this.Status = status;
        }
    }

    public class ZoomSharingPauseResumeEvent : PubSubEvent<Boolean>
    {

    }
}
