/*
 * Tags the items of a call layout's buttons section with a known control reference from a fixed
 * lookup table, then renders the section through the general CallSection. The tagging happens
 * once, in the constructor, and is written onto the layout section's own items.
 */
using System.Collections.Generic;
using System.Linq;
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Call;

namespace SeltaVo.View.Metadata.Call
{
    /// <summary>
    /// Buttons section of the call layout: layout items whose reference names a known call button
    /// are tagged with that button's control reference.
    /// </summary>
    public class DescribeCallButtonsSectionConfig : DescribeCallSectionConfig
    {

        /// <summary>
        /// Layout references not listed here keep whatever KnownControlReference they already had.
        /// </summary>
        private static readonly Dictionary<string, KnownControlReference> _knownControlReferences = new Dictionary<string, KnownControlReference>
        {
            {"submit__v", KnownControlReference.Submit},
            {"more_actions__v", KnownControlReference.MoreActions},
            {"save__v", KnownControlReference.Save},
            {"savenew__v", KnownControlReference.SaveAndNew},
            {"delete__v", KnownControlReference.Delete},
            {"sample_opt_in__v", KnownControlReference.SampleOptIn},
        };

        public DescribeCallButtonsSectionConfig() {}

        public DescribeCallButtonsSectionConfig(DescribePageConfigBase parentPage, DescribeLayoutSection describeLayoutSection) : base(
            parentPage, describeLayoutSection)
        {
            // Only detail sections are tagged; any other layout section type reaches the base
            // unchanged.
            if (describeLayoutSection is DescribeLayoutDetailSection describeDetailSection)
            {
                // Only items whose Reference passes IsSomething reach the lookup.
                foreach (var field in from x in describeDetailSection.Items where x.Reference.IsSomething() select x)
                {
                    // Matching is exact and case-sensitive because the dictionary uses the default
                    // string comparer; for example "save__v" sets Save, while "Save__v" is left as
                    // it was.
                    if(_knownControlReferences.ContainsKey(field.Reference))
                    {
                        field.KnownControlReference = _knownControlReferences[field.Reference];
                    }
                }
            }
        }

        /// <summary>
        /// Each buttons section renders as a plain CallSection, with this config as its template.
        /// </summary>
        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new CallSection(tortenexPage, this);
        }
    }
}
