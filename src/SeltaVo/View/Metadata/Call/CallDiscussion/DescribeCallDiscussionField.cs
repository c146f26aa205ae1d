/*
 * Builds field configuration for call discussion layouts. It marks detail_group__v read-only at
 * construction and picks discussion-specific page field controls for the account tactic, product
 * tactic, product and product strategy fields. zvod_Product_Map_vod__c gets no page field, and
 * every other field gets the base control.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Call.CallDiscussion;

namespace SeltaVo.View.Metadata.Call.CallDiscussion
{
    class DescribeCallDiscussionField : DescribeFieldConfig
    {
        public DescribeCallDiscussionField() : base()
        {
        }

        internal DescribeCallDiscussionField
            (Field fieldDefn, DescribeLayoutItem item, DescribeSectionConfig section)
            : base(fieldDefn, item, section)
        {
            // Only detail_group__v is forced read-only here; other fields keep whatever state the
            // base constructor gave them.
            if (fieldDefn.Name == "detail_group__v")
            {
                ReadOnly = true;
            }
        }

        public override TortenexPageField CreateTortenexPageField()
        {
            switch (DescribeField.DefnField.Name)
            {
                case "account_tactic__v":
                    return new CallDiscussionATPageField(this);
                case "product_tactic__v":
                    return new CallDiscussionPTPageField(this);
                case "product__v":
                    return new CallDiscussionProdPageField(this);
                case "product_strategy__v":
                    return new CallDiscussionPSPageField(this);
                case "zvod_Product_Map_vod__c":
                    // Null leaves this field without a page field control.
                    return null;
                default:
                    return base.CreateTortenexPageField();
            }
        }
    }
}
