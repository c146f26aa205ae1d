/*
 * Callback contract for a finished share, carrying whether it was cancelled and the
 * ShortLinkResult.
 */
using MelneDor.Common.Applications.Services;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface IShareCaller
    {
        void OnShareFinished(bool isCancelled, ShortLinkResult shortLinkResult);
    }
}
