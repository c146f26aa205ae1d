/*
 * Runs the startup sync, then opens the home page and marks the app as fully ready. Both of those
 * steps happen only after the sync task finishes.
 */
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces.Core;
using static SeltaVo.Sync.CommFunc;
using SeltaVo.View;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Services.Core;

namespace SeltaVo.Service;

public class SyncLaunchService : ISyncLaunchService, IService
{
    private readonly INavigationService _navigationService;
    private readonly ICrmDesktopRemoteSignatureService _crmDesktopApp;
    private readonly IMetadataDbService _metadataDbService;

    public SyncLaunchService(INavigationService navigationService, ICrmDesktopRemoteSignatureService crmDesktopApp, IMetadataDbService metadataDbService)
    {
        _navigationService = navigationService;
        _crmDesktopApp = crmDesktopApp;
        _metadataDbService = metadataDbService;
    }

    public async Task InvokeSync(bool launchUpdater)
    {
        // Clear the Database if no sync has been recorded yet
        if (!_metadataDbService.GetLastSyncRow())
        {
            _metadataDbService.DeleteDb();
            await VMSyncWindow.Instance.InvokeSync(true, Sync.SyncCommand.FirstRefresh, !AppxLaunchedByProtocol);
        }
        else
        {
            await VMSyncWindow.Instance.InvokeSync(true, Sync.SyncCommand.FullRefresh);
        }
        
        _navigationService.Navigate(typeof(VHomePage));
        
        // The ready flag is set last, after the home page navigation call.
        ServiceLocator.Current.GetInstance<CustomAppActionReactor>().IsAppFullyReady = true;
    }
}
