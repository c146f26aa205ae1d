/*
 * Holds one object description read from JSON by Newtonsoft.Json. Each property takes the value of
 * the key named in its JsonProperty attribute: audit fields, naming, key and distribution
 * settings, a backup value, an enabled flag and the object's column descriptions.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SeltaVo.Sync.Nitro
{
    public class DescribeNitroObject
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Dates stay as the raw JSON text, and nothing here parses them.
        /// </summary>
        [JsonProperty("createdDate")]
        public string CreatedDate { get; set; }

        [JsonProperty("lastModifiedBy")]
        public string LastModifiedBy { get; set; }

        [JsonProperty("lastModifiedDate")]
        public string LastModifiedDate { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("primaryKey")]
        public string PrimaryKey { get; set; }

        [JsonProperty("distStyle")]
        public string DistStyle { get; set; }

        [JsonProperty("distKey")]
        public string DistKey { get; set; }

        [JsonProperty("interleavedKey")]
        public string InterleavedKey { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("tableName")]
        public string TableName { get; set; }

        [JsonProperty("backup")]
        public string Backup { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Each element of the JSON "columnList" array becomes a DescribeNitroObjectColumn. If the
        /// key is missing, the property keeps its default of null.
        /// </summary>
        [JsonProperty("columnList")]
        public IEnumerable<DescribeNitroObjectColumn> Columns { get; set; }
    }
}
