/*
 * Creates the contract start date field control and binds its text to ContractStartDate, choosing
 * the target property from the record state that CPData exposes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Metadata;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Contracts;

namespace SeltaVo.View.Contract
{
    class ContractPartnerStartDatePageField : TortenexPageField
    {
        public ContractPartnerStartDatePageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        /// <summary>
        /// Uses the parent's own DataContext when set, otherwise the parent page's; a context of
        /// another type gives null.
        /// </summary>
        internal VMContractPartner CPData
        {
            get
            {
                return Parent.DataContext != null ? Parent.DataContext as VMContractPartner : Parent.ParentPage.DataContext as VMContractPartner;
            }
        }

        internal override FrameworkElement CreateControlInstance()
        {
            var control = base.CreateControlInstance();
            if (CPData.VMState == eObjectState.Added)
            {
                return control; // dont need label binding when creating a new Record as its not visible
            }
            // The binding has no source, so it resolves against the control's inherited
            // DataContext.
            this.PageFieldBinding = new Binding();
            PageFieldBinding.Path = new PropertyPath("ContractStartDate");

            // Read state sets TextBlock.TextProperty; any other non-added state sets
            // TextBox.TextProperty.
            if (CPData.VMState == eObjectState.Read)
            {
                control.SetBinding(TextBlock.TextProperty, PageFieldBinding);
            }
            else
            {
                control.SetBinding(TextBox.TextProperty, PageFieldBinding);
            }

            return control;
        }
    }
}
