/*
 * Section configuration shared by call discussion and medical discussion pages. It chooses the
 * field configuration type from the parent page's object name and always renders as a
 * CallDiscussionSection.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.View.Call.CallDiscussion;
using SeltaVo.View.Metadata.Call.MedicalDiscussion;

namespace SeltaVo.View.Metadata.Call.CallDiscussion
{
    class DescribeCallDiscussionSection : DescribeSectionConfig
    {
        public DescribeCallDiscussionSection
            (DescribePageConfigBase parentPage, DescribeLayoutSection section) :
            base(parentPage, section)
        {
        }

        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // The null-conditional sends a missing parent page or object name to the call
            // discussion field, because Equals with null is false.
            if ("medical_discussion__v".Equals(ParentPage?.ObjectName))
            {
                return new DescribeMedicalDiscussionField(field, item, section);
            }
            return new DescribeCallDiscussionField(field, item, section);
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new CallDiscussionSection(tortenexPage, this);
        }
    }
}
