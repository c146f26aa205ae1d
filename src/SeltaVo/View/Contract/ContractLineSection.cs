/*
 * Creates contract line fields and makes a field read-only when the line is locked.
 */
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.Metadata;
using SeltaVo.Helper;

namespace SeltaVo.View.Contract
{
    class ContractLineSection: TortenexSection
    {
        public ContractLineSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        { 
        }



        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            var ret = base.CreateTortenexPageField(descrField);

            if(ret != null)
            {
                VMContractLine vmLine = (ParentPage.DataContext as VMContractLine);
                // && binds tighter than ||. So a field locks when the line has no parent, or when
                // the parent contract is an agreement and is either product bound or signed. For
                // example, an agreement with status signed__v that is not product bound still
                // locks.
                if (vmLine.Parent == null || vmLine.Parent.Contract.agreement__v && (vmLine.Parent.Contract.product_bound__v || vmLine.Parent.Contract.contract_status__v == "signed__v"))
                {
                    ret.VMField.ReadOnly = true;
                }
            }
            
            
            return ret;
        }
    }
}
