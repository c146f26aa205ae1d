/*
 * Models a permissions listing: a status string and a list of named permission entries, each with
 * its value, link and timestamps.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace DataModelsShared.RemoteMeeting
{
    public class EngageGroupPermissions
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Read from the JSON key "data", not "permissions"; null if that key is missing.
        /// </summary>
        [JsonProperty("data")]
        public List<Permission> Permissions { get; set; }
        public class Permission
        {
            [JsonProperty("id")]
            public int Id { get; set; }
            /// <summary>
            /// Filled from the key "modified".
            /// </summary>
            [JsonProperty("modified")]
            public string LastModified { get; set; }
            [JsonProperty("link")]
            public string Link { get; set; }
            [JsonProperty("created")]
            public string Created { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("value")]
            public string Value { get; set; }
        }
    }
}
