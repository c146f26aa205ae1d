/*
 * Hides the add-attachment and photo-library buttons once the contract model behind the data
 * context has status signed__v, and otherwise leaves the choice to the base attachment list. The
 * add check reads the status before asking the base class, while the photo check asks the base
 * first and reads the status only after that.
 */
using Windows.Foundation;
using SeltaVo.Model;
using SeltaVo.View.Controls.Attachments;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Contract
{
    class ContractAttachmentRelatedList : AttachmentViewRelatedList
    {
        internal override bool ShowAddAttachmentButton()
        {
            var vmCnt = DataContext.BaseDataContext as SeltaVo.ViewModel.VMContract;

            if ((vmCnt.Model as MContract).contract_status__v == "signed__v")
                return false;

            return base.ShowAddAttachmentButton();
        }

        internal override bool ShowPhotoLibraryButton()
        {
            if (!base.ShowPhotoLibraryButton())
                return false;

            var vmCnt = DataContext.BaseDataContext as SeltaVo.ViewModel.VMContract;
            if ((vmCnt.Model as MContract).contract_status__v == "signed__v")
                return false;

            return true;
        }
    }
}
