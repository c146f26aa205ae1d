/*
 * Control surface shared by pipeline stages: run, cancel, activity query and Kick.
 */
using System.Threading.Tasks;

namespace MelneDor.HostApp.Applications.Downloads {

    public interface IExecutor {
        Task Execute();
        Task Cancel();
        bool IsActive();
        void Kick();
    }

}
