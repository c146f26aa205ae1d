/*
 * Page configuration for medical discussion layouts that reuses DescribeCallDiscussionSection for
 * every section. That section reads this page's object name and builds medical discussion fields
 * when it is medical_discussion__v.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.Metadata.Call.CallDiscussion;

namespace SeltaVo.View.Metadata.Call.MedicalDiscussion
{
    class DescribeMedicalDiscussionPage : DescribePageConfigBase
    {
        public DescribeMedicalDiscussionPage
            (string objectName,
             string objectType,
             DescribeLayout layout, 
             bool viewMode
            )
            : base(objectName, objectType, layout, viewMode)
        {
        }

        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            return new DescribeCallDiscussionSection(this, section);
        }
    }
}
