/*
 * Abstract base for objects that supply a record's file content, leaving the name and byte methods
 * to subclasses.
 */
using SeltaVo.Model;
using SeltaVo.View.Controls;
using System.Threading.Tasks;

namespace SeltaVo.Utils
{
    public abstract class FileContentTemplate : IFileContentTemplate
    {
        /// <summary>
        /// Assigned by subclasses. FileNameFromDownload returns false while it is null.
        /// </summary>
        protected SObject _sobject;

        public abstract string FileNameWithContentFromBody();

        public abstract byte[] DocumentContentAsByteArray();

        public virtual string FileNameUnderContentFolder()
        {
            return string.Empty;
        }

        public virtual async Task<bool> FileNameFromDownload()
        {
            if (_sobject == null)
                return false;

            ContentDownload directDownload = new ContentDownload(_sobject);

            return await directDownload.Download();
        }
    }
}
