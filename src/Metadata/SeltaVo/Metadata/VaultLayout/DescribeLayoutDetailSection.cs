/*
 * Detail section of a layout. It reports the Detail section type and carries a column count, its
 * layout items and a type string read from JSON. Columns is 0 and Items is an empty array when the
 * JSON omits them.
 */
using System;
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultLayout
{
    public class DescribeLayoutDetailSection : DescribeLayoutSection
    {
        public override DescribeLayoutSectionType DescribeLayoutSectionType => DescribeLayoutSectionType.Detail;

        [JsonProperty("columns")]
        public int Columns { get; set; }

        [JsonProperty("items")]
        public DescribeLayoutItem[] Items { get; set; } = Array.Empty<DescribeLayoutItem>();

        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
    }
}
