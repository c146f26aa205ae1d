/*
 * A control section configuration for survey target pages that can swap in a questions renderer.
 * CreateTortenexSection first takes what the base creates. It replaces that with
 * SurveyTargetQuestionsControlSection only for a control or address group section whose control
 * type is survey_target_questions_section__v; every other section keeps the base result.
 */
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.View.CoachReporting;

namespace SeltaVo.View.Metadata.Surveys
{
    public class DescribeSurveyTargetControlConfig : DescribeControlConfig
    {
        public DescribeSurveyTargetControlConfig()
        {

        }

        public DescribeSurveyTargetControlConfig(DescribePageConfigBase describePageControl, DescribeLayoutControlSection describeLayoutControlSection)
            : base(describePageControl, describeLayoutControlSection)
        {
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            // The base section is always created, even when it is replaced below.
            var tortenexSection = base.CreateTortenexSection(tortenexPage);

            if (DescrSection.DescribeLayoutSectionType is DescribeLayoutSectionType.control or DescribeLayoutSectionType.addressGroup)
            {
                if (DescrSection is DescribeLayoutControlSection { ControlSectionType: ControlSectionType.survey_target_questions_section__v })
                {
                    tortenexSection = new SurveyTargetQuestionsControlSection(tortenexPage, this);
                }
            }

            return tortenexSection;
        }
    }
}
