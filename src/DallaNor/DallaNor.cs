/*
 * Registers the desktop client's services, view models and windows in an Autofac container through
 * one extension method on ContainerBuilder, which has to run before the container is built. Most
 * services are singletons, some exposed by interface and some by concrete type, while view models
 * that need a fresh copy are left at the default per-resolve lifetime. Several registrations pick
 * their implementation from LegacySupport settings: the lambdas choose again at each resolve, but
 * the remote meeting translation service is chosen once, while this method runs. An AutoMapper
 * configuration is built here and shared as one IMapper. A few uploaders and web clients are
 * constructed by hand in lambdas that resolve their dependencies from the same container.
 */
using System;
using System.Net.Http;
using Autofac;
using AutoMapper;
using SeltaVo.Auth;
using SeltaVo.Auth.LocalStorage;
using SeltaVo.Cache;
using SeltaVo.CustomWindows;
using SeltaVo.Database;
using SeltaVo.LookupCriteriaFilter;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.RemoteMeeing;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Sync.Nitro;
using SeltaVo.Utils;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.Validation.SearchFilter;
using SeltaVo.View.EM;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.SettingsPane;
using MelneDor.HostApp.Presentation.Views;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.Services.BusinessRules;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CrmDesktop.Services.Database;
using Tortenex.CrmDesktop.Services.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ValroNor;
using AccountDataService = SeltaVo.Repository.AccountDataService;
using ActivityLogUploadHandler = SeltaVo.Service.ActivityLogUploadHandler;
using CallMultiExpenseService = SeltaVo.Service.CallMultiExpenseService;
using CommFuncCaller = SeltaVo.Auth.CommFuncCaller;
using CreateAccountListVM = SeltaVo.ViewModel.MyAccounts.CreateAccountListVM;
using CreateTortenexSecureString = SeltaVo.Auth.CreateTortenexSecureString;
using EditAccountListVM = SeltaVo.ViewModel.MyAccounts.EditAccountListVM;
using MetadataProvider = SeltaVo.Service.MetadataProvider;
using SelectAccountsVM = SeltaVo.ViewModel.MyAccounts.SelectAccountsVM;
using ViewModelBuilder = SeltaVo.ViewModel.ViewModelBuilder;
using VMAccountParentSelector = SeltaVo.ViewModel.Network.VMAccountParentSelector;
using VMAddOtherCallObjectives = SeltaVo.ViewModel.Call.VMAddOtherCallObjectives;
using VMDCRNotes = SeltaVo.ViewModel.Network.VMDCRNotes;
using VMNASResults = SeltaVo.ViewModel.Network.VMNASResults;
using VMSearchCallDetailProducts = SeltaVo.ViewModel.Call.VMSearchCallDetailProducts;
using VMViewRecordErrors = SeltaVo.ViewModel.VMViewRecordErrors;
using NitroDbRepositoryDbRepository = SeltaVo.Sync.Nitro.NitroDbRepositoryDbRepository;
using DatabaseFuncWrapper = SeltaVo.Database.DatabaseFuncWrapper;
using AutoSyncDownloadManager = SeltaVo.Sync.AutoSyncDownloadManager;
using AutoSyncDownloadWebApiClient = SeltaVo.Sync.AutoSyncDownloadWebApiClient;
using MobileTransactionUploadWebApiClientAPI = SeltaVo.Sync.MobileTransactionUploadWebApiClientAPI;
using MobileTransactionUploaderAPI = SeltaVo.Sync.MobileTransactionUploader;

