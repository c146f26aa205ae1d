/*
 * The section configuration for the employee comment section that DescribeSurveyTargetPage adds.
 * It builds fields like any section but renders them through SurveyTargetACRRepCommentSection
 * instead of the default TortenexSection.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.View.Surveys;

namespace SeltaVo.View.Metadata.Surveys
{
    public class DescribeACRRepCommentSection : DescribeSectionConfig
    {
        public DescribeACRRepCommentSection(DescribePageConfigBase parentPage, DescribeLayoutSection section) : base(parentPage, section)
        {
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new SurveyTargetACRRepCommentSection(tortenexPage, this); 
        }
    }
}
