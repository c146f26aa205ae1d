/*
 * Specializes the call discussion field for medical discussion pages, where
 * DescribeCallDiscussionSection creates it. Account tactic, product and medical event fields get
 * medical discussion controls, and interaction__v gets none. Every other field falls back to the
 * call discussion mapping, so product_tactic__v still gets its call discussion control and
 * detail_group__v stays read-only.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Call.MedicalDiscussion;
using SeltaVo.View.Metadata.Call.CallDiscussion;

namespace SeltaVo.View.Metadata.Call.MedicalDiscussion
{
    class DescribeMedicalDiscussionField : DescribeCallDiscussionField
    {
        public DescribeMedicalDiscussionField() : base()
        {
        }

        internal DescribeMedicalDiscussionField
            (Field fieldDefn, DescribeLayoutItem item, DescribeSectionConfig section)
            : base(fieldDefn, item, section)
        {
        }

        public override TortenexPageField CreateTortenexPageField()
        {
            switch (DescribeField.DefnField.Name)
            {
                case "account_tactic__v":
                    return new MedicalDiscussionATPageField(this);
                case "product__v":
                    return new MedicalDiscussionProdPageField(this);
                case "medical_event__v":
                    return new MedicalDiscussionMedicalEventPageField(this);
                case "interaction__v":
                    return null;
                default:
                    return base.CreateTortenexPageField();
            }
        }
    }
}
