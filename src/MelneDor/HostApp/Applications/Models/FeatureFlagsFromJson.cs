/*
 * Reads a JSON object of flag names to true or false under "permissions".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelneDor.HostApp.Applications.Models
{
    public class FeatureFlagsFromJson
    {
       
        [JsonProperty("permissions")]
        public Dictionary<string, bool> Permissions { get; set; } 
    }
}
