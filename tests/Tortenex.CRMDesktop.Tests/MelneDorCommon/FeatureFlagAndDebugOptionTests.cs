/*
 * Tests the two line-based settings files read from a folder: feature flags that override built-in
 * defaults, and debug options that a provider reads, saves and turns into the sign-in address.
 * Each test writes into a fresh temporary folder. Providers are built anew after a file changes,
 * because a provider that has read once keeps that result.
 */
using System.IO;
using System.Reflection;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters.DebugOptionsFromFile;
using MelneDor.Common.Parameters.FeatureFlagsFromFile;
using MelneDor.Common.Wrappers;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    public class FeatureFlagAndDebugOptionTests
    {
        private readonly LogWrapper _log = new LogWrapper();

        /// <summary>
        /// Builds a new provider over the flag file in the given folder; calling it again after
        /// rewriting the file is how a test sees fresh contents.
        /// </summary>
        private FeatureFlagProvider Flags(string folder) =>
            new FeatureFlagProvider(new LocalFeatureFlagRepo(TempFolderFiles.In(folder), _log), _log, new FeatureFlagsDefaultValues());

        [Fact]
        public void FlagsInTheFileOverrideTheDefaults()
        {
            var dir = TempFolderFiles.NewFolder();
            // Each line tests one parsing rule: text after // is dropped, and spaces and letter
            // case around names are ignored. Only true or false counts as a value, and a second =
            // spoils the line. Unknown names and fully commented lines are skipped.
            File.WriteAllText(Path.Combine(dir, LocalFeatureFlagRepo.FEATURE_FLAG_FILE_NAME),
                "multiproductpresentationsjsapi=false // off until=later\n" +
                " EnhancedSearchTesting = true\n" +
                "UnitTest_Feature1=yes\n" +
                "UnitTest_Feature2=true=true\n" +
                "NoSuchFlag=true\n" +
                "// UnitTest_Feature3=true\n");
            var flags = Flags(dir);

            // This flag defaults to on, so off here shows the file won despite its trailing
            // comment.
            Assert.False(flags.FeatureIsEnabled(FeatureFlagName.MultiProductPresentationsJSAPI));
            Assert.True(flags.FeatureIsEnabled(FeatureFlagName.EnhancedSearchTesting));
            // Neither yes nor a value holding a second = turns a flag on, and a commented-out line
            // is skipped.
            Assert.False(flags.FeatureIsEnabled(FeatureFlagName.UnitTest_Feature1));
            Assert.False(flags.FeatureIsEnabled(FeatureFlagName.UnitTest_Feature2));
            Assert.False(flags.FeatureIsEnabled(FeatureFlagName.UnitTest_Feature3));
        }

        [Fact]
        public void WithoutAReadableFileOnlyTheDefaultsApplyAndTheFirstReadIsKept()
        {
            var dir = TempFolderFiles.NewFolder();
            var flags = Flags(dir);
            Assert.True(flags.FeatureIsEnabled(FeatureFlagName.MultiProductPresentationsJSAPI));
            Assert.False(flags.FeatureIsEnabled(FeatureFlagName.EnhancedSearchTesting));

            // A name given twice makes the whole file unreadable.
            File.WriteAllText(Path.Combine(dir, LocalFeatureFlagRepo.FEATURE_FLAG_FILE_NAME), "EnhancedSearchTesting=true\nenhancedsearchtesting=true\n");
            // Names clash regardless of case; both assertions use fresh providers and get only the
            // defaults.
            Assert.False(Flags(dir).FeatureIsEnabled(FeatureFlagName.EnhancedSearchTesting));
            Assert.True(Flags(dir).FeatureIsEnabled(FeatureFlagName.MultiProductPresentationsJSAPI));

            File.WriteAllText(Path.Combine(dir, LocalFeatureFlagRepo.FEATURE_FLAG_FILE_NAME), "EnhancedSearchTesting=true\n");
            // The provider built before the file existed still answers from its first read; a new
            // one sees the flag.
            Assert.False(flags.FeatureIsEnabled(FeatureFlagName.EnhancedSearchTesting));
            Assert.True(Flags(dir).FeatureIsEnabled(FeatureFlagName.EnhancedSearchTesting));
        }

        [Fact]
        public void ADebugOptionRepeatedInTheFileKeepsItsLastValueAndTheOtherOptions()
        {
            var dir = TempFolderFiles.NewFolder();
            // The last line repeats the first name in lower case, so its 7 replaces the 5.
            File.WriteAllText(Path.Combine(dir, DebugOptionsRepo.OPTIONS_FILE_NAME),
                "FullSyncTimePeriod=5\nAuthorizationDomain=login.debug.test\nfullsynctimeperiod=7\n");

            var options = new DebugOptionsRepo(TempFolderFiles.In(dir), _log).GetOptions();

            Assert.Equal("7", options[OptionName.FullSyncTimePeriod]);
            Assert.Equal("login.debug.test", options[OptionName.AuthorizationDomain]);
        }

        [Fact]
        public void ADebugOptionIsSavedAndSetsTheSignInAddress()
        {
            var dir = TempFolderFiles.NewFolder();
            var file = Path.Combine(dir, DebugOptionsRepo.OPTIONS_FILE_NAME);
            var registry = new ProtocolRegistryService(_log, Assembly.GetExecutingAssembly(), "key", "vault", "legacy");
            // A local factory, so each call reads the options file as it is at that moment.
            DebugOptionsProvider Options() => new DebugOptionsProvider(new DebugOptionsRepo(TempFolderFiles.In(dir), _log), _log, new DebugOptionsDefaultValues(), registry);
            var appSettings = new AppSettingsService(_log);
            appSettings.AppSettingsProvider.AuthorizationDomain = "http://login.settings.test/";

            var options = Options();
            // 1440 comes from the built-in defaults since no file exists yet; an option without a
            // default gives null.
            Assert.Equal("1440", options.GetDebugOptionValue(OptionName.FullSyncTimePeriod));
            Assert.Null(options.GetDebugOptionValue(OptionName.RemoteClmInactivityTimeout));
            // Only the trailing space is trimmed before saving; the quotes are written as given.
            options.SetDebugOption(OptionName.AuthorizationDomain, "'login.debug.test' ");
            Assert.Equal("AuthorizationDomain='login.debug.test'", File.ReadAllText(file).Trim());

            var settings = new AuthSettings(appSettings, Options());
            // For the sign-in address the quotes are dropped and https and a trailing slash are
            // added.
            Assert.Equal("https://login.debug.test/", settings.AuthUrl);

            // An emptied option leaves the file; the app settings' domain then applies, and without one the default.
            options.SetDebugOption(OptionName.AuthorizationDomain, "");
            Assert.Equal("", File.ReadAllText(file).Trim());
            settings.UpdateAuthUrl(appSettings, Options());
            Assert.Equal("https://login.settings.test/", settings.AuthUrl);
            appSettings.AppSettingsProvider.AuthorizationDomain = null;
            settings.UpdateAuthUrl(appSettings, Options());
            Assert.Equal(settings.DefaultAuthUrl, settings.AuthUrl);
        }
    }
}
