/*
 * Provider holding the current AppState; UpdateState takes an AppZone and an AppState and returns
 * an AppState. It is IDisposable as well as an IProvider.
 */
using System;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications.Metadata;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces.Providers
{
    public interface IAppStateProvider : IProvider, IDisposable
    {
        AppState AppState { get; }
        AppState UpdateState(AppZone main, AppState started);
    }
}
