/*
 * Declares builders for content names and extensions, each keyed by a MIME type.
 */
namespace SeltaVo.Service
{
    public interface IContentNameProvider
    {
        string GetContentName(string id, string mimeType);
        string GetImageContentName(string imageName, string mimeType);
        string GetContentExtension(string mimeType);
    }
}
