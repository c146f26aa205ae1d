/*
 * Describes the JSON body returned for a speaker's recent events: a response status string and a
 * list of events, each with name, start time, speaker status and owner name. Newtonsoft maps each
 * property through its JsonProperty name.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

namespace SeltaVo.ViewModel.EM
{
    public class EMSpeakerRecentEventsResponse
    {
        [JsonProperty("responseStatus")]
        public string ResponseStatus { get; set; } = null!;

        [JsonProperty("data")]
        public List<RecentEvent> Data { get; set; } = null!;

        public class RecentEvent
        {
            [JsonProperty("name")]
            public string Name { get; set; } = null!;

            [JsonProperty("startTime")]
            public DateTime StartTime { get; set; }

            [JsonProperty("eventSpeakerStatus")]
            public string EventSpeakerStatus { get; set; } = null!;

            [JsonProperty("ownerName")]
            public string OwnerName { get; set; } = null!;
            
            /// <summary>
            /// Never read from or written to JSON, so after deserialization it keeps its null
            /// initializer until other code assigns it.
            /// </summary>
            [JsonIgnore]
            public string TranslatedStatus { get; set; } = null!;
        }
    }
}
