/*
 * Async create wrappers in which the CreationCollisionOption decides what happens when desiredName
 * already exists in parentFolder.
 */
using System.Threading.Tasks;
using Windows.Storage;

namespace SeltaVo.Utils
{
    public interface IFileSystemHelpers
    {
        Task<IStorageFolder> CreateFolder(IStorageFolder parentFolder, string desiredName, CreationCollisionOption options);
        Task<IStorageFile> CreateFileAsync(IStorageFolder parentFolder, string desiredName, CreationCollisionOption options);
    }

}
