/*
 * Uploads one stored file by path and returns whether it succeeded.
 */
using System.Threading.Tasks;

namespace SeltaVo.Service
{
    public interface ICrashLogUploaderWebApiClient
    {
        Task<bool> UploadStorageFile(string storageFile);
    }
}
