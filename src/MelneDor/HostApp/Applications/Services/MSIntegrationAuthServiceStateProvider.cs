/*
 * Tracks the app's authentication state and publishes changes through AppState. The constructor
 * subscribes to the auth provider's observable on the UI scheduler. Each notification re-reads
 * IsMSAuthenticated and passes the matching state to UpdateState. Dispose ends that subscription.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Metadata;

namespace MelneDor.HostApp.Applications.Services;

public class MSIntegrationAuthServiceStateProvider : ReactiveObject, IMSIntegrationAuthServiceStateProvider
{
    public MSIntegrationAuthServiceStateProvider(IMSAuthProvider authProvider)
    {
        _appState = AppState.Unknown;
        _msAuthProvider = authProvider;
        _onMSAuthenticatedSubscription = _msAuthProvider.IsMSAuthenticatedObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnMSAuthenticated);
    }
    
    /// <summary>
    /// The pushed flag is not used; the state comes from the provider's current IsMSAuthenticated
    /// value.
    /// </summary>
    private void OnMSAuthenticated(bool isVaultAuthenticated) =>
        UpdateState(_msAuthProvider.IsMSAuthenticated ? AppState.MSAuthenticated : AppState.MSUnAuthenticated);

    /// <summary>
    /// While the state is still Unknown, an unauthenticated request becomes Startup instead. For
    /// example, a first report of false gives Startup, and a later false gives MSUnAuthenticated.
    /// The stored state is returned to the caller.
    /// </summary>
    public AppState UpdateState(AppState requestedAppState)
    {
        AppState =
            (AppState == AppState.Unknown) && (requestedAppState == AppState.MSUnAuthenticated) 
                ? AppState.Startup 
                : requestedAppState;
        return AppState;
    }
    
    public AppState AppState
    {
        get => _appState;
        set => this.RaiseAndSetIfChangedTS(ref _appState, value);
    }

    public void Dispose()
    {
        _onMSAuthenticatedSubscription?.Dispose();
    }
    
    private AppState _appState;
    private readonly IMSAuthProvider _msAuthProvider;
    private readonly IDisposable _onMSAuthenticatedSubscription;
}
