/*
 * Field configuration for the address sample status on a call. DescribeCallSectionConfig builds it
 * from the address__v field definition. It is read-only and optional, binds to the call's address,
 * converts values through SampleStatusToStatusStateConverter and renders as a
 * CallSampleStatusPageField.
 */
using Microsoft.UI.Xaml.Data;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Converter;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.Metadata;
using SeltaVo.View.Call;

namespace SeltaVo.View.Metadata.Call
{
    class DescribeCallSampleStatus : DescribeFieldConfig
    {
        public DescribeCallSampleStatus() : base()
        {
        }
        /// <summary>
        /// No layout item exists for this mirrored field, so null is passed to the base constructor
        /// in place of one.
        /// </summary>
        public DescribeCallSampleStatus(Field fieldDefn, DescribeSectionConfig section) : base(fieldDefn, null, section)
        {
            this.ReadOnly = true;
            this.Required = false;
            // Points the binding at the call's address object instead of the call record itself.
            DescribeField.BindProperty = "CallAddress.sample_status__v";
        }
        internal override IValueConverter GetBindingConverter()
        {
            return new SampleStatusToStatusStateConverter();
        }
        public override TortenexPageField CreateTortenexPageField()
        {
            return new CallSampleStatusPageField(this);
        }
    }
}
