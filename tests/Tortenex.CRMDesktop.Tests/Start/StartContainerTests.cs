using System.Globalization;
using Autofac;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Controllers;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Presentation.Views;
using Prism.Events;
using ReactiveUI;
using Splat;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Providers;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;
using Selta = global::SeltaVo.Service;

namespace Tortenex.CRMDesktop.Tests.Start
{
    /// <summary>The container App builds with IOCProvider (and DallaNor's registrations), resolved as the start does.</summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class StartContainerTests
    {
        internal sealed class OneInstance : ISingleInstanceApp
        {
            public Task<bool> SignalExternalCommandLineArgs(IList<string> args) => Task.FromResult(true);
            public Task<System.Diagnostics.Process> ShutdownAndKill() => Task.FromResult<System.Diagnostics.Process>(null);
        }

        [Fact]
        public void ContainerGivesTheStartItsServices()
        {
            var culture = CultureInfo.CurrentUICulture;
            var folder = Directory.CreateTempSubdirectory("crm-start-").FullName;
            try
            {
                // The Linux test host runs under the invariant culture; LocalizationService reads the language from the name.
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                // App() initialises the dispatcher first; there is no DispatcherQueue here, so the inline test mode.
                DispatcherHelper.Initialize(true);
                var locator = IOCProvider.CreateServiceLocator(LegacyApplicationType.CRM, null, new OneInstance());
                ServiceLocator.SetLocatorProvider(() => locator);
                locator.GetInstance<ICommonFolderPathProvider>().BaseFolder = folder;

                // What App() and OnLaunched take from the container, and the class each must be.
                var wiring = new (Type Service, Type Class)[]
                {
                    (typeof(ILogWrapper), typeof(LogWrapper)),
                    (typeof(IAppSettingsService), typeof(AppSettingsService)),
                    (typeof(IFileSystemService), typeof(FileSystemService)),
                    (typeof(IAppArgumentService), typeof(AppArgumentService)),
                    (typeof(IProtocolRegistryService), typeof(ProtocolRegistryService)),
                    (typeof(IUpdateUninstallStringRegistryService), typeof(UpdateUninstallStringRegistryService)),
                    (typeof(IEventAggregator), typeof(EventAggregator)),
                    (typeof(Selta.IHpcrService), typeof(Selta.HpcrService)),
                    (typeof(Selta.IRemoteMeetingTranslationService), typeof(Selta.RemoteMeetingTranslationService)),
                    (typeof(Selta.INavigationService), typeof(Selta.NavigationService)),
                    (typeof(IUIDispatcherProvider), typeof(UIDispatcherProvider)),
                    (typeof(IAppStateProvider), typeof(AppStateProvider)),
                    (typeof(IUpdateService), typeof(UpdateService)),
                    (typeof(ICrmWindowProvider), typeof(WindowProvider)),
                    (typeof(IAppInitService), typeof(AppInitService)),
                    (typeof(ILogInVM), typeof(VaultLogInVM)),
                };
                foreach (var (service, type) in wiring)
                    Assert.IsType(type, locator.GetService(service));

                // One window provider answers for dialogs too; the sign-in view model is also the log-out provider.
                Assert.Same(locator.GetInstance<ICrmWindowProvider>(), locator.GetInstance<IDialogService>());
                Assert.Same(locator.GetInstance<ILogInVM>(), locator.GetInstance<ILogOutProvider>());
                // The media library window is a WinUI Window: only its registration can be checked here.
                Assert.True(IOCProvider.Container.IsRegistered<MediaLibraryWindow>());
                // The sign-in view (and every ViewBase modal) binds in WhenActivated, which throws for a view no fetcher claims.
                foreach (var view in new[] { typeof(VaultLogInView), typeof(Tortenex.CrmDesktop.Views.Controls.Modal.SpinnerModal) })
                    Assert.Contains(Locator.Current.GetServices<IActivationForViewFetcher>(), f => f.GetAffinityForView(view) > 0);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
