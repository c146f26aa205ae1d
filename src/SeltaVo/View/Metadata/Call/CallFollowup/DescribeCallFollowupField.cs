/*
 * Maps call follow-up layout fields to their page field controls by API name. name__v, product__v,
 * assigned_to__v, account__v and description__v get follow-up controls, and all other fields use
 * the base control. DescribeCallFollowupSection creates this for every field in its section.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Call.CallFollowup;

namespace SeltaVo.View.Metadata.Call.CallFollowup
{
    public class DescribeCallFollowupField : DescribeFieldConfig
    {
        public DescribeCallFollowupField() : base()
        {
        }

        public DescribeCallFollowupField
            (Field field, DescribeLayoutItem item, DescribeSectionConfig section)
            : base(field, item, section)
        {
        }

        public override TortenexPageField CreateTortenexPageField()
        {
            switch (DescribeField.DefnField.Name)
            {
                case "name__v":
                    return new CallFollowupTemplateField(this);
                case "product__v":
                    return new CallFollowupProductField(this);
                case "assigned_to__v":
                    return new CallFollowupAssignedToField(this);
                case "account__v":
                    return new CallFollowupAccountsPageField(this);
                case "description__v":
                    return new CallFollowupDescriptionPageField(this);
                // Any field name not listed above, including custom fields, gets the base control.
                default:
                    return base.CreateTortenexPageField();
            }
        }
    }
}
