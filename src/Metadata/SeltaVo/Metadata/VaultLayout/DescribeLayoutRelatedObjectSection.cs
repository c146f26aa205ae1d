/*
 * Related-object section of a layout. It holds the relationship and related object it lists, the
 * names of the columns to show, a type string, a criteria string and a flag read from
 * preventRecordCreate. All strings and the array default to empty values.
 */
using System;
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultLayout
{
    [System.Diagnostics.DebuggerDisplay("DescribeLayoutRelatedObjectSection - {Title} ({Type}) - {RelatedObject} - {Relationship} - IsPreventRecordCreate is {IsPreventRecordCreate}")]
    public class DescribeLayoutRelatedObjectSection : DescribeLayoutSection
    {
        public override DescribeLayoutSectionType DescribeLayoutSectionType => DescribeLayoutSectionType.RelatedObject;

        [JsonProperty("relationship")]
        public string Relationship { get; set; } = string.Empty;

        [JsonProperty("relatedObject")]
        public string RelatedObject { get; set; } = string.Empty;

        [JsonProperty("columns")]
        public string[] Columns { get; set; } = Array.Empty<string>();

        /// <summary>
        /// False when the JSON omits preventRecordCreate.
        /// </summary>
        [JsonProperty("preventRecordCreate")]
        public bool IsPreventRecordCreate { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// The JSON key is criteriaVql even though the property is named CriterialVql, so renaming
        /// the property does not change the wire format.
        /// </summary>
        [JsonProperty("criteriaVql")]
        public string CriterialVql { get; set; } = string.Empty;
    }
}
