/*
 * Event attachment related list that lets users add, edit and delete attachments only when the
 * parent event and the attachment metadata permit it. InitData marks each loaded attachment as
 * edit- or delete-blocked. When the list belongs to an event material, it also records whether
 * that material has any attachments. Description saves and cancels on an event are handled here
 * and close the edit flyout through CloseEditFlyout; other models fall back to the base list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Utils;
using SeltaVo.ViewModel.EM.Materials;
using SeltaVo.ViewModel.NotesAndAttachments;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.EM.Attachments
{
    internal class VMEMAttachmentRelatedList : VMNotesAndAttachmentsRelatedList
    {
        /// <summary>
        /// Resolved from the service locator on every access, whereas the material service is
        /// resolved once when the list is built.
        /// </summary>
        private IMetadataProvider _metadata => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private IEMEventMaterialService _materialService = ServiceLocator.Current.GetInstance<IEMEventMaterialService>();
        
        /// <summary>
        /// BaseDataContext must be a VMEMObject; the direct cast throws otherwise.
        /// </summary>
        private MEMEvent _parentEvent => ((VMEMObject)BaseDataContext).Event;
        public bool AreAttachmentActionsEnabled => EMUtils.CanModifyAttachmentsForEvent(_parentEvent);

        /// <summary>
        /// Creation also needs the attachment object to be creatable and photo attachments to be
        /// enabled; a missing describe result counts as not creatable.
        /// </summary>
        public bool AreAttachmentsCreatable => AreAttachmentActionsEnabled 
                                               && _metadata.GetDescribeObjectResult("attachment__sys")?.Creatable == true
                                               && PhotoAttachmentHelpers.IsPhotoAttachmentEnabled();
        
        public bool AreAttachmentsEditable => AreAttachmentActionsEnabled
                                              && _metadata.Verify(FieldPermission.Edit, new[] { "description__sys" }, "attachment__sys");
        
        public bool AreAttachmentsDeletable => AreAttachmentActionsEnabled
                                               && _metadata.CanDelete("attachment__sys");
        
        public override void InitData(ObservableCollection<SObject> sObjects)
        {
            base.InitData(sObjects);
            // Flags are set after the base has filled Attachments, so every loaded item reflects
            // the current permissions.
            foreach (var attachment in Attachments)
            {
                attachment.IsEditBlocked = !AreAttachmentsEditable;
                attachment.IsDeleteBlocked = !AreAttachmentsDeletable;
            }

            UpdateHasAttachmentIfNeeded();
        }

        private void UpdateHasAttachmentIfNeeded()
        {
            if (!(BaseDataContext?.Model is MEMEventMaterial material))
            {
                return;
            }
            // Stores whether this material has any attachments, saving and uploading the change.
            _materialService.UpdateHasAttachment(material, Attachments.Any(), Repository.EM.EMUpdateMode.SaveAndUpload);
        }

        public VMActionItems CreateAddAttachmentActionFlyoutVM()
        {
            var actions = new List<ActionItem>();

            // The camera entry and the photo library entry are each added only when available, so
            // the flyout can end up with no actions.
            if (PhotoAttachmentHelpers.IsWindowsCameraInstalled())
            {
                actions.Add(new ActionItem
                {
                    DisplayName = IPadMessageManager.CapturePhotoMessage,
                    CommandPath = "Commandattachfromcamera__v",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.PrimaryGhost
                });
            }
            if (PhotoAttachmentHelpers.IsFilePhotoAttachEnabled())
            {
                actions.Add(new ActionItem
                {
                    DisplayName = IPadMessageManager.PhotoLibraryMessage,
                    CommandPath = "Commandattachfromphotolibrary__v",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.PrimaryGhost
                });
            }
            var vm = new VMActionItems(this, actions)
            {
                ActionObject = this
            };

            return vm;
        }

        #region Edit Description
        
        public Action CloseEditFlyout { get; set; }

        protected override void OnSaveDescription(string newDescription)
        {
            if (!(BaseDataContext?.Model is MEMEvent evt))
            {
                base.OnSaveDescription(newDescription);
                return;
            }

            if (SelectedAttachment != null)
            {
                // Merge is switched off while the description is saved and sent, then restored to
                // what the current navigation allows; AttachmentComplete fires after that.
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                SelectedAttachment.Description = newDescription;
                AttachmentAndContentDocumentUtil.SaveAttachmentAndContentDocument(SelectedAttachment);
                RealTimeSyncUtils.TriggerAutoSend();

                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                AttachmentComplete?.Invoke(SelectedAttachment);
            }

            // The flyout closes even when no attachment is selected.
            CloseEditFlyout?.Invoke();
        }

        protected override void OnCancel()
        {
            // Only event lists close the flyout here; other lists use the base cancel.
            if (!(BaseDataContext?.Model is MEMEvent evt))
            {
                base.OnCancel();
                return;
            }
            CloseEditFlyout?.Invoke();
        }

        #endregion
    }
}
