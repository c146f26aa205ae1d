/*
 * Holds one layout read from JSON: its name and its arrays of sections, actions and rules, each of
 * which is an empty array until set. The three typed views below are not stored. Each one filters
 * the single Sections array by the runtime type of each section, so a section shows up in a view
 * only if it was created as that class or a subclass of it.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Metadata.SeltaVo.Metadata.VaultLayout
{
    public class DescribeLayout
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("sections")]
        public DescribeLayoutSection[] Sections { get; set; } = Array.Empty<DescribeLayoutSection>();

        [JsonProperty("actions")]
        public DescribeLayoutAction[] Actions { get; set; } = Array.Empty<DescribeLayoutAction>();

        [JsonProperty("layoutRules")]
        public DescribeLayoutRule[] Rules { get; set; } = Array.Empty<DescribeLayoutRule>();

        [JsonIgnore]
        public IEnumerable<DescribeLayoutDetailSection> DetailSections => Sections.OfType<DescribeLayoutDetailSection>();

        [JsonIgnore]
        public IEnumerable<DescribeLayoutRelatedObjectSection> RelatedObjectSections => Sections.OfType<DescribeLayoutRelatedObjectSection>();

        /// <summary>
        /// This also yields DescribeLayoutAttachmentSection instances, because that class derives
        /// from DescribeLayoutControlSection.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<DescribeLayoutControlSection> ControlSections => Sections.OfType<DescribeLayoutControlSection>();
    }
}
