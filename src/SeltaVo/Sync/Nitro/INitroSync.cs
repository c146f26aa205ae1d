/*
 * Download and Refresh take a CancellationToken and report a bool. ConfirmNitroSync takes no
 * token, and SetSyncTimestamp accepts a string timestamp.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SeltaVo.Sync.Nitro
{
    public interface INitroSync
    {
        Task<bool> Download(CancellationToken cancellationToken);
        Task<bool> Refresh(CancellationToken cancellationToken);
        Task<bool> ConfirmNitroSync();
        bool IsEnabled();
        void SetSyncTimestamp(string timestamp);
    }
}
