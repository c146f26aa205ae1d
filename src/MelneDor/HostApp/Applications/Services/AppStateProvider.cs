/*
 * Holds the app's current AppState as a reactive property and applies transition rules in
 * UpdateState. Authentication changes from the auth provider, observed on the main thread, move
 * the state to MediaLibraryDownloading; Dispose ends that subscription.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Infrastructure.Reactive;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using MelneDor.Common.Applications.Services;

namespace MelneDor.HostApp.Applications.Services;

public class AppStateProvider : ReactiveObject, IAppStateProvider, IDisposable
{
    private AppState _AppState;
    private readonly IAuthProvider _authProvider;
    private readonly IDisposable _onAuthenticatedSubscription;
    public AppState AppState
    {
      get => _AppState;
      set => this.RaiseAndSetIfChangedTS(ref _AppState, value, nameof(AppState));
    }

    public AppStateProvider(IAuthProvider authProvider)
    {
      _authProvider = authProvider;
      // The subscription is kept so Dispose can end it. Callbacks run on
      // RxApp.MainThreadScheduler.
      _onAuthenticatedSubscription = _authProvider.IsVaultAuthenticatedObservable.ObserveOn(RxApp.MainThreadScheduler).Subscribe(OnVaultAuthenticated);
    }
    
    private void OnVaultAuthenticated(bool isVaultAuthenticated)
    {
      // The decision uses _authProvider.IsAuthenticated, not the value that was pushed.
      if (_authProvider.IsAuthenticated)
      {
        UpdateState(AppZone.Startup, AppState.MediaLibraryDownloading);
      }
    }
    
    /// <summary>
    /// Requesting ClmPlayer while the media library is offline gives LoggedInOfflineClmPlayer, and
    /// while product samples are offline gives LoggedInProductSamplesOffline. Requesting
    /// AgendaClmPlayer while in ClmPlayer keeps ClmPlayer. Any other request is taken as given.
    /// </summary>
    public AppState UpdateState(AppZone appShere, AppState requestedAppState)
    {
      if ((AppState == AppState.MediaLibraryToggledOffline || AppState == AppState.LoggedInOfflineClmPlayer) && requestedAppState == AppState.ClmPlayer)
      {
        AppState = AppState.LoggedInOfflineClmPlayer;
        return AppState;
      }
      if ((AppState == AppState.ProductSamplesToggledOffline || AppState == AppState.LoggedInProductSamplesOffline) && requestedAppState == AppState.ClmPlayer)
      {
        AppState = AppState.LoggedInProductSamplesOffline;
        return AppState;
      }
      if (AppState == AppState.ClmPlayer && requestedAppState == AppState.AgendaClmPlayer)
      {
        AppState = AppState.ClmPlayer;
      }
      else
        AppState = requestedAppState;
      return AppState;
    }
    
    public void Dispose()
    {
        _onAuthenticatedSubscription?.Dispose();
    }
}
