/*
 * Picks a content handler: an MAttachment gets AttachmentFileContent and anything else gets null.
 * Every object, even null, gets a RetrieveFileContent.
 */
using SeltaVo.Model;

namespace SeltaVo.Utils
{
    public class FileContentTemplateProvider : IFileContentTemplateProvider
    {
        public IFileContentTemplate GetFileContent(SObject sobj)
        {
            if (sobj is MAttachment attachment)
                return new AttachmentFileContent(attachment);

            return null;
        }

        public IRetrieveFileContent GetRetrieveFileContent(SObject sobj)
        {
            return new RetrieveFileContent(sobj);
        }
    }
}
