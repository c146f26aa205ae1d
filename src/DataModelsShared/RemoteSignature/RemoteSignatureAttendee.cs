using System;

namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Single remote signature attendee with value indictating the attendee's meeting.
    /// </summary>
    public class RemoteSignatureAttendee
    {
        /// <summary>
        /// The attendee's Zoom User Id.
        /// </summary>
        public string ZoomUserId { get; set; }
        /// <summary>
        /// The signin types supported by the attendee's device.
        /// </summary>
        public string[] SupportedSigninTypes { get; set; }
    }

}
