/*
 * Builds the application's single Autofac container and exposes it through a CommonServiceLocator
 * adapter. CreateServiceLocator records the legacy application type and then builds the container
 * only on its first call. Later calls return the cached locator and ignore their dispatcher and
 * single-instance arguments. The local buildContainer function registers wrappers, views, view
 * models, services, repositories and factories. Most of them are singletons, and a few are
 * per-dependency or externally owned. Some services are constructed by lambdas that pass extra
 * arguments or choose an implementation when they are resolved. Container and ServiceLocator stay
 * null until that first call has finished.
 */
using System;
using System.Net.Http;
using System.Reflection;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Microsoft.UI.Dispatching;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Services.External;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Services.AI;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Core.Auth;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Services.RemoveMeeting;
using Tortenex.CrmDesktop.Services.WebView2;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Modals;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Interfaces;
using Tortenex.CrmDesktop.Views.Providers;
using MelneDor.Common.Applications.Data;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Applications.MeetingSettings;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Ccm;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Parameters;
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Parameters.FeatureFlagsFromFile;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Wrappers.Interfaces;
using MelneDor.Common.Wrappers.ZoomSdk;
using MelneDor.HostApp.Applications.Controllers;
using MelneDor.HostApp.Applications.Downloads;
using MelneDor.HostApp.Applications.Interfaces;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.Sync;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Applications.ViewModels.Sync;
using MelneDor.HostApp.Applications.Views;
using MelneDor.HostApp.MeetingSettings;
using MelneDor.HostApp.Presentation.Views;
using MelneDor.HostApp.Utils;
using SeltaVo.AI;
using SeltaVo.Repository;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.Vault;
using SeltaVo.View.EM;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM;
using SeltaVo.ViewModel.EM.Actions;
using SeltaVo.ViewModel.EM.Materials;
using SeltaVo.ViewModel.EM.NewEvent;
using SeltaVo.ViewModel.EM.PLE;
using SeltaVo.ViewModel.StakeholderNavigator;
using SeltaVo.ViewModel.VNAR;
using DallaNor;
using ClmIocController = Tortenex.CrmDesktop.Common.Features.ClmIocController;

namespace Tortenex.CRMDesktop;
/// <summary>
/// Static holder for the app-wide container and locator, so code without constructor injection can
/// reach the same registrations after CreateServiceLocator has run once.
/// </summary>
public static class IOCProvider
{
    /// <summary>
    /// Set only at the end of buildContainer, so it is null before the first CreateServiceLocator
    /// call and never replaced after it.
    /// </summary>
    public static IContainer Container { get; private set; }

    /// <summary>
    /// The service locator used by the application.
    /// </summary>
    public static IServiceLocator ServiceLocator { get; private set; }

