/*
 * Reads a named resource's contents as a string, asynchronously.
 */
namespace MelneDor.Common.Applications.Interfaces
{
    public interface IResourceService
    {
        Task<string> GetResourceContentsAsync(string resourceName);
    }
}
