/*
 * Adjusts each contract field the base factory builds: by field name first, then by locking fields
 * when the page's VMContract is not editable.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Contracts;
using Prism;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Contract
{
    class ContractSection : TortenexSection
    {
        public ContractSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {

           TortenexPageField control = base.CreateTortenexPageField(descrField);
           
            // contract_status__v is always read-only; wholesaler__v swaps the base control for a
            // ContractWholeSalerPageField, so the base instance is discarded.
            switch (descrField.DescribeField.DefnField.Name)
            {
                case "contract_status__v":
                    control.VMField.ReadOnly = true;
                    break;
                case "wholesaler__v":
                    control = new ContractWholeSalerPageField(descrField);
                    break;
            }

            if (control != null)
            {
                VMContract contractVM = this.ParentPage.DataContext as VMContract;
                if (contractVM != null)
                {
                    // If whether this an agreement and whether it's status would be availabel only in read mode
                     if (contractVM.ForSign || (contractVM.Contract.agreement__v && (contractVM.Contract.product_bound__v || contractVM.Contract.contract_status__v == "signed__v")))
                    {
                        control.VMField.ReadOnly = true;
                    }
                }
            }

            return control;
        }
    }
}
