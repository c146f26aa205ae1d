/*
 * Holds one entry of an object description's "columnList" array, filled by Newtonsoft.Json from
 * the keys named in the JsonProperty attributes. It carries audit fields, name and type,
 * compression, ordering, label, nullability and a default value.
 */
using Newtonsoft.Json;
using System;

namespace SeltaVo.Sync.Nitro
{
    public class DescribeNitroObjectColumn
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("createdDate")]
        public string CreatedDate { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string LastModifiedBy { get; set; }

        [JsonProperty("lastModifiedDate")]
        public string LastModifiedDate { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("compression")]
        public string Compression { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// A JSON entry without "colOrder" leaves this at 0, just as a missing "enabled" or
        /// "notNull" leaves that flag false.
        /// </summary>
        [JsonProperty("colOrder")]
        public int ColOrder { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("notNull")]
        public bool NotNull { get; set; }

        [JsonProperty("default")]
        public string Default { get; set; }
    }
}
