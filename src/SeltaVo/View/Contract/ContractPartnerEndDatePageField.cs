/*
 * Shows a contract partner's end date through the partner's ContractEndDate property, except for
 * partners that are still new.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.View.Utility;
using SeltaVo.View.Metadata;
using SeltaVo.Helper;
using SeltaVo.Metadata;

namespace SeltaVo.View.Contract
{
    class ContractPartnerEndDatePageField : TortenexPageField
    {
        public ContractPartnerEndDatePageField(DescribeFieldConfig descr) : base(descr)
        {

        }
        internal VMContractPartner CPData => this.Parent.DataContext != null ? this.Parent.DataContext as VMContractPartner : this.Parent.ParentPage.DataContext as VMContractPartner;

        internal override FrameworkElement CreateControlInstance()
        {
            var ret = base.CreateControlInstance();
            // not add binding for new case
            if(CPData.VMState == eObjectState.New)
            {
                return ret;
            }
            
            // The binding is kept in PageFieldBinding rather than in a local variable, so the
            // field holds a reference to it.
            PageFieldBinding = new Binding();
            PageFieldBinding.Path = new PropertyPath("ContractEndDate");

            // The target property must match the control type. Read-only partners bind
            // TextBlock.Text, and editable ones bind TextBox.Text.
            if(CPData.VMState == eObjectState.Readonly)
            {                
                ret.SetBinding(Microsoft.UI.Xaml.Controls.TextBlock.TextProperty, PageFieldBinding);
            }
            else
            {
                ret.SetBinding(Microsoft.UI.Xaml.Controls.TextBox.TextProperty, PageFieldBinding);
            }
            return ret;
        }
    }
}
