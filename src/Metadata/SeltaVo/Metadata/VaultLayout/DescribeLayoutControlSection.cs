/*
 * Section built in code for a control. It carries the control type, lists of section properties
 * and signals, an array of field names and a key string. The collections start out empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultLayout
{
    [System.Diagnostics.DebuggerDisplay("DescribeLayoutControlSection - Name: {Name}, Title: {Title}")]
    public class DescribeLayoutControlSection : DescribeLayoutSection
    {
        public override DescribeLayoutSectionType DescribeLayoutSectionType => DescribeLayoutSectionType.Control;

        public DescribeLayoutControlSection()
        {
            // Allow a default constructor
        }

        /// <summary>
        /// Has no setter, so only a constructor can give it a value. The parameterless constructor
        /// leaves it at the enum's default value.
        /// </summary>
        public ControlSectionType ControlSectionType { get; }

        public DescribeLayoutControlSection(ControlSectionType controlSectionType)
        {
            this.ControlSectionType = controlSectionType;
        }

        /// <summary>
        /// Title and name are stored unchanged, even when null. DescribeLayoutAttachmentSection
        /// instead substitutes empty strings for null.
        /// </summary>
        public DescribeLayoutControlSection(ControlSectionType controlSectionType, string title, string name) : this(controlSectionType)
        {
            this.Title = title;
            this.Name = name;
        }

        /// <summary>
        /// Both lists are get-only. Callers add entries to the existing instance and cannot replace
        /// the list.
        /// </summary>
        public List<DescribeLayoutSectionProperty> SectionProperties { get; } = new List<DescribeLayoutSectionProperty>();

        public List<DescribeLayoutSectionSignal> SectionSignals { get; } = new List<DescribeLayoutSectionSignal>();

        public string[] FieldNames { get; set; } = Array.Empty<string>();

        public string SectionKey { get; set; } = string.Empty;
    }
}
