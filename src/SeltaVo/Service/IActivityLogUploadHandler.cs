/*
 * Uploads the activity log and reports success as a boolean.
 */
using System.Threading.Tasks;

namespace SeltaVo.Service
{
    public interface IActivityLogUploadHandler
    {
       Task<bool> Upload(bool cleanupTextFileOnly = false);
    }
}
