/*
 * Turns the contract field of a contract partner into an editable contract name when the contract
 * is an agreement.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.View.Utility;
using SeltaVo.View.Metadata;
using SeltaVo.Helper;

namespace SeltaVo.View.Contract
{
    class ContractPartnerContractField : TortenexPageField
    {
        public ContractPartnerContractField(DescribeFieldConfig descr) : base(descr)
        {
        }

        /// <summary>
        /// Uses the parent section's context, or falls back to the page's context when the section
        /// has none.
        /// </summary>
        internal VMContractPartner CPData => this.Parent.DataContext != null ? this.Parent.DataContext as VMContractPartner : this.Parent.ParentPage.DataContext as VMContractPartner;

        internal override FrameworkElement CreateControlInstance()
        {
            var ret = base.CreateControlInstance();

            if (CPData.ContractVM != null && CPData.ContractVM.Contract != null
                && CPData.ContractVM.Contract.agreement__v)
            {
                // Replaces the base binding on TextBox.Text with a two-way binding to
                // ContractModel.Name. Edits in the box therefore change the contract's name.
                Binding localBind = new Binding();
                localBind.Path = new PropertyPath("ContractModel.Name");
                localBind.Mode = BindingMode.TwoWay;
                ret.SetBinding(Microsoft.UI.Xaml.Controls.TextBox.TextProperty, localBind);
            }

            return ret;
        }
    }
}
