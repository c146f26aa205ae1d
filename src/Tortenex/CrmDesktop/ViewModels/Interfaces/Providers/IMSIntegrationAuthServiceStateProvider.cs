/*
 * Disposable provider holding an AppState; unlike IAppStateProvider, its UpdateState takes only
 * the started state and no AppZone.
 */
using System;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications.Metadata;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Providers
{
    public interface IMSIntegrationAuthServiceStateProvider : IProvider, IDisposable
    {
        AppState AppState { get; }
        AppState UpdateState(AppState started);
    }
}
