using System.Collections.Generic;

namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Response object for the list of the remote signature attendees for a meeting.
    /// </summary>
    public class GetRemoteSignatureAttendeesResult : RemoteSignatureRequestResult
    {
        /// <summary>
        /// Returns a list of RemoteSignatureAttendees that contain all the attendees within the meeting.
        /// </summary>
        public List<RemoteSignatureAttendee> Attendees { get; set; }
    }

}
