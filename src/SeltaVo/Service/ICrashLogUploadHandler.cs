/*
 * Uploads crash logs and reports the outcome as a CrashLogUploadResponse.
 */
using System.Threading.Tasks;

namespace SeltaVo.Service
{
    public interface ICrashLogUploadHandler
    {
        Task<CrashLogUploadResponse> Upload();
    }
}
