/*
 * A photo capture section for contracts whose attachment list is the capture section view model's
 * own observable collection, so bound views see that collection's changes.
 */
using System.Collections.ObjectModel;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.ViewModel.NotesAndAttachments;

namespace SeltaVo.View.Contract
{
    class ContractAttachmentSection : PhotoCaptureControlSection
    {
        public ContractAttachmentSection(TortenexPage parentPage) : base(parentPage)
        {
        }
        public override ObservableCollection<VMAttachment> Attachments => CaptureSectionVM.Attachments;
    }
}
