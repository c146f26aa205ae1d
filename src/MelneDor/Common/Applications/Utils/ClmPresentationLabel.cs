/*
 * Turns label data into a name plus a list of presentation identifiers. The input is either given
 * values or a MClmLabels_vod record whose ids sit in one comma-separated string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelneDor.Common.Applications.Utils
{
    public class ClmPresentationLabel
    {
        public string Name { get; set; }
        public List<string> Presentations { get; private set; }

        public ClmPresentationLabel(string labelName, IEnumerable<string> presentations = null)
        {
            Name = labelName;
            Presentations = presentations?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// A null label, or a null PresentationIds, gives an empty list rather than null. For
        /// example, "a,,b," yields a and b: empty entries are dropped, but spaces around ids are
        /// kept.
        /// </summary>
        public ClmPresentationLabel(MClmLabels_vod label)
        {
            Name = label?.LabelName;
            Presentations = label?.PresentationIds?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                ?.ToList() ?? new List<string>();
        }
    }

    public class MClmLabels_vod
    {
        public string LabelName { get; set; }
        public string PresentationIds { get; set; }
    }
}