namespace DallaNor
{
    /// <summary>
    /// Static holder for the registration extension method; it keeps no state of its own.
    /// </summary>
    public static class DallaNor
    {
        /// <summary>
        /// Called as builder.AddWinModernRefernces(), this adds every registration below to the
        /// caller's ContainerBuilder. Nothing is resolved here, because lambdas run only when the
        /// built container is asked for their service, so the LegacySupport values they read must
        /// be set by then. If a later registration on the same builder targets the same service,
        /// Autofac uses that later one as the default.
        /// </summary>
        public static void AddWinModernRefernces(this ContainerBuilder builder)
        {
            // AutoMapper mapping
            var config = new MapperConfiguration(x =>
            {
                // A string equal to "true" ignoring case maps to true, and anything else maps to
                // false. For example, "True" and "TRUE" give true, while "yes", "1", an empty
                // string or null give false.
                x.CreateMap<string, bool>().ConvertUsing(s =>
                    string.Equals(s, "true", StringComparison.OrdinalIgnoreCase));
                // ReverseMap also creates the opposite map, so MAccount converts back to
                // account__v by the same member matching; the DCR field type map on the next line
                // works the same way.
                x.CreateMap<account__v, MAccount>().ReverseMap();
                x.CreateMap<dcr_field_type__v, MDCRFieldType>().ReverseMap();
            });
            
            // One mapper is built from the configuration above and shared by every consumer of
            // IMapper.
            builder.RegisterInstance<IMapper>(config.CreateMapper()).As<IMapper>().SingleInstance();
            // AsImplementedInterfaces exposes HpcrService under each interface it implements but
            // not as its own class, so callers must request it through one of those interfaces.
            builder.RegisterType<HpcrService>().AsImplementedInterfaces().SingleInstance();

          builder.RegisterType<AutoSyncNavigationHelpers>()
              .As<IAutoSyncNavigationHelpers>().SingleInstance();
         // RegisterInstance without As registers the object under its own concrete type. The
         // lambdas below rely on this to resolve NavigationService, OverlayNavigationService and
         // AutomationNavigationService directly. These three instances are created when this
         // method runs, not on first use.
         builder.RegisterInstance(new NavigationService())
              .SingleInstance();
            builder.RegisterInstance(new OverlayNavigationService())
              .SingleInstance();
            builder.RegisterInstance(new AutomationNavigationService())
              .SingleInstance();
            builder.RegisterType<FullTextSearch>().As<IFullTextSearch>().SingleInstance();
            builder.RegisterType<EMManageSheetPresenterFactory>().As<IEMManageSheetPresenterFactory>().SingleInstance();
            // register NavigationService with automation support
            builder.Register(o =>
                {
                    // This lambda has no SingleInstance, so ActivatedNavigationServiceType is read
                    // again at every resolve. Each branch returns a shared instance, so changing
                    // the setting switches which shared service later consumers receive. For
                    // example, with the setting at Overlay, INavigationService yields the
                    // OverlayNavigationService instance.
                    if (LegacySupport.ActivatedNavigationServiceType == NavigationServiceTypes.Default)
                    {
                        return o.Resolve<NavigationService>();
                    }
                    else if (LegacySupport.ActivatedNavigationServiceType ==  NavigationServiceTypes.Automation)
                    {
                        return o.Resolve<AutomationNavigationService>();
                    }
                    else if (LegacySupport.ActivatedNavigationServiceType ==  NavigationServiceTypes.Overlay)
                    {
                        return o.Resolve<OverlayNavigationService>();
                    }
                    else
                    {
                        // Any value outside the three handled ones fails the resolve with the
                        // value in the message, and the exception surfaces in whichever component
                        // depends on INavigationService.
                        throw new NotSupportedException(String.Format("{0} type not supported", LegacySupport.ActivatedNavigationServiceType));
                    }
                })
                .As<INavigationService>();

            // INavigationServiceBase always maps to the default NavigationService instance,
            // whatever ActivatedNavigationServiceType holds.
            builder.Register(o =>
                {
                    return o.Resolve<NavigationService>();
                })
                .As<INavigationServiceBase>();        
            
            builder.RegisterType<HomePageNavigationHelpers>()
                .As<IHomePageNavigationHelpers>().SingleInstance();
            builder.RegisterType<PopupNavigationChecker>()
                .As<IPopupNavigationChecker>().SingleInstance();
          
            // The login and general page view models are shared singletons, unlike the view models
            // registered further down, which are rebuilt on each resolve.
            builder.RegisterType<VMPageLogin>().SingleInstance();
            builder.RegisterType<VMGeneralPage>().SingleInstance();

            // MediaLibraryWindow is registered both as itself and as IMediaLibraryWindow. The
            // lambda that follows registers IMediaLibraryWindow again, and because Autofac takes
            // the last registration as the default, plain resolves of the interface go through
            // that lambda. AsSelf is what lets the lambda fetch the singleton window.
            builder.RegisterType<MediaLibraryWindow>().As<IMediaLibraryWindow>().AsSelf().SingleInstance();
            builder.Register(o =>
                {
                    IMediaLibraryWindow mediaLibraryWindow = null;
                    if (LegacySupport.ActivatedNavigationServiceType == NavigationServiceTypes.Automation)
                    {
                        // In automation mode the lambda returns the static
                        // AutomationMasterWindow.Instance directly instead of a container-built
                        // window, so Autofac does not manage that window's lifetime.
                        mediaLibraryWindow = SeltaVo.AutomationMasterWindow.Instance;
                    }
                    else
                    {
                        mediaLibraryWindow = o.Resolve<MediaLibraryWindow>();
                    }
                    return mediaLibraryWindow;
                })
                .As<IMediaLibraryWindow>();
            // Both busy windows keep Autofac's default per-dependency lifetime, so each resolve of
            // IBusyWindow creates a new window of whichever kind the setting selects at that
            // moment.
            builder.RegisterType<BusyWindow>();
            builder.RegisterType<AutomationBusyWindow>();
            builder.Register<IBusyWindow>(o =>
                {
                    if (LegacySupport.ActivatedNavigationServiceType == NavigationServiceTypes.Automation)
                    {
                        return o.Resolve<AutomationBusyWindow>();
                    }
                    return o.Resolve<BusyWindow>();
                })
                .As<IBusyWindow>();

            // Unlike the lambdas above, this check runs once while the method executes, so the
            // kind of translation service is fixed by ActivatedNavigationServiceType at
            // registration time. A new translation service object is still created on each
            // resolve.
            if (LegacySupport.ActivatedNavigationServiceType == NavigationServiceTypes.Automation)
            {
                builder.RegisterType<AutomationRemoteMeetingTranslationService>()
                    .As<IRemoteMeetingTranslationService>();
            }
            else
            {
                builder.RegisterType<RemoteMeetingTranslationService>()
                    .As<IRemoteMeetingTranslationService>();
            }
            // The overlay controller, message manager and default message updater are each one
            // shared instance for the container's life.
            builder.RegisterType<OverlayController>().SingleInstance();
            builder.RegisterType<TortenexMessageManager>().As<ITortenexMessageManager>().SingleInstance();
            builder.RegisterType<DefaultMessageUpdater>().As<IDefaultMessageUpdater>().SingleInstance();
            // DialogService is exposed only as IDialogServiceMySchedule, so resolving
            // DialogService by its own type is not possible.
            builder.RegisterType<DialogService>()
                .As<IDialogServiceMySchedule>().SingleInstance();
            
            // This registration has no SingleInstance, so each resolve of ISecureString gets its
            // own object.
            builder.RegisterType<TortenexSecureString>().As<ISecureString>();
            // Each TypedParameter is matched to a constructor parameter by its type, string or
            // bool, not by its name. It takes that argument's place instead of a container lookup.
            builder.RegisterType<CreateTortenexSecureString>()
                .As<ICreateISecureString>()
                .WithParameter(new TypedParameter(typeof(string), "input"))
                .WithParameter(new TypedParameter(typeof(bool), "destroy"));
            // The metadata, settings, options, installer error and activity log helpers are
            // singletons. The handcrafted lambdas below resolve the activity log wrapper and
            // receive this same instance.
            builder.RegisterType<MetadataFuncManager>().As<IMetadataFuncManager>().SingleInstance();
            builder.RegisterType<TortenexSettingsManager>().As<ITortenexSettingsManager>().SingleInstance();
            builder.RegisterType<TortenexOptionsManagerAPI>().As<ITortenexOptionsManagerAPI>().SingleInstance();
            builder.RegisterType<InstallerErrorCodeHandler>().As<IInstallerErrorCodeHandler>().SingleInstance();
            builder.RegisterType<ActivityLogWrapper>().As<IActivityLogWrapper>().SingleInstance();

            // Resiter ActivityLogUploadHandler
            builder.Register(o => 
            {
                // The handler is built by hand so its final constructor argument is passed as null
                // instead of being resolved. SingleInstance runs this lambda once, on first
                // request, and then reuses the handler.
                return new ActivityLogUploadHandler(
                    o.Resolve<ICommFuncCallerEx>(),
                    o.Resolve<IAuthLogger>(),
                    o.Resolve<ITortenexMessageManager>(),
                    o.Resolve<IActivityLogWrapper>(),
                    null);
            })
                .As<IActivityLogUploadHandler>().SingleInstance();

            // The mobile transaction uploader is resolved by type, so its constructor arguments
            // come from the container.
            builder.RegisterType<MobileTransactionUploaderAPI>().As<IMobileTransactionUploaderAPI>().SingleInstance();

            // Register AutoSyncDownloadWebApiClient
            builder.Register(o =>
                {
                    // This client and the two that follow are constructed in lambdas. Each one
                    // resolves the logger, communication caller or activity log wrapper registered
                    // in this method, and each is built once, on first request.
                    return new AutoSyncDownloadWebApiClient(
                        o.Resolve<ICommFuncCallerEx>(),
                        o.Resolve<IAuthLogger>(),
                        o.Resolve<IActivityLogWrapper>());
                })
                .As<IAutoSyncDownloadWebApiClient>().SingleInstance();

            // Register AutoSyncDownloadManager
            builder.Register(o =>
                {
                    return new AutoSyncDownloadManager(
                        o.Resolve<ICommFuncCallerEx>(),
                        o.Resolve<IActivityLogWrapper>(),
                        o.Resolve<ITortenexCommonProvider>());
                })
                .As<IAutoSyncDownloadManager>().SingleInstance();

            // Register MobileTransactionUploadWebApiClientAPI
            builder.Register(o =>
                {
                    return new MobileTransactionUploadWebApiClientAPI(
                        o.Resolve<IAuthLogger>(),
                        o.Resolve<ICommFuncCallerEx>(),
                        o.Resolve<IActivityLogWrapper>(),
                        o.Resolve<ITortenexMessageManager>());
                })
                .As<IMobileTransactionUploadWebApiClientAPI>().SingleInstance();
            
            // The crash log handler is created per resolve. The web API client below is a
            // singleton whose last constructor argument is passed as null.
            builder.RegisterType<CrashLogUploaderHandler>().As<ICrashLogUploadHandler>();
            builder.Register(o =>
                {
                    return new CrashLogUploaderWebApiClient(
                        o.Resolve<IAuthLogger>(),
                        o.Resolve<ICommFuncCallerEx>(),
                        o.Resolve<IActivityLogWrapper>(),
                        null);
                })
                .As<ICrashLogUploaderWebApiClient>().SingleInstance();
            // The Nitro web client, parser, repository, sync and JavaScript helpers are all
            // singletons, so any state they hold lasts for the container's life.
            builder.RegisterType<NitroSyncWebApiClient>().As<INitroSyncWebApiClient>().SingleInstance();
            builder.RegisterType<NitroMessageParser>().As<INitroMessageParser>().SingleInstance();
            builder.RegisterType<NitroDbRepositoryDbRepository>().As<INitroDbRepository>().SingleInstance();
            builder.RegisterType<NitroSync>().As<INitroSync>().SingleInstance();
            builder.RegisterType<NitroJavaScriptHelpers>().As<INitroJavascriptHelpers>().SingleInstance();
            // The authentication manager is one shared instance behind IAuthenticationManager.
            builder.RegisterType<AuthenticationManager>().As<IAuthenticationManager>().SingleInstance();

            // The following is an out-of-box supported approach of setting *a* specific dependency value.
            // However, this value may get over-written by other values in the DI container!
            builder.Register<HttpMessageHandler>(
                    o =>
                    {
                        // The lambda runs once because of SingleInstance, so every component that
                        // takes an HttpMessageHandler shares one handler. That handler sends the
                        // current user's default network credentials to the proxy.
                        return new HttpClientHandler() { DefaultProxyCredentials = System.Net.CredentialCache.DefaultNetworkCredentials };
                    })
                .SingleInstance();
            
            // Register Manager Classes
            builder.RegisterType<AuthLocalStorageManager>()
                .As<Tortenex.CrmDesktop.Common.Interfaces.IAuthLocalStorageManager>().SingleInstance();
            // The local storage managers and the auth logger are singletons exposed only through
            // their interfaces.
            builder.RegisterType<UserVaultsLocalStorageManager>()
                .As<IUserVaultsLocalStorageManager>().SingleInstance();
            builder.RegisterType<AuthLogger>().As<IAuthLogger>().SingleInstance();
            // One CommFuncCaller instance serves both ICommFuncCaller and ICommFuncCallerEx, so
            // any state it holds is shared across both interfaces.
            builder.RegisterType<CommFuncCaller>()
                .As<ICommFuncCaller>().As<ICommFuncCallerEx>().SingleInstance();
            // Likewise, one WinRtStorageProvider answers for both IStorageProvider and
            // IStorageProviderEx.
            builder.RegisterType<WinRtStorageProvider>().As<IStorageProvider>().As<IStorageProviderEx>().SingleInstance();
            
            // User Content Constants objects
            builder.RegisterInstance(new CRMUserContentConstants()).SingleInstance();
            // Both constants objects are created up front, and the lambda below only chooses
            // between them.
            builder.RegisterInstance(new MedicalUserContentConstants()).SingleInstance();
            // The lambda reads LegacyApplicationType on each resolve and returns the matching
            // shared constants instance. Any other application type throws NotSupportedException
            // with no message. The service type comes from Register<IUserContentConstants>, so no
            // As call is needed.
            builder.Register<IUserContentConstants>(o =>
            {
                if (LegacySupport.LegacyApplicationType == LegacyApplicationType.CRM)
                {
                    return o.Resolve<CRMUserContentConstants>();
                }
                else if (LegacySupport.LegacyApplicationType == LegacyApplicationType.Medical)
                {
                    return o.Resolve<MedicalUserContentConstants>();
                }
                else
                {
                    throw new NotSupportedException();
                }
            });


            // Resgister AutoSyncMergeManager
            builder.Register(o =>
                {
                    // The merge manager needs only the activity log wrapper and is built once, on
                    // first request.
                    return new AutoSyncMergeManager(
                        o.Resolve<IActivityLogWrapper>());
                })
                .As<IAutoSyncMergeManager>().SingleInstance();
            
            // The status manager and the database, refresh and repo-login wrappers are singletons
            // exposed only by their interfaces.
            builder.RegisterType<AutoSyncStatusManager>().As<IAutoSyncStatusManager>().SingleInstance();
            builder.RegisterType<DatabaseFuncWrapper>().As<IDatabaseFunc>().SingleInstance();
            builder.RegisterType<RefreshUtilsWrapper>().As<IRefreshUtils>().SingleInstance();
            builder.RegisterType<RepoLoginWrapper>().As<IRepoLogin>().SingleInstance();

            // HPDataAutoSync is resolvable only by its concrete type.
            builder.RegisterType<HPDataAutoSync>().SingleInstance();

            // VodDatabase singleton used in HomePageVM
            builder.RegisterType<VodDatabaseService>().AsImplementedInterfaces().SingleInstance();          
            
            // The data service, search filter, remote meeting, popup and call report helpers below
            // are single shared instances behind their interfaces.
            builder.RegisterType<DataServiceUtilsAgent>()
              .As<IDataServiceUtilsAgent>().SingleInstance();
            builder.RegisterType<SearchFilterHelpers>()
                .As<ISearchFilterHelpers>().SingleInstance();
            builder.RegisterType<RemoteMeetingServiceAPI>()
              .As<IRemoteMeetingServiceAPI>().SingleInstance();
            builder.RegisterType<ScheduleRemoteMeetingUtils>()
              .As<IScheduleRemoteMeetingUtils>().SingleInstance();
            builder.RegisterType<TortenexMessagePopupUtils>()
              .As<ITortenexMessagePopupUtils>().SingleInstance();
            builder.RegisterType<CallReportMedicalDiscussionRequiredValidator>()
              .As<ICallReportMedicalDiscussionRequiredValidator>().SingleInstance();            
            builder.RegisterType<CallReportStateDistributorStatusUtils>()
              .As<ICallReportStateDistributorStatusUtils>().SingleInstance();
            
            // A single MetadataProvider instance answers for both IMetadataProvider and
            // IMetadataProviderCommon.
            builder.RegisterType<MetadataProvider>().SingleInstance()
                .As<IMetadataProvider>()
                .As<IMetadataProviderCommon>();
            builder.RegisterType<RelatedListMetadataProvider>().SingleInstance()
                .As<SeltaVo.Service.IRelatedListMetadataProvider>();
            builder.RegisterType<MetadataDbService>().SingleInstance()
                .As<IMetadataDbService>();
            // Fully qualified names tie each interface to its Tortenex.CrmDesktop.Services.Core
            // implementation.
            builder.RegisterType<Tortenex.CrmDesktop.Services.Core.DbConnectionProvider>()
                .As<Tortenex.CrmDesktop.Common.Interfaces.Core.IDbConnectionProvider>().SingleInstance();
            builder.RegisterType<Tortenex.CrmDesktop.Services.Core.CommonFolderPathProvider>()
                .As<Tortenex.CrmDesktop.Common.Interfaces.Core.ICommonFolderPathProvider>().SingleInstance();
            // The content name, connection check and clear transaction services are singletons.
            builder.RegisterType<ContentNameProvider>().SingleInstance().As<IContentNameProvider>();
            builder.RegisterType<InternetConnectionCheckService>().SingleInstance().As<IInternetConnectionCheckService>();           
            builder.RegisterType<ClearTransactionService>().As<IClearTransactionService>().SingleInstance();

            // Required so that VMPageViewRecords have the helper classes injected
            builder.RegisterType<ViewModelBuilder>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<CallMultiExpenseService>().As<ICallMultiExpenseService>().SingleInstance();
            // This is an open generic registration: a request for IDbCrudService<T> is served by
            // DbCrudService<T> for any T. SingleInstance keeps one instance per closed type, so
            // IDbCrudService<account__v> and IDbCrudService<MAccount> receive different objects.
            builder.RegisterGeneric(typeof(DbCrudService<>)).As(typeof(IDbCrudService<>)).SingleInstance();
            // The settings and preferences services and providers are separate singletons, each
            // behind its own interface.
            builder.RegisterType<DataChangeRequestService>().As<IDataChangeRequestService>().SingleInstance();
            builder.RegisterType<TortenexSettingsService>().As<ITortenexSettingsService>().SingleInstance();
            builder.RegisterType<TortenexSettingsProvider>().As<Tortenex.CrmDesktop.Common.Interfaces.Services.ITortenexSettingsProvider>().SingleInstance();
            builder.RegisterType<PreferencesService>().As<IPreferencesService>().SingleInstance();
            builder.RegisterType<PreferencesProvider>().As<Tortenex.CrmDesktop.Common.Interfaces.Services.IPreferencesProvider>().SingleInstance();
            builder.RegisterType<TortenexAccountSettingsProvider>().As<ITortenexAccountSettingsProvider>().SingleInstance();
            builder.RegisterType<Tortenex.CrmDesktop.Services.VaultApi.NetworkAccountSearchService>().As<Tortenex.CrmDesktop.Services.Interfaces.INetworkAccountSearchService>().SingleInstance();
            builder.RegisterType<GoOnlineService>().As<IGoOnlineService>().SingleInstance();
            builder.RegisterType<FileContentTemplateProvider>().As<SeltaVo.Utils.IFileContentTemplateProvider>().SingleInstance();
            // VMNASResults keeps the default lifetime, so each resolve starts with a fresh results
            // view model.
            builder.RegisterType<VMNASResults>().AsSelf();
            builder.RegisterType<ViewCallHelper>().As<IViewCallHelper>().SingleInstance();
            builder.RegisterType<ViewSurveyTargetHelper>().As<IViewSurveyTargetHelper>().SingleInstance();
            // CriteriaVqlPredicateGenerator is the object handed out for IVqlQueryBuilder.
            builder.RegisterType<CriteriaVqlPredicateGenerator>().As<IVqlQueryBuilder>().SingleInstance();
            // The global account import, search and account import services are singletons.
            builder.RegisterType<GlobalAccountImportService>().As<IGlobalAccountImportService>().SingleInstance();
            builder.RegisterType<GlobalAccountSearchService>().As<IGlobalAccountSearchService>().SingleInstance();
            builder.RegisterType<AccountImportService>().As<IAccountImportService>().SingleInstance();
            builder.RegisterType<AutoSyncTrigger>().As<IAutoSyncTrigger>().SingleInstance();
            // The bottom bar view model is one shared instance, exposed only as
            // IBottomAppBarNavSupport.
            builder.RegisterType<VmTortenexSunriseBottomBar>().As<IBottomAppBarNavSupport>().SingleInstance();
                       
            // Resolving dependencies
            builder.RegisterType<CreateAccountListVM>().AsSelf();
            // These view models and AccountDataService are registered as themselves with the
            // default lifetime. Each resolve builds a new object whose constructor dependencies
            // are filled from the container.
            builder.RegisterType<EditAccountListVM>().AsSelf();
            builder.RegisterType<SelectAccountsVM>().AsSelf();
            builder.RegisterType<VMDCRNotes>().AsSelf();
            builder.RegisterType<VMSearchCallDetailProducts>().AsSelf();
            builder.RegisterType<VMAddOtherCallObjectives>().AsSelf();
            builder.RegisterType<AccountDataService>().AsSelf();
            builder.RegisterType<VMAccountParentSelector>().AsSelf();
            builder.RegisterType<VMViewRecordErrors>().AsSelf();
            builder.RegisterType<VMEditProductMetricsDetailGroups>().AsSelf();

            // Email interface
            builder.RegisterType<EmailSaveNotificationCoordinator>().SingleInstance();
            // The email coordinator and tab session data are singletons resolved by concrete type,
            // as is the view count cache behind IAccountViewCountCache. Any state kept in them is
            // shared by every consumer that resolves them.
            builder.RegisterType<AccountViewCountCache>().As<IAccountViewCountCache>().SingleInstance();
            builder.RegisterType<EmailTabSessionData>().SingleInstance();
            }
    }
}
