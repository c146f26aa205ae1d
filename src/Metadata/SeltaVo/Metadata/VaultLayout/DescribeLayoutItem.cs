/*
 * One item inside a detail section: its component type, the field, control or reference it names,
 * flags for required and read-only, and a free-form property bag. The JSON gives the component
 * type as an enum name rather than a number.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Metadata.SeltaVo.Metadata.VaultLayout
{
    [System.Diagnostics.DebuggerDisplay("DescribeLayoutItem - Type: {Type}, Field: {Field}, Control: {ControlName}")]
    public class DescribeLayoutItem
    {
        /// <summary>
        /// StringEnumConverter matches the JSON string against the enum member names. A string that
        /// matches no member makes deserialization fail.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LayoutComponentType Type { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; } = string.Empty;

        [JsonProperty("controlName")]
        public string ControlName { get; set; } = string.Empty;

        [JsonProperty("reference")]
        public string Reference { get; set; } = string.Empty;

        [JsonProperty("required")]
        public bool Required { get; set; }

        [JsonProperty("readOnly")]
        public bool ReadOnly { get; set; }

        [JsonProperty("properties")]
        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Computed from Type and never stored; it is true only when Type is Spacer.
        /// </summary>
        public bool IsPlaceholder { get => Type == LayoutComponentType.Spacer; }

        /// <summary>
        /// This is not part of the JSON, so it stays null until code assigns it after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public KnownControlReference? KnownControlReference { get; set; }
    }
}
