/*
 * Starts a sync; the flag says whether the updater launches too.
 */
using Tortenex.CrmDesktop.Common.Interfaces;

namespace MelneDor.Common.Applications.Interfaces.Core;

public interface ISyncLaunchService : IService
{
    Task InvokeSync(bool launchUpdater);
}
