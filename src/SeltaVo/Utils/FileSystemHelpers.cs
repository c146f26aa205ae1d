/*
 * Creates a folder or file inside a given storage folder, handing the name and collision option
 * straight to that folder's own async methods.
 */
using System.Threading.Tasks;
using Windows.Storage;

namespace SeltaVo.Utils
{
    public class FileSystemHelpers : IFileSystemHelpers
    {
        public async Task<IStorageFolder> CreateFolder(
            IStorageFolder parentFolder,
            string desiredName,
            CreationCollisionOption options)
        {
            return await parentFolder?.CreateFolderAsync(
                desiredName,
                options);
        }

        public async Task<IStorageFile> CreateFileAsync(
            IStorageFolder parentFolder,
            string desiredName,
            CreationCollisionOption options)
        {
            return await parentFolder?.CreateFileAsync(desiredName, options);
        }
    }
}