    /// <summary>
    /// Creates a new service locator using Autofac.
    /// </summary>
    /// <param name="legacyApplicationType">Information about whether we're running VaultCRM or VaultCRM Engage.</param>
    /// <param name="uiDispatcherQueue">A dispatcher queue already tied to the UI thread.</param>
    /// <param name="singleInstanceApp">Manager for our single instance logic.</param>
    public static IServiceLocator CreateServiceLocator(LegacyApplicationType legacyApplicationType, DispatcherQueue uiDispatcherQueue, ISingleInstanceApp singleInstanceApp)
    {
        // Assigned on every call, before the cached-locator check, so a second call still changes
        // the legacy application type even though the container it returns was built under the
        // first value.
        LegacySupport.LegacyApplicationType = legacyApplicationType;
        // Lazy one-time build: the container is created on the first call only, and every later
        // call returns the same locator without using its uiDispatcherQueue or singleInstanceApp
        // arguments.
        if (ServiceLocator is null)
        {
            ServiceLocator = buildContainer();
        }

        // Returns the cached locator, which also wraps the instance stored in Container.
        return ServiceLocator;

        // Local function, so it can capture the uiDispatcherQueue and singleInstanceApp parameters
        // directly in the registrations below.
        IServiceLocator buildContainer()
        {
            // Registration order among different services doesn't matter for resolving them,
            // because nothing is resolved until Build has run and a component is first requested.
            var builder = new ContainerBuilder();
            // The generic type is inferred from the parameter, so the caller's object is exposed
            // as ISingleInstanceApp and handed out as that same object, not a new one.
            builder.RegisterInstance(singleInstanceApp).SingleInstance();
            // The provider is built here, around the UI-thread dispatcher. AsImplementedInterfaces
            // exposes it under every interface it implements but not under its concrete type.
            builder.RegisterInstance(new UIDispatcherProvider(uiDispatcherQueue)).AsImplementedInterfaces();
            // SingleInstance means one shared object for the whole container lifetime, so every
            // subscriber and publisher gets the same event aggregator.
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            // These platform wrappers are singletons, so every consumer shares one instance of
            // each.
            builder.RegisterType<LogWrapper>().As<ILogWrapper>().SingleInstance();
            builder.RegisterType<DebuggingWrapper>().As<IDebuggingWrapper>().SingleInstance();
            builder.RegisterType<ConfigurationWrapper>().As<IConfigurationWrapper>().SingleInstance();
            builder.RegisterType<ProcessWrapper>().As<IProcessWrapper>().SingleInstance();
            builder.RegisterType<NetworkWrapper>().As<INetworkWrapper>().SingleInstance();
            builder.RegisterType<AppWrapper>().As<IAppWrapper>().SingleInstance();
            builder.RegisterType<Win32Wrapper>().As<IWin32Wrapper>().SingleInstance();
            builder.RegisterType<ScreenWrapper>().As<IScreenWrapper>().SingleInstance();
            builder.RegisterType<DwmWin32Wrapper>().As<IDwmWin32Wrapper>().SingleInstance();
            // No lifetime is given, so Autofac's default of one new instance per resolve applies.
            builder.RegisterType<ClipboardWrapper>().As<IClipboardWrapper>();
            // A single meeting view is shared by everything that resolves IRemoteMeetingView.
            builder.RegisterType<RemoteMeetingView>()
                .As<IRemoteMeetingView>()
                .SingleInstance();
            builder.RegisterType<AppScreenSharingWindow>().As<IAppScreenSharingView>().SingleInstance();
            // The window-item view and both capture views are per-dependency, so each resolve
            // creates a fresh view, one for each listed window or capture.
            builder.RegisterType<ApplicationWindowItemView>().As<IApplicationWindowItemView>();
            builder.RegisterType<DvmWindowCaptureView>().As<IDwmWindowCaptureView>();
            builder.RegisterType<ScreenshotWindowCaptureView>().As<IScreenshotWindowCaptureView>();
            builder.RegisterType<MediaLibraryView>().As<IMediaLibraryView>().SingleInstance();
            // The control factory is exposed only as IUserControlFactory, so consumers resolve the
            // general interface rather than the media library type.
            builder.RegisterType<MediaLibraryControlFactory>()
                .As<IUserControlFactory>()
                .SingleInstance();
            // The call-mode window is a singleton, so reopening it reuses the same window object.
            builder.RegisterType<CallModeWindow>().As<ICallModeView>().SingleInstance();
            // The four queues are registered without As, so they can be resolved only by their
            // concrete types. Each one is a shared singleton that the executors can pass work
            // through.
            builder.RegisterType<InitialQueue>().SingleInstance();
            builder.RegisterType<PreparedQueue>().SingleInstance();
            builder.RegisterType<FinializerQueue>().SingleInstance();
            builder.RegisterType<ErrorQueue>().SingleInstance();
            builder.RegisterType<PrepareExecutor>().As<IPrepareExecutor>().SingleInstance();
            builder.RegisterType<DownloadExecutor>().As<IDownloadExecutor>().SingleInstance();
            builder.RegisterType<FinalizerExecutor>().As<IFinalizerExecutor>().SingleInstance();
            builder.RegisterType<PrepareExecutor>().As<IPrepareExecutor>().SingleInstance();
            builder.RegisterType<ErrorExecutor>().As<IErrorExecutor>().SingleInstance();
            builder.RegisterType<PresentationDownloadController>().As<IPresentationDownloadController>().SingleInstance();
            // One WindowProvider object answers all three interfaces, so window, CRM-window and
            // dialog requests share its state.
            builder.RegisterType<WindowProvider>().As<IWindowService, ICrmWindowProvider, IDialogService>().SingleInstance();
            builder.RegisterType<AppArgumentService>().As<IAppArgumentService>().SingleInstance();
            builder.RegisterType<SyncLaunchService>().As<ISyncLaunchService>().SingleInstance();
            builder.RegisterType<AuthDatabaseService>().As<IAuthDatabaseService>().SingleInstance();
            builder.RegisterType<ContentDownloader>().As<IContentDownloader>().SingleInstance();
            builder.RegisterType<HTMLReportDownloader>().As<IHTMLReportDownloader>().SingleInstance();
            // SyncClient and BuildTransactionContext are registered only as their concrete types
            // and must be requested by class.
            builder.RegisterType<SyncClient>().SingleInstance();
            builder.RegisterType<SyncHttpService>().As<ISyncHttpService>().SingleInstance();
            builder.RegisterType<ObjectIdSyncService>().As<IObjectIdSyncService>().SingleInstance();
            builder.RegisterType<SyncConfigService>().As<ISyncConfigService>().SingleInstance();
            builder.RegisterType<BuildTransactionContext>().SingleInstance();
            builder.RegisterType<AttachmentFieldService>().As<IAttachmentFieldService>().SingleInstance();
            builder.RegisterType<ApplicationTapHandlingService>().As<IApplicationTapHandlingService>().SingleInstance();
            builder.RegisterType<AiAgentClient>().As<IAiAgentClient>().SingleInstance();
            // The same singleton serves both login and logout consumers, because both interfaces
            // map to one registration.
            builder.RegisterType<VaultLogInVM>().As<ILogInVM, ILogOutProvider>().SingleInstance();
            builder.RegisterType<RemoteMeetingViewModel>().As<IRemoteMeetingViewModel>().SingleInstance();
            // Two As calls on one registration share a single instance between the common and the
            // specific media-library root interfaces.
            builder.RegisterType<MediaLibraryRootVM>().As<IMediaLibraryRootVMCommon>().As<IMediaLibraryRootVM>().SingleInstance();
            builder.RegisterType<AppScreenSharingViewModel>().As<IAppScreenSharingViewModel>().SingleInstance();
            // Per-dependency, so each application window gets its own item view model.
            builder.RegisterType<ApplicationWindowItemViewModel>().As<IApplicationWindowItemViewModel>();
            // These two capture view models are concrete-only and per-dependency. The factory
            // below creates them one at a time.
            builder.RegisterType<ScreenshotWindowCaptureViewModel>();
            builder.RegisterType<DvmWindowCaptureViewModel>();
            builder.RegisterType<ClientCallModeVM>().As<ICallModeVM>().SingleInstance();
            // The lambda resolves IComponentContext instead of capturing o, because the context
            // passed to a registration lambda is valid only during that resolve, and the returned
            // delegate is called later.
            builder.Register<Func<bool, IWindowCaptureViewModel>>(o =>
            {
                var context = o.Resolve<IComponentContext>();
                // For example, passing true returns a new DvmWindowCaptureViewModel and passing
                // false a new ScreenshotWindowCaptureViewModel. Both are per-dependency, so each
                // call yields a fresh object.
                return isDwmEnabled => isDwmEnabled ? context.Resolve<DvmWindowCaptureViewModel>() : context.Resolve<ScreenshotWindowCaptureViewModel>();
            });
            // One MediaLibraryViewModel singleton is exposed under six interfaces, so naming,
            // update triggers, send-presentation parents and presentation providers all reach the
            // same object.
            builder.RegisterType<MediaLibraryViewModel>().As<IMediaLibraryViewModel>().As<IMediaLibraryViewModelCommon>().As<INewPresentationNaming>().As<IMediaUpdateTrigger>().As<ISendPresentationParentContainer>().As<Tortenex.CrmDesktop.ViewModels.Interfaces.Providers.IMediaLibraryPresentationProvider>().SingleInstance();
            builder.RegisterType<MediaLibraryTopBarViewModel>().As<IMediaLibraryTopBarViewModel>().SingleInstance();
            // The filters view model is shared under both its specific and its common interface.
            builder.RegisterType<MediaLibraryFiltersViewModel>().As<IMediaLibraryFiltersViewModel>().As<IMediaLibraryFiltersViewModelCommon>().SingleInstance();
            builder.RegisterType<FavoritesUtils>().As<IFavoritesUtils>().SingleInstance();
            builder.RegisterType<AEFavoritesService>().As<IAEFavoritesService>().SingleInstance();
            builder.RegisterType<UsageDataUtils>().As<IUsageDataUtils>().SingleInstance();
            builder.RegisterType<LabelUtils>().As<ILabelUtils>().SingleInstance();
            builder.RegisterType<ContentPreferenceService>().As<IContentPreferenceService>().SingleInstance();
            builder.RegisterType<ClmHiddenSlideService>().As<IClmHiddenSlideService>().SingleInstance();
            builder.RegisterType<PresentationDataUtils>().As<IPresentationDataUtils>().SingleInstance();
            builder.RegisterType<FeatureFlags>().As<IFeatureFlags>().SingleInstance();
            builder.RegisterType<AlternateCdnUtils>().As<IAlternateCdnUtils>().SingleInstance();
            // ExternallyOwned stops the container from disposing this singleton when the container
            // itself is disposed, so whoever owns its lifetime must dispose it.
            builder.RegisterType<EngageService>().As<IEngageService>().SingleInstance().ExternallyOwned();
            // AppInitService is exposed under all its interfaces, not its class, and is not
            // disposed by the container.
            builder.RegisterType<AppInitService>().AsImplementedInterfaces().SingleInstance().ExternallyOwned();
            builder.RegisterType<MediaLibraryService>().As<IMediaLibraryService>().SingleInstance().ExternallyOwned();
            builder.RegisterType<AppScreenSharingController>().As<IAppScreenSharingController>().SingleInstance().ExternallyOwned();
            // The constructor is called by hand so that a null message handler and a fixed false
            // argument can be passed. The other dependencies are resolved when this singleton is
            // first requested.
            builder.Register(_ => new MSIntegrationAuthRestApiClient(
                _.Resolve<SessionContextProvider>(),
                _.Resolve<ILogWrapper>(),
                httpMessageHandler: null,
                _.Resolve<IFeatureFlags>(),
                false)).As<IMSIntegrationAuthService>().SingleInstance();
            // One UpdateService instance answers both the update service and the update-state
            // provider interfaces, and the container does not dispose it.
            builder.RegisterType<UpdateService>().As<IUpdateService, IAppUpdateStateProvider>().SingleInstance().ExternallyOwned();
            // The entry assembly is read when this singleton is first resolved, and the string
            // arguments are passed through unchanged.
            builder.Register(o => new ProtocolRegistryService(o.Resolve<ILogWrapper>(), Assembly.GetEntryAssembly(), "82185E35-7DC5-4D16-8597-0BECEE2410FB", "com.tortenex.vaultcrm", "tortenex")).As<IProtocolRegistryService>().SingleInstance();
            builder.Register(o => new UpdateUninstallStringRegistryService(o.Resolve<ILogWrapper>())).As<IUpdateUninstallStringRegistryService>().SingleInstance();
            // AsSelf makes the provider resolvable only by its concrete type, which is how the
            // hand-built REST clients request it.
            builder.RegisterType<SessionContextProvider>().AsSelf().SingleInstance();
            builder.RegisterType<AppSettingsService>().As<IAppSettingsService>().SingleInstance();
            builder.RegisterType<MediaUtils>().As<IMediaUtils>().SingleInstance();
            // CurrentUICulture is read once, on first resolve, so this singleton keeps that
            // culture even if the UI culture changes later. It receives its own per-dependency
            // ResourceService.
            builder.Register(o => new LocalizationService(o.Resolve<ILogWrapper>(), System.Globalization.CultureInfo.CurrentUICulture, resourceService: o.Resolve<IResourceService>(), messageService: o.Resolve<IMessageService>())).As<ILocalizationService>().SingleInstance();
            // A singleton that the container never disposes.
            builder.RegisterType<ZoomSdkWrapper>().As<IZoomSdkWrapper>().SingleInstance().ExternallyOwned();
            builder.RegisterType<RemoteMeetingRestApiClient>().As<IMSTeamsRemoteMeetingService>().SingleInstance();
            // Autofac returns the last registration of a service for a plain resolve, so this
            // lambda-built client is the one handed out for IMSTeamsRemoteMeetingService. A
            // request for all registrations of that service yields both.
            builder.Register(_ => new RemoteMeetingRestApiClient(
                _.Resolve<SessionContextProvider>(),
                _.Resolve<ILogWrapper>(),
                httpMessageHandler: null,
                _.Resolve<IFeatureFlags>())).As<IMSTeamsRemoteMeetingService>().SingleInstance();
            // This service is per-dependency and ExternallyOwned, so each resolve creates a new
            // instance and the container disposes none of them.
            builder.RegisterType<ZoomRemoteMeetingService>().As<IZoomRemoteMeetingService>().ExternallyOwned();
            builder.RegisterType<DataBaseService>().As<IDataBaseService>().SingleInstance();
            builder.RegisterType<FileSystemService>().As<IFileSystemService>().SingleInstance();
            builder.RegisterType<MessageService>().As<IMessageService>().SingleInstance();
            builder.RegisterType<EngageLogUploadService>().As<IEngageLogUploadService>().SingleInstance();
            builder.RegisterType<CallReportService>().As<ICallReportService>().SingleInstance();
            // No lifetime is given, so each consumer gets its own MediaService.
            builder.RegisterType<MediaService>().As<IMediaService>();
            // The player service is one singleton under both the specific and the common player
            // interfaces.
            builder.RegisterType<ClmPlayerService>().As<IClmPlayerService, IClmPlayerServiceCommon>().SingleInstance();
            builder.RegisterType<KeyMessageDownloadStatusManager>().As<IKeyMessageDownloadStatusManager>().SingleInstance();
            builder.RegisterType<ChatHistoryCacheService>().As<IChatHistoryCacheService>().SingleInstance();
            builder.RegisterType<SettingsService>().As<ISettingsService>().SingleInstance();
            builder.RegisterType<FeatureFlags>().As<IFeatureFlags>().SingleInstance();
            builder.RegisterType<BrowserInstallerService>().As<IBrowserInstallerService>().SingleInstance();
            builder.RegisterType<TortenexOptionsManager>().As<ITortenexOptionsManager>().SingleInstance();
            builder.RegisterType<DefaultDirectoryManager>().As<IDefaultDirectoryManager>().SingleInstance();
            // One MediaTypeUtils object answers both media-type interfaces.
            builder.RegisterType<MediaTypeUtils>().As<IMediaTypeUtils, IMediaTypeHelper>().SingleInstance();
            builder.RegisterType<AppStateProvider>().As<IAppStateProvider>().SingleInstance();
            // Token lookups through ITokenService and IAccessTokenProvider reach the same
            // singleton.
            builder.RegisterType<TokenService>().As<ITokenService, IAccessTokenProvider>().SingleInstance();
            builder.RegisterType<ConnectionProvider>().As<IConnectionProvider>().SingleInstance();
            // Per-dependency, so every consumer, including the localization singleton, holds its
            // own ResourceService.
            builder.RegisterType<ResourceService>().As<IResourceService>();
            builder.RegisterType<ClmPlayer.Utils.PresentModeNavigationControls>().As<ClmPlayer.Utils.IPresentModeNavigationControls>().SingleInstance();
            // The key-message tracker is per-dependency, while the call tracker below is a shared
            // singleton.
            builder.RegisterType<ClmPlayer.Utils.KeyMessageTracker>().As<ClmPlayer.Utils.IKeyMessageTracker>();
            builder.RegisterType<ClmPlayer.Utils.MinSlideViewingDuration>().As<ClmPlayer.Utils.IMinSlideViewingDuration>().SingleInstance();
            builder.RegisterType<ClmPlayerWindowManager>().As<IClmPlayerWindowManager>().SingleInstance();
            builder.RegisterType<TrayMenuVM>().As<ITrayMenuVM>().SingleInstance();
            // The tray service is exposed under every interface it implements.
            builder.RegisterType<WindowsTrayService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ClmPlayer.Utils.CallKeyMessageTracker>().As<ClmPlayer.Utils.ICallKeyMessageTracker>().SingleInstance();
            // Hand-built like the other REST clients so that a null message handler can be passed.
            builder.Register(_ => new RemoteSignatureRestApiClient(
            	_.Resolve<SessionContextProvider>(),
            	_.Resolve<ILogWrapper>(),
            	httpMessageHandler: null,
            	_.Resolve<IFeatureFlags>())).As<IRemoteSignatureService>().SingleInstance();
            //Repository
            builder.RegisterType<WMDataQuery>().As<IWMDataQuery>().SingleInstance();
            // LocalSfdcDataService and VaultDataService are concrete-only singletons, resolved by
            // class name.
            builder.RegisterType<LocalSfdcDataService>().SingleInstance();
            builder.RegisterType<VaultDataQuery>().As<IVaultDataQuery>().SingleInstance();
            builder.RegisterType<VaultDataService>().SingleInstance();
            builder.RegisterType<TortenexOptionsManager>().As<ITortenexOptionsManager>().SingleInstance();
            //AdminDefinedColumnsService
            builder.RegisterType<AdminDefinedColumnsService>().As<IAdminDefinedColumnsService>().SingleInstance();
            //ClmFilterHelpers
            builder.RegisterType<ClmFilterHelpers>().As<IClmFilterHelpers>().SingleInstance();
            // Both selector view models are per-dependency, so each time one is shown it starts
            // from a new instance.
            builder.RegisterType<ClmObjectTypeSelectorVm>().As<IClmObjectTypeSelectorVm>();
            builder.RegisterType<AccountSelectorModalVM>().As<IAccountSelectorModalVM>();
            builder.RegisterType<ClmConfigService>().As<IClmConfigService>().SingleInstance();
            //UserObjectService
            builder.RegisterType<UserObjectService>().As<IUserObjectService>().SingleInstance();
            builder.RegisterType<WebView2Helper>().As<IWebView2Helper>().SingleInstance(); //Keep this before FFs because it's used there
            builder.RegisterType<FeatureFlagsDefaultValues>().As<IFeatureFlagsDefaultValues>().SingleInstance();
            builder.RegisterType<LocalFeatureFlagRepo>().As<IFeatureFlagRepo>().SingleInstance();
            builder.RegisterType<FeatureFlagProvider>().As<IFeatureFlagProvider>().SingleInstance();
            builder.RegisterType<DebugOptionsDefaultValues>().As<IDebugOptionsDefaultValues>().SingleInstance();
            builder.RegisterType<DebugOptionsRepo>().As<IDebugOptionsRepo>().SingleInstance();
            builder.RegisterType<DebugOptionsProvider>().As<IDebugOptionsProvider>().SingleInstance();
            // The multi-product, folder-naming and hash-cache helpers are shared singletons, so
            // cached folder data is common to every consumer.
            builder.RegisterType<MultiProductFileHelper>().As<IMultiProductFileHelper>().SingleInstance();
            builder.RegisterType<KeyMessageFolderNaming>().As<IKeyMessageFolderNaming>().SingleInstance();
            builder.RegisterType<GroupHash2FolderCache>().As<IGroupHash2FolderCache>().SingleInstance();
            builder.RegisterType<ClmPlayer.Utils.MultiProductPresentationsHelper>().As<ClmPlayer.Utils.IMultiProductPresentationsHelper>().SingleInstance();
            builder.RegisterType<ClmPlayer.Utils.ShowMessage>().As<ClmPlayer.Utils.IShowMessage>().SingleInstance();
            builder.RegisterType<PrepareWebinarOptions>().As<IPrepareWebinarOptions>().SingleInstance();
            //ZoomMeetingSettings
            builder.RegisterType<ZoomMeetingSettings>().As<IRemoteMeetingSettings>().SingleInstance();
            builder.RegisterType<GetTortenexMeetingType>().As<IGetTortenexMeetingType>().SingleInstance();
            // No As is given, so Autofac exposes the instance only as the lambda's return type,
            // CustomPresentationService, which is how the selector below resolves it.
            builder.Register(_ => new CustomPresentationService(
                _.Resolve<IDataBaseService>(),
                _.Resolve<ISettingsService>(),
                _.Resolve<IMetadataProvider>(),
                _.Resolve<IDataBaseUtils>(),
                _.Resolve<ILogWrapper>())).SingleInstance();
            // Registered both as the concrete class and as its interface, so the selector below
            // can resolve the concrete type and share the same singleton.
            builder.Register(_ => new CustomDocumentPresentationService(
                    _.Resolve<IDataBaseService>(),
                    _.Resolve<IClmConfigService>(),
                    _.Resolve<IDbConnectionProvider>(),
                    _.Resolve<IMetadataProvider>(),
                    _.Resolve<IDataBaseUtils>(),
                    _.Resolve<ILogWrapper>()))
                .As<CustomDocumentPresentationService>().As<ICustomDocumentPresentationService>().SingleInstance();
            // This registration has no SingleInstance, so the lambda runs on every resolve and
            // reads the current content source each time. Each branch still returns its own
            // singleton.
            builder.Register(_ =>
            {
                // A static value read at resolve time, not at build time, so a change to it
                // affects later resolves of the inner service.
                var contentSource = ClmIocController.ContentSource;
                // The CLM document model's sources (the sign-in's BinaryFileAndClmDocument, the media library's
                // DatabaseWithModelsOnly) select the document-backed service, and any other source selects
                // CustomPresentationService. The cast gives both branches the type
                // ICustomPresentationServiceInner, and that type is also the service this lambda
                // is registered under.
                return contentSource is ClmContentSource.BinaryFileAndClmDocument or ClmContentSource.DatabaseWithModelsOnly ? _.Resolve<CustomDocumentPresentationService>() as ICustomPresentationServiceInner : _.Resolve<CustomPresentationService>();
            });
            // Per-dependency, so each ICustomPresentationService consumer gets a new wrapper
            // instance.
            builder.RegisterType<CustomPresentationServiceImpl>().As<ICustomPresentationService>();
            builder.RegisterType<WhatsAppLinkShare>().As<IWhatsAppLinkShare>();
            builder.RegisterType<LineWorksLinkShare>().As<ILineWorksLinkShare>();
            // An explicit InstancePerDependency, matching the default. These send-presentation
            // helpers are created fresh for each consumer.
            builder.RegisterType<SendPresentationLogService>().As<ISendPresentationLogService>().InstancePerDependency();
            builder.RegisterType<HttpClientWrapper>().As<IHttpClientWrapper>().InstancePerDependency();
            builder.RegisterType<SfdcDataServiceWrapper>().As<ISfdcDataServiceWrapper>().InstancePerDependency();
            // The factory is a singleton even though the data services it sits beside are
            // per-dependency.
            builder.RegisterType<LocalDataServiceFactory>().As<IVaultDataServiceFactory>().SingleInstance();
            builder.RegisterType<FullClientSendPresentationDataService>().As<ISendPresentationDataService>().InstancePerDependency();
            // The send-presentation view model is shared, while its data service is
            // per-dependency.
            builder.RegisterType<SendPresentationVM>().As<ISendPresentationVM>().SingleInstance();
            // The email composer and service use the default lifetime and are created anew on each
            // resolve.
            builder.RegisterType<ApprovedEmailComposer>().As<IApprovedEmailComposer>();
            builder.RegisterType<ApprovedEmailService>().As<IApprovedEmailService>();
            // Each view that takes IZoomLevel gets its own zoom-level control.
            builder.RegisterType<ClmPlayer.View.Controls.ZoomLevel>().As<ClmPlayer.View.Controls.IZoomLevel>().InstancePerDependency();
            builder.RegisterType<RemoteClmService>().As<IRemoteClmService>().SingleInstance();
            builder.RegisterType<DataBaseUtils>().As<IDataBaseUtils>().SingleInstance();
            builder.RegisterType<SyncManager>().As<ISyncManager>().SingleInstance();
            // The app object is exposed under all of its interfaces and shared as one singleton.
            builder.RegisterType<CrmDesktopApp>().AsImplementedInterfaces().SingleInstance();
            // The device-registration service and AuthSettings are concrete-only singletons.
            builder.RegisterType<DeviceRegistrationService>().SingleInstance();
            builder.RegisterType<AuthSettings>().SingleInstance();
            builder.RegisterType<AuthTokenService>().As<IAuthTokenService>().SingleInstance();
            builder.RegisterType<AuthService>().As<IAuthService>().SingleInstance();
            builder.RegisterType<AuthProvider>().As<IAuthProvider>().SingleInstance();
            builder.RegisterType<MSAuthProvider>().As<IMSAuthProvider>().SingleInstance();
            builder.RegisterType<TortenexCommonProvider>().As<ITortenexCommonProvider>().SingleInstance();
            builder.RegisterType<UserInfoProvider>().As<IUserInfoProvider>().SingleInstance();
            // These two are registered only as their concrete types.
            builder.RegisterType<TortenexSyncCommonProvider>().SingleInstance();
            builder.RegisterType<CustomAppActionReactor>().SingleInstance();
            builder.RegisterType<OutlookStateService>().As<IOutlookStateService>().SingleInstance();
            builder.RegisterType<CcmTranslatorExceptionService>().As<ICcmTranslatorExceptionService>().SingleInstance();
            builder.RegisterType<CcmTranslator>().As<ICcmTranslator>().SingleInstance();
            builder.RegisterType<ClmDocModelTranslator>().As<IClmDocModelTranslator>().SingleInstance();
            builder.RegisterType<ClmDeviceIdProvider>().As<IClmDeviceIdProvider>().SingleInstance();
            // Extension method that adds more registrations to this same builder. It must run
            // before Build, because registrations added after Build have no effect on the built
            // container.
            builder.AddWinModernRefernces();
            //advanced calculation
            builder.RegisterType<IsiPiDataBaseService>().As<IIsiPiDataBaseService>().InstancePerDependency();
            builder.RegisterType<IsiPiDataService>().As<IIsiPiDataService>().InstancePerDependency();
            // Exposed under every interface it implements, as one shared singleton.
            builder.RegisterType<MeetingSchedulingService>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<EMDialogService>().As<IEMDialogService>().SingleInstance();
            builder.RegisterType<EMRepoService>().As<IEMDatabaseServiceProviding>().SingleInstance();
            builder.RegisterType<EMAttendeeRecentEventsService>().As<IEMAttendeeRecentEventsService>().SingleInstance();
            //EM Speaker
            builder.RegisterType<EMSpeakerRecentEventsService>().As<IEMSpeakerRecentEventsService>().SingleInstance();
            builder.RegisterType<EMEventCreationDataService>().As<IEMEventCreationDataService>().SingleInstance();
            // Concrete-only and per-dependency, so each request gets a new helper.
            builder.RegisterType<EMEventCreationHelper>();
            builder.RegisterType<PageLayoutEngine>().As<IPageLayoutEngine>().SingleInstance();
            builder.RegisterType<EMEventMaterialService>().As<IEMEventMaterialService>().SingleInstance();
            builder.RegisterType<EMEventActionService>().As<IEMEventActionService>().SingleInstance();
            builder.RegisterType<ObjectSyncListener>().As<IObjectSyncListener>().SingleInstance();
            builder.RegisterType<GatewayRequestExecutor>().As<IGatewayRequestExecutor>().SingleInstance();
            // Registered only as its concrete type.
            builder.RegisterType<RepoAccountProfiling>().SingleInstance();
            builder.RegisterType<MediaAgentService>().As<IMediaAgentService>().SingleInstance();
            builder.RegisterType<SNKeyStakeholderService>().As<ISNKeyStakeholderService>().SingleInstance();
            // Singleton that the container does not dispose, so its owner must dispose it.
            builder.RegisterType<FroalaWebView2Service>().As<IWebView2Service>().SingleInstance().ExternallyOwned();
            // Build freezes the registrations. The container is stored statically so that code
            // outside the locator can resolve from it.
            Container = builder.Build();
            // Wraps the container in the CommonServiceLocator adapter, and the caller caches the
            // result as ServiceLocator.
            return new AutofacServiceLocator(Container);
        }
    }
}
