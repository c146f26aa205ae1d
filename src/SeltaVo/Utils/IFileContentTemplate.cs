/*
 * Declares three contracts: a template that yields file names three ways plus the document bytes,
 * a provider that picks a template or retriever for an SObject, and a retriever that returns a
 * string asynchronously.
 */
using System.Threading.Tasks;
using SeltaVo.Model;

namespace SeltaVo.Utils
{
    public interface IFileContentTemplate
    {
        string FileNameUnderContentFolder();
        string FileNameWithContentFromBody();
        /// <summary>
        /// The only async name member; it returns a success flag rather than a name.
        /// </summary>
        Task<bool> FileNameFromDownload();
        byte[] DocumentContentAsByteArray();
    }

    public interface IFileContentTemplateProvider
    {
        IFileContentTemplate GetFileContent(SObject sobj);
        IRetrieveFileContent GetRetrieveFileContent(SObject sobj);
    }

    public interface IRetrieveFileContent
    {
        Task<string> GetFileWithContent();
    }
}
