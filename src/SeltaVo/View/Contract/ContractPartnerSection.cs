/*
 * Builds the fields of a contract partner section, adjusting each field created by the base
 * section according to the partner view model. For agreement contracts the contract__v field uses
 * a dedicated field type, and fields turn read-only outside edit mode or when the agreement is
 * product-bound or signed. The user_signature__v field gets no field object, and account__v and
 * call2__v are locked when a call objective launched the edit.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.Utils;
using static SeltaVo.ViewModel.LookupDataFetcher;

namespace SeltaVo.View.Contract
{
    class ContractPartnerSection : TortenexSection
    {
        public ContractPartnerSection(TortenexPage parentPage, DescribeSectionConfig descr)
            : base(parentPage, descr)
        {
        }

        /// <summary>
        /// The field name picks the special handling; other names keep the base field and only go
        /// through the shared read-only checks below.
        /// </summary>
        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            TortenexPageField tortenexPageField = base.CreateTortenexPageField(descrField);
            VMContractPartner vmContractPartner = ParentPage.DataContext as VMContractPartner;
            switch (descrField.DescribeField.DefnField.Name)
            {
                case "contract__v":
                    // Example: an agreement contract in view mode swaps in
                    // ContractPartnerContractField and marks it read-only; a non-agreement
                    // contract keeps the base field unchanged.
                    if (vmContractPartner.ContractModel != null && vmContractPartner.ContractModel.agreement__v)
                    {
                        tortenexPageField = new ContractPartnerContractField(descrField);
                        if (vmContractPartner.VMState != SeltaVo.Metadata.eObjectState.EditMode)
                        {
                            tortenexPageField.VMField.ReadOnly = true;
                        }
                    }
                    break;
                case "acknowledgment__v":
                    if (vmContractPartner.VMState != SeltaVo.Metadata.eObjectState.EditMode)
                    {
                        tortenexPageField.VMField.ReadOnly = true;
                    }
                    break;
                // Returns null instead of a field for the signature, skipping the later checks.
                case "user_signature__v":
                    return null;
            }
            // Guards the shared checks against a null field from the base factory.
            if (tortenexPageField != null)
            {
                if (vmContractPartner.ContractModel != null && vmContractPartner.ContractModel.agreement__v)
                {
                    // Product-bound or signed agreements make every remaining field read-only,
                    // even in edit mode.
                    if (vmContractPartner.ContractModel.product_bound__v || vmContractPartner.ContractModel.contract_status__v == "signed__v")
                    {
                        tortenexPageField.VMField.ReadOnly = true;
                    }
                }
                if (vmContractPartner.ContractPartnerModel != null && vmContractPartner.IsEditMode())
                {
                    // In edit mode of an existing partner opened from a call objective, the
                    // account and call links stay fixed.
                    if (CallObjectiveUtils.IsLaunchedByCallObjective(vmContractPartner))
                    {
                        if (descrField.DescribeField.DefnField.Name == "account__v" || descrField.DescribeField.DefnField.Name == "call2__v")
                        {
                            tortenexPageField.VMField.ReadOnly = true;
                        }
                    }
                }
            }
            return tortenexPageField;
        }
    }
}
