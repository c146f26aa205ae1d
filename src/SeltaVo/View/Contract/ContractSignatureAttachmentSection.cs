/*
 * Gathers the contract's attachments, plus those of CPVMForTabView when present, into one
 * read-only collection that the photo capture section shows through its Attachments override.
 */
using SeltaVo.ViewModel.NotesAndAttachments;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using SeltaVo.ViewModel;
using SeltaVo.Model;

namespace SeltaVo.View.Contract
{
    class ContractSignatureAttachmentSection : PhotoCaptureControlSection
    {
        ObservableCollection<VMAttachment> _Attachments = new ObservableCollection<VMAttachment>();

        VMContract _vm;

        public ContractSignatureAttachmentSection(TortenexPage parentPage)
             : base(parentPage)
        {
            _vm = this.ParentPage.DataContext as VMContract;

            // Contract attachments come first in the list, then CPVMForTabView's, and that order
            // carries into _Attachments.
            List<SObject> list = new List<SObject>();
            foreach (var attached in _vm.Attachments)
            {
                list.Add(attached.Attachment);
            }

            if (_vm.CPVMForTabView != null)
            {
                foreach (var icpAttachment in _vm.CPVMForTabView.Attachments)
                {
                    list.Add(icpAttachment.Attachment);
                }
            }

            foreach (var at in list)
            {
                // Each entry is wrapped as a new VMAttachment tied to the contract and marked
                // read-only.
                _Attachments.Add(new VMAttachment(at as MAttachment, _vm) { IsReadOnly = true  });
            }
        }

        public override ObservableCollection<VMAttachment> Attachments
        {
            get { return _Attachments; }
        }
   }
}
