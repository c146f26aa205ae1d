/*
 * Top-level describe-layout result, holding object type mappings and the layouts themselves. Each
 * array is empty when the JSON omits it.
 */
using System;
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultLayout
{
    public class DescribeLayoutResult
    {
        [JsonProperty("objectTypeMapping")]
        public ObjectTypeMapping[] ObjectTypeMappings { get; set; } = Array.Empty<ObjectTypeMapping>();

        [JsonProperty("layouts")]
        public DescribeLayout[] Layouts { get; set; } = Array.Empty<DescribeLayout>();
    }
}
