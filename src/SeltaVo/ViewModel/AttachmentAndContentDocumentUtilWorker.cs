using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using MimeTypes = Tortenex.CRMDesktop.MimeTypes;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Does the work behind AttachmentAndContentDocumentUtil. Attachments and content documents are
    /// both kept as attachment__sys records in the local database, written and read through the
    /// attachment data service, so saves and deletes are logged for upload like any other record.
    /// </summary>
    public class AttachmentAndContentDocumentUtilWorker
    {
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// The owner is ownerid__v, or the creator where the record has no owner field (attachments
        /// carry only created_by__sys). With no signed-in user nothing counts as owned.
        /// </summary>
        public static bool IsSObjectOwnedByCurrentUser(SObject contentDocument)
        {
            if (contentDocument == null)
            {
                return false;
            }

            string userId = MetadataProvider.GetUserInfo()?.userId;
            string ownerId = contentDocument.ownerid__v.IsSomething() ? contentDocument.ownerid__v : contentDocument.created_by__v;
            return userId.IsSomething() && userId == ownerId;
        }

        /// <summary>
        /// Saves an edit of an attachment (e.g. its description): a stored attachment is written
        /// as changed even when the change notification has not reached it yet.
        /// </summary>
        public static void SaveAttachmentAndContentDocument(MAttachment attachment)
        {
            if (attachment == null)
            {
                return;
            }

            if (!attachment.IsNew_vod)
            {
                attachment.IsChanged_vod = true;
            }

            DoAttachmentAndContentDocumentSave(attachment);
        }

        /// <summary>
        /// Removes the attachment record; the data service records the delete for upload.
        /// </summary>
        public static void DeleteAttachmentAndContentDocument(MAttachment attachment)
        {
            if (attachment == null)
            {
                return;
            }

            CreateDataService().Delete(attachment);
        }

        /// <summary>
        /// Writes the attachment as its flags say: a new one is inserted, a changed one updated,
        /// an unchanged one left as it is.
        /// </summary>
        public static void DoAttachmentAndContentDocumentSave(MAttachment attachment)
        {
            if (attachment == null)
            {
                return;
            }

            CreateDataService().Save(attachment, null);
        }

        /// <summary>
        /// Attachments of the record, found by its id or its mobile id. Without loadFileVersionData
        /// the file body is not read (MAttachment.HasBody reads it on demand).
        /// </summary>
        public static List<MAttachment> GetAttachmentAndContentDocumentForSObject(SObject model, bool loadFileVersionData)
        {
            if (model == null)
            {
                return new List<MAttachment>();
            }

            return GetAttachmentsForParents(new[] { model.id, model.mobile_id__v }, loadFileVersionData);
        }

        /// <summary>
        /// Every attachment of the given records (products), with its body; callers pick the
        /// graphics by name and date.
        /// </summary>
        public static List<MAttachment> GetSignatureGraphic(IEnumerable<string> parentIdsOrLinkedEntityIds)
        {
            return GetAttachmentsForParents(parentIdsOrLinkedEntityIds, true);
        }

        /// <summary>
        /// The mime type of a file extension given with or without its dot ("pdf", ".pdf");
        /// unknown extensions give the generic application/octet-stream, an empty one empty.
        /// </summary>
        public static string GetContentTypeFromFileExtension(string contentDocumentFileExt)
        {
            if (contentDocumentFileExt.IsNothing())
            {
                return string.Empty;
            }

            return MimeTypes.GetMimeType("." + contentDocumentFileExt.TrimStart('.'));
        }

        public static string GetAddAttachmentLabel()
        {
            return CommonMessageManager.AttachFileMessage;
        }

        private static IDataService CreateDataService()
        {
            IDataService dataService = new AttachmentSysDataService();
            dataService.ObjectName = SObject.OBJECT_NAME_ATTACHMENT;
            dataService.ResultType = typeof(MAttachment);
            return dataService;
        }

        private static List<MAttachment> GetAttachmentsForParents(IEnumerable<string> parentIds, bool loadBody)
        {
            List<object> ids = (parentIds ?? Enumerable.Empty<string>())
                .Where(id => id.IsSomething())
                .Distinct()
                .Cast<object>()
                .ToList();
            if (ids.Count == 0)
            {
                return new List<MAttachment>();
            }

            var selectFields = new HashSet<string>(MAttachment.GetAllAttachmentSysFields()) { SObject.FIELD_MOBILE_ID };
            if (loadBody)
            {
                selectFields.Add("Body");
            }

            IDataService dataService = CreateDataService();
            dataService.SelectFields = selectFields;
            dataService.WhereClause = "object_record_id__sys in (" + string.Join(",", ids.Select(_ => "?")) + ")";
            dataService.SetBindVariables(ids);
            dataService.Execute(false);

            return dataService.GetSObjects().OfType<MAttachment>().ToList();
        }
    }
}
