/*
 * Configures a read-only, optional field bound to the DEA status on the call's address, running
 * its value through a status-state converter and supplying a dedicated page field to display it.
 */
using AutoMapper;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Data;
using SeltaVo.View.Call;
using SeltaVo.View.Converter;
using VaultField = Metadata.SeltaVo.Metadata.VaultObject.Field;

namespace SeltaVo.View.Metadata.Call
{
    class DescribeCallDEAStatus : DescribeFieldConfig
    {
        /// <summary>
        /// Sets none of the read-only, required or binding-path values that the other constructor
        /// assigns.
        /// </summary>
        public DescribeCallDEAStatus() { }

        public DescribeCallDEAStatus(VaultField field, DescribeSectionConfig section) : base(field, null, section)
        {
            ReadOnly = true;
            Required = false;
            // Assigned after the base constructor has run, so this path is the one left in effect.
            this.DescribeField.BindProperty = "CallAddress.dea_status__v";
        }

        internal override IValueConverter GetBindingConverter()
        {
            return new SampleStatusToStatusStateConverter();
        }

        public override TortenexPageField CreateTortenexPageField()
        {
            return new CallDEAStatusPageField(this);
        }
    }
}
