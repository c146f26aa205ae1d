/*
 * Hides the add-attachment and photo-library buttons for contract partners whose contract is
 * signed. The status comes from the loaded ContractModel when there is one. Otherwise the contract
 * is looked up by the partner's contract id, and only contract_status__v is requested.
 */
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Controls.Attachments;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Contracts;
using System.Collections.Generic;

namespace SeltaVo.View.Contract
{
    class ContractPartnerAttachmentRelatedList : AttachmentViewRelatedList
    {
        internal override bool ShowAddAttachmentButton()
        {
            var cpVM = this.DataContext.BaseDataContext as VMContractPartner;
            // The loaded contract model is used first, which avoids a data lookup.
            if (cpVM.ContractModel != null)
            {
                if (cpVM.ContractModel.contract_status__v == "signed__v")
                {
                    return false;
                }
            }
            else
            {
                MContractPartner cpModel = cpVM.Model as MContractPartner;
                // When the lookup returns nothing, the contract is treated as not signed, and the
                // decision falls back to the base class.
                var contract = DataServiceUtils.GetObjectFromId("contract__v", cpModel.contract__v, new List<string> { "contract_status__v" }) as MContract;
                if (contract != null && contract.contract_status__v == "signed__v")
                {
                    return false;
                }
            }

            return base.ShowAddAttachmentButton();
        }

        internal override bool ShowPhotoLibraryButton()
        {
            // The base check runs first. When it already hides the button, the contract lookup
            // below is skipped.
            if (!base.ShowPhotoLibraryButton()) 
                return false;

            var cpVM = this.DataContext.BaseDataContext as VMContractPartner;
            if (cpVM.ContractModel != null)
            {
                if (cpVM.ContractModel.contract_status__v == "signed__v")
                {
                    return false;
                }
            }
            else
            {
                MContractPartner cpModel = cpVM.Model as MContractPartner;
                var contract = DataServiceUtils.GetObjectFromId("contract__v", cpModel.contract__v, new List<string> { "contract_status__v" }) as MContract;
                if (contract != null && contract.contract_status__v == "signed__v")
                {
                    return false;
                }
            }

            return true;
        }
    }
}
