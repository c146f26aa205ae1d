using System.Globalization;
using System.Reactive.Linq;
using Autofac;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.ViewModels;
using NLog;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Start
{
    /// <summary>What a new user meets first, from the container App() builds: the sign-in and log-out texts, and the log.</summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SignInTextsAndLogTests
    {
        private static IServiceLocator Start(string folder)
        {
            // LocalizationService takes the language from the UI culture (the Linux test host runs invariant).
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            DispatcherHelper.Initialize(true);
            var locator = IOCProvider.CreateServiceLocator(LegacyApplicationType.CRM, null, new StartContainerTests.OneInstance());
            ServiceLocator.SetLocatorProvider(() => locator);
            locator.GetInstance<ICommonFolderPathProvider>().BaseFolder = folder;
            return locator;
        }

        [Fact]
        public async Task TheLogOutAndSignInErrorTextsComeFromTheShippedTranslationFile()
        {
            var culture = CultureInfo.CurrentUICulture;
            var folder = Directory.CreateTempSubdirectory("crm-texts-").FullName;
            try
            {
                var locator = Start(folder);

                // The media library's log-out entry, named after the signed-in user.
                locator.GetInstance<IUserInfoProvider>().ParseSettings("{\"data\":{\"name\":\"Ana Ruiz\"}}");
                var topBar = locator.GetInstance<IMediaLibraryTopBarViewModel>();
                ((MediaLibraryTopBarViewModel)topBar).UpdateLogOutText();
                Assert.Equal("Log Out Ana Ruiz", topBar.LogOutLabel);
                // A key that differs from another only in case has its own line (the sync window's cancel button).
                Assert.Equal("Cancel", locator.GetInstance<ILocalizationService>().GetLocalizedText(LocalizedMessageType.CANCEL));

                // A sign-in that fails (the auth server setting points at a closed port here) shows the vault
                // login error. There is no DispatcherQueue here, so only the UI dispatcher runs the work inline.
                var dispatcher = Fake<IUIDispatcherProvider>.Create(("RunOnUIAsync", a => { ((Action)a[0])(); return Task.CompletedTask; }));
                using var scope = IOCProvider.Container.BeginLifetimeScope(b =>
                {
                    b.RegisterInstance(dispatcher.Service).As<IUIDispatcherProvider>();
                    b.RegisterType<VaultLogInVM>().AsSelf();
                });
                var appSettings = scope.Resolve<IAppSettingsService>();
                appSettings.AppSettingsProvider.AuthorizationDomain = "127.0.0.1:1";
                scope.Resolve<AuthSettings>().UpdateAuthUrl(appSettings, scope.Resolve<IDebugOptionsProvider>());
                var signIn = scope.Resolve<VaultLogInVM>();
                signIn.Username = "ana.ruiz@example.com";

                Assert.False(await signIn.LogIn.Execute());
                Assert.Equal("Vault login failed. Please try again.", signIn.ErrorMessage);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void ALineLoggedRightAfterTheContainerIsBuiltReachesTheLogFile()
        {
            var culture = CultureInfo.CurrentUICulture;
            var folder = Directory.CreateTempSubdirectory("crm-log-").FullName;
            try
            {
                // NLog finds its configuration as the program's first log line makes it look (other tests set their own).
                LogManager.Setup().LoadConfigurationFromFile();
                var locator = Start(folder);

                var line = $"started {Guid.NewGuid()}";
                locator.GetInstance<ILogWrapper>().Info(line);

                // The program's data folder (CommonFolderPathProvider's default BaseFolder), under Logs.
                var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VaultCRMData", "Logs", "log.txt");
                Assert.Contains(line, File.ReadAllText(log));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
