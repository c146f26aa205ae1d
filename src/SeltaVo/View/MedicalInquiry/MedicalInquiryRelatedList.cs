/*
 * Attachment list for Medical Inquiry records that hides the add and photo-library actions once
 * the inquiry status is submitted__v.
 */
using CommonServiceLocator;
using SeltaVo.View.Controls.Attachments;
using SeltaVo.View.Metadata.MedicalInquiry;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Model;
using SeltaVo.ViewModel;

namespace SeltaVo.View.MedicalInquiry
{
    internal class MedicalInquiryRelatedList : AttachmentViewRelatedList
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public MedicalInquiryRelatedList()
            : base()
        { }

        /// <summary>
        /// Add is hidden for a submitted inquiry, or when the medical_inquiry__v describe is
        /// missing or not editable; otherwise the base rule decides.
        /// </summary>
        internal override bool ShowAddAttachmentButton()
        {
            if (DataContext.BaseDataContext is VMMedicalInquiry mi && mi?.Model is MMedicalInquiry model && model.medical_inquiry_status__v == "submitted__v")
            {
                return false;
            }
            var describe = _metadataProvider.GetDescribeObjectResult("medical_inquiry__v", null);
            if (describe is null || !describe.Editable)
            {
                return false;
            }

            return base.ShowAddAttachmentButton();
        }

        /// <summary>
        /// The photo library needs the base to allow it and the inquiry not to be submitted; data
        /// contexts that are not a VMMedicalInquiry pass the second check.
        /// </summary>
        internal override bool ShowPhotoLibraryButton()
        {
            if (!base.ShowPhotoLibraryButton())
            {
                return false;
            }
            if (DataContext.BaseDataContext is VMMedicalInquiry mi && mi?.Model is MMedicalInquiry model && model.medical_inquiry_status__v == "submitted__v")
            {
                return false;
            }

            return true;
        }
    }
}
