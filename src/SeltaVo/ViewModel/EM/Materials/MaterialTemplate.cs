/*
 * Turns an event material and an optional attachment into display data for a template: name,
 * description and a localized last-modified line. The attachment values are filled only when an
 * attachment is given and has a modified date. Otherwise LastModifiedText, AttachmentId and
 * AttachmentVersion stay null.
 */
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using ReactiveUI;

namespace SeltaVo.ViewModel.EM.Materials
{
    public class MaterialTemplate : ReactiveObject
    {
        public string EventMaterialId { get; }
        public string TemplateName { get; }
        public string TemplateDescription { get; }
        public string LastModifiedText { get; }
        public string AttachmentId { get; }
        public int? AttachmentVersion { get; }

        /// <summary>
        /// This is false when the constructor skipped the attachment branch, and also when the
        /// attachment had an id but a null attachment_version__sys.
        /// </summary>
        public bool HasAttachment => AttachmentId != null && AttachmentVersion != null;

        public MaterialTemplate(MEMEventMaterial material, MAttachment attachment)
        {
            EventMaterialId = material.id;
            TemplateName = material.event_material_name__v;
            TemplateDescription = material.description__v;

            // The property pattern both rejects a null date and binds its value. An attachment
            // without a modified date is handled as if there were none.
            if (attachment != null && attachment.modified_date__sys is { } lastModDate)
            {
                LastModifiedText = BuildLastModifiedText(lastModDate);
                AttachmentId = attachment.id;
                AttachmentVersion = attachment.attachment_version__sys;
            }
        }

        private string BuildLastModifiedText(DateTime lastModDate)
        {
            string lastModBase = CommonMessageManager.LastModifiedMessage;
            string date = LocalizationUtils.DateToString(lastModDate, LocalizationUtils.Culture);
            // Gives the base message, a colon and a space, then the date formatted for
            // LocalizationUtils.Culture.
            return $"{lastModBase}: {date}";
        }
    }
}
