/*
 * Describes the JSON body of the recent-events call so that Newtonsoft.Json can map its
 * responseStatus and data fields, including the nested list of events and the last-topic date,
 * onto typed objects.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// Response model for recent events API
    /// </summary>
    public class EMAttendeeRecentEventsResponse
    {
        [JsonProperty("responseStatus")]
        public string ResponseStatus { get; set; }

        [JsonProperty("data")]
        public EventData Data { get; set; }

        public class EventData
        {
            [JsonProperty("recentEvents")]
            public List<RecentEvent> RecentEvents { get; set; }

            /// <summary>
            /// Nullable, so the property stays null when the JSON value is null or the field is
            /// missing.
            /// </summary>
            [JsonProperty("lastTopic")]
            public DateTime? LastTopicDate { get; set; }
        }

        public class RecentEvent
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("startTime")]
            public DateTime StartTime { get; set; }

            [JsonProperty("attendeeStatus")]
            public string AttendeeStatus { get; set; }

            [JsonProperty("ownerName")]
            public string OwnerName { get; set; }

            /// <summary>
            /// JsonIgnore keeps this property out of serialization and deserialization, so it is
            /// null after parsing until code assigns it.
            /// </summary>
            [JsonIgnore]
            public string TranslatedStatus { get; set; }
        }
    }
}
