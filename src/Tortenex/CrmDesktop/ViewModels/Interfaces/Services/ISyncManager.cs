/*
 * Reports whether a sync is running or has failed and raises a parameterless SyncFinished event;
 * Init is asynchronous.
 */
using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Services
{
    public delegate void SyncFinishedDelegate();

    public interface ISyncManager
    {
        bool IsSyncing { get; }
        bool IsSyncError { get; }
        event SyncFinishedDelegate? SyncFinished;
        Task Init();
    }
}
