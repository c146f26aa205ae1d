using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Represents the request model used to create a Microsoft Teams meeting.
    /// This class contains the necessary information to schedule a Teams meeting in Sales Cloud.
    /// </summary>
    public class MSTeamsCreateRequest
    {
        /// <summary>
        /// The remote provider associated with the request.
        /// </summary>
        [JsonProperty("remoteProvider")]
        public string RemoteProvider { get; set; }

        /// <summary>
        /// The URL of the remote provider.
        /// </summary>
        [JsonProperty("providerUrl")]
        public string ProviderUrl { get; set; }

        /// <summary>
        /// The description or agenda of the Teams meeting.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The start time of the Teams meeting in UTC format.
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
        public MSTeamsCreateRequest() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSTeamsCreateRequest"/> class with the specified parameters.
        /// </summary>
        /// <param name="remoteProvider">The remote provider of the Teams meeting.</param>
        /// <param name="providerUrl">The URL of the provider.</param>
        /// <param name="description">The description or agenda of the Teams meeting.</param>
        /// <param name="scheduledStart">The scheduled start time of the Teams meeting in UTC format.</param>
        /// <param name="durationMinutes">The duration of the Teams meeting in minutes.</param>
        public MSTeamsCreateRequest(string remoteProvider, string providerUrl, string description, string scheduledStart, int durationMinutes)
        {
            // Values are stored unchanged; scheduledStart is not parsed or checked to be UTC.
            RemoteProvider = remoteProvider;
            ProviderUrl = providerUrl;
            Description = description;
            // Start stays a string, so its format is whatever the caller supplies.
            ScheduledStart = scheduledStart;
            // Duration is a non-nullable int, so an unset value serializes as 0 rather than being
            // omitted.
            ScheduledDurationMinutes = durationMinutes;
        }
    }
}
