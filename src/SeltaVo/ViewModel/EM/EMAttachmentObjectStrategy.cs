/*
 * Adapts the event manage sheet to show an event's attachments, passing each sheet request to one
 * attachment list view model that is built per event. Create permission, row edit and delete
 * flags, create flyouts, deletion and edit selection all come from that shared view model. When an
 * attachment finishes, RecordsChanged fires. Row avatars are SVG file-type icons that follow each
 * attachment's download state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.ViewModel.EM.Attachments;


namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// The sheet asks this strategy to show images, but not avatar styling. Rows are 52 units tall
    /// so there is room for the file-type icon.
    /// </summary>
    public class EMAttachmentObjectStrategy : EMManageSheetObjectStrategyBase
    {
        readonly MEMEvent _event;
        readonly VMEMAttachmentRelatedList _attachmentListViewModel;

        public override bool ShowImages => true;
        public override bool UseAvatarStyleImage => false;
        public override double RowHeight => 52;

        public EMAttachmentObjectStrategy(MEMEvent emEvent)
        {
            _event = emEvent;
            // The detail context wraps the event under "em_event__v", so the list view model sees
            // it as the parent record. AttachmentComplete forwards to RecordsChanged so that sheet
            // subscribers can reload.
            _attachmentListViewModel = new VMEMAttachmentRelatedList
            {
                SObjectName = "attachment__sys",
                BaseDataContext = new VMEMEventDetail { Model = _event, SObjectName = "em_event__v" },
                AttachmentComplete = _ => RecordsChanged?.Invoke(),
            };
        }

        public override bool? CanCreateOverride() => _attachmentListViewModel.AreAttachmentsCreatable;

        /// <summary>
        /// The model is ignored, so every row gets the same edit and delete flags from the list
        /// view model.
        /// </summary>
        public override (bool IsEditable, bool IsDeleteable)? ResolveRowActions(SObject model) =>
            (_attachmentListViewModel.AreAttachmentsEditable, _attachmentListViewModel.AreAttachmentsDeletable);

        public override object PrepareCreate(MEMEvent emEvent, string objectName, string eventFieldName) =>
            _attachmentListViewModel.CreateAddAttachmentActionFlyoutVM();

        public override void DeleteRecord(SObject model)
        {
            // Models that are not MAttachment are ignored and nothing is deleted.
            if (model is MAttachment attachment)
            {
                _attachmentListViewModel.DeleteAttachment(attachment);
            }
        }

        public override void CustomizeColumn(VMEMManageSheet.Column column)
        {
            // Only the "format__sys" column is replaced. It shows the attachment's type-and-size
            // text, or an empty string for rows whose model is not an attachment.
            if (column.Field.Name == "format__sys")
                column.CustomRowFormatter = row => (row.Model as MAttachment)?.FileTypeAndSizeText ?? string.Empty;
        }
        public override void ApplyIcons(VMEMManageSheet.Row[] rows)
        {
            foreach (var row in rows)
            {
                var model = row.Model;
                if (model is MAttachment attachment)
                {
                    ApplyAttachmentIcon(row, attachment);
                    // The icon depends on download state. This handler redraws the row's avatar
                    // when DownloadNeeded or FileTypeIconOrDownload changes, so the icon follows a
                    // download in progress.
                    attachment.PropertyChanged += (_, e) =>
                    {
                        if (e.PropertyName is nameof(MAttachment.DownloadNeeded) or nameof(MAttachment.FileTypeIconOrDownload))
                            ApplyAttachmentIcon(row, attachment);
                    };
                }
            }
        }

        /// <summary>
        /// With no icon URI the avatar is cleared to null, not left at an older image.
        /// </summary>
        static void ApplyAttachmentIcon(VMEMManageSheet.Row row, MAttachment attachment) =>
            row.Avatar = attachment.FileTypeIconOrDownload is { } iconUri
                ? new SvgImageSource(iconUri)
                : null;

        public override object PrepareEditContext(SObject model)
        {
            if (model is not MAttachment attachment)
                return null;
            // The selection is set before the shared view model is returned, so the edit UI opens
            // on this attachment. Non-attachments get null.
            _attachmentListViewModel.SelectedAttachment = attachment;
            return _attachmentListViewModel;
        }
        /// <summary>
        /// Returns true for every model, whatever its type.
        /// </summary>
        public override bool HandlesOpen(SObject model) => true;
    }
}
