/*
 * Resolves a file name for an object's content by asking its content template in order: the
 * content-folder lookup, then the body-based lookup, then, only if a download reports success, the
 * content-folder lookup again. The first non-empty name wins.
 */
using System;
using System.Threading.Tasks;
using SeltaVo.Model;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces;


namespace SeltaVo.Utils
{
    public class RetrieveFileContent : IRetrieveFileContent
    {
        private IFileContentTemplate _template;

        public RetrieveFileContent(SObject sobject)
        {
            _template = ServiceLocator.Current.GetInstance<IFileContentTemplateProvider>().GetFileContent(sobject);
        }

        /// <summary>
        /// Returns an empty string when there is no template, when no source yields a name, or when
        /// any step throws.
        /// </summary>
        async public Task<string> GetFileWithContent()
        {
            if (_template == null)
            {
                return string.Empty;
            }

            try
            {
                var fileName = _template.FileNameUnderContentFolder();
                if (!string.IsNullOrEmpty(fileName))
                {
                    return fileName;
                }
                fileName = _template.FileNameWithContentFromBody();

                if (!string.IsNullOrEmpty(fileName))
                {
                    return fileName;
                }

                if (await _template.FileNameFromDownload())
                {
                    fileName = _template.FileNameUnderContentFolder();
                }

                return fileName ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
