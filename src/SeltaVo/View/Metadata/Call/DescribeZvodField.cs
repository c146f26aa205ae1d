/*
 * Obsolete field configuration that shows followup__v as a CallFollowupPageField, drops
 * attachments__v and gives other fields the base control. It supplies no binding converter, and
 * its bind path becomes null whenever SetDataBinding runs.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Metadata.SeltaVo.Metadata.VaultObject;
using Metadata.SeltaVo.Metadata.VaultLayout;
using System;
using SeltaVo.View.Call;

namespace SeltaVo.View.Metadata.Call
{
    [Obsolete]
    class DescribeZvodField : DescribeFieldConfig
    {
        public DescribeZvodField() : base()
        {
        }

        public DescribeZvodField(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
            : base(field, item, section)
        {
        }

        internal override IValueConverter GetBindingConverter()
        {
            return null;
        }

        public override void SetDataBinding()
        {
            // Overrides the base binding setup by clearing the bind path instead of assigning one.
            this.DescribeField.BindProperty = null;
        }

        public bool ShowAddLine { get; set; }

        public override TortenexPageField CreateTortenexPageField()
        {
            switch (DescribeField.DefnField.Name)
            {
                case "followup__v":
                    return new CallFollowupPageField(this);
                case "attachments__v":
                    return null;
                default:
                    return base.CreateTortenexPageField();
            }
        }
    }
}
