/*
 * The section configuration for survey target layouts. It admits address__v as its only app
 * control. It creates a control field config for items that carry a reference and a plain survey
 * target field for the rest, and it renders through SurveyTargetSection.
 */
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.View.Surveys;
using VaultObject = Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata.Surveys
{
    /// <summary>
    /// Section de um SurveyTarget
    /// </summary>
    public class DescribeSurveyTargetSection : DescribeSectionConfig
    {
        public DescribeSurveyTargetSection(DescribePageConfigBase parentPage, DescribeLayoutSection descrSection)
            : base(parentPage, descrSection)
        {
        }

        /// <summary>
        /// A new set is built on every read. Because the member is expression-bodied, it already
        /// works while the base constructor builds the page fields.
        /// </summary>
        internal override HashSet<string> ValidAppControlFields => new() { "address__v" };

        internal override DescribeFieldConfig CreateDescribeFieldConfig(VaultObject.Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            if (string.IsNullOrEmpty(item.Reference) == false)
            {
                return new DescribeSurveyTargetControlFieldConfig(field, item, section);
            }
            else
            {
                return new DescribeSurveyTargetField(field, item, section);
            }
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new SurveyTargetSection(tortenexPage, this);
        }
    }
}
