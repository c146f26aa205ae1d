using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Represents the request model used to update a Microsoft Teams meeting.
    /// This class contains the necessary information to update a scheduled Teams meeting in Sales Cloud.
    /// </summary>
    public class MSTeamsUpdateRequest
    {
        /// <summary>
        /// The description or agenda of the scheduled Teams meeting.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The scheduled start time of the Teams meeting in UTC format.
        /// </summary>
        [JsonProperty("scheduledStart")]
        public string ScheduledStart { get; set; }

        /// <summary>
        /// The duration of the Teams meeting in minutes.
        /// </summary>
        [JsonProperty("scheduledDurationMinutes")]
        public int ScheduledDurationMinutes { get; set; }

        /// <summary>
        /// Default constructor for serialization and deserialization purposes.
        /// </summary>
        public MSTeamsUpdateRequest() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSTeamsUpdateRequest"/> class with the specified parameters.
        /// </summary>
        /// <param name="description">The description or agenda of the scheduled Teams meeting.</param>
        /// <param name="scheduledStart">The scheduled start time of the Teams meeting in UTC format.</param>
        /// <param name="durationMinutes">The duration of the Teams meeting in minutes.</param>
        public MSTeamsUpdateRequest(string description, string scheduledStart, int durationMinutes)
        {
            // No validation; description may be null and is then sent as null.
            Description = description;
            // Start remains a caller-formatted string; no conversion to UTC happens here.
            ScheduledStart = scheduledStart;
            // Minutes as a plain int; zero or negative values pass through unchanged.
            ScheduledDurationMinutes = durationMinutes;
        }
    }
}
