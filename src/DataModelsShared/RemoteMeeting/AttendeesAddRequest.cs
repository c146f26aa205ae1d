using System.Collections.Generic;
using Newtonsoft.Json;

/*  
 * Represents a POST request to add an attendee to a Remote Meeting
 *  POST /objects/remote_meeting__v/{remote-meeting_id}/attendees
 */
namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Body for adding attendees to a remote meeting, which is serialized as {"attendees": [...]}.
    /// </summary>
    public class AttendeesAddRequest
    {
        public AttendeesAddRequest()
        {
            // The list starts empty so callers can add to it without a null check.
            Attendees = new List<Attendee>();
        }

        [JsonProperty("attendees")]
        public List<Attendee> Attendees { get; set; }
    }
}
