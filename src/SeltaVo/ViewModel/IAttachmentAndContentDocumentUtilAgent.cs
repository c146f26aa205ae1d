/*
 * Declares attachment and content document handling. It covers an ownership check, save, delete,
 * listing for an SObject with optional version data, signature graphics for parent or linked ids,
 * content-type mapping from an extension and the add-attachment label.
 */
namespace SeltaVo.ViewModel
{
    #region namespace using declarations

    using Model;
    using System.Collections.Generic;

    #endregion namespace using declarations

    public interface IAttachmentAndContentDocumentUtilAgent
    {
        bool IsSObjectOwnedByCurrentUser(SObject contentDocument);

        void SaveAttachmentAndContentDocument(MAttachment attachment);

        void DeleteAttachmentAndContentDocument(MAttachment attachment);

        void DoAttachmentAndContentDocumentSave(MAttachment attachment);

        /// <summary>
        /// loadFileVersionData has no default, so every caller chooses it.
        /// </summary>
        List<MAttachment> GetAttachmentAndContentDocumentForSObject(SObject model, bool loadFileVersionData);

        List<MAttachment> GetSignatureGraphic(IEnumerable<string> parentIdsOrLinkedEntityIds);

        string GetContentTypeFromFileExtension(string contentDocumentFileExt);

        string GetAddAttachmentLabel();
    }
}
