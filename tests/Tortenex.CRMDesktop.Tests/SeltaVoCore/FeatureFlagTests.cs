/*
 * Tests feature flags read from the flag file in a temp base folder, laid over a two-entry
 * defaults table, through the real repo and provider. The constructor points the service locator
 * at the folder and swaps in a logging double that records each logged action name; Dispose puts a
 * real agent back. Each test writes the file before building the provider, which keeps what it
 * read until Reset.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.FeatureFlags;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// Feature flags as the program reads them: FeatureFlags.txt in the user's base folder (a temp
    /// folder here) over the defaults, through the real repo, parser and provider.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class FeatureFlagTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-flags-").FullName;
        /// <summary>
        /// Every access takes a lock on the list, both inside the double and in the assert.
        /// </summary>
        private readonly List<string> _logged = new List<string>();
        private readonly IActivityLogAgent _log;
        private readonly Dictionary<FeatureFlagName, bool> _defaults = new Dictionary<FeatureFlagName, bool>
        {
            { FeatureFlagName.SubmitCventMeetingRequest, true },
            { FeatureFlagName.DisplayLocalDateTime, true },
        };

        public FeatureFlagTests()
        {
            // The double records the first argument of each updateActionLog call and returns null.
            _log = Fake<IActivityLogAgent>.Create(("updateActionLog", a => { lock (_logged) _logged.Add((string)a[0]); return null; })).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new CommonFolderPathProvider { BaseFolder = _folder }).As<ICommonFolderPathProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(_log);
        }

        public void Dispose()
        {
            // A fresh real agent replaces the double so later tests do not log into this list.
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(new ActivityLogAgent());
            Directory.Delete(_folder, true);
        }

        private void WriteFlags(string text) => File.WriteAllText(Path.Combine(_folder, LocalFeatureFlagRepo.FEATURE_FLAG_FILE_NAME), text);

        [Fact]
        public void The_file_overrides_the_defaults_until_reset()
        {
            // NoSuchFlag names no known flag, yet the file is still used: DisplayLocalDateTime
            // reads false below rather than its default.
            WriteFlags("displaylocaldatetime = false // off for this user\nSalesforceFileUpload=true\nNoSuchFlag=true\nUnitTest_Feature1=yes\nUnitTest_Feature2=true=false\n");
            var provider = new FeatureFlagProvider(new LocalFeatureFlagRepo(), _defaults);

            Assert.False(provider.FeatureIsEnabled(FeatureFlagName.DisplayLocalDateTime));    // name in any case, comment dropped
            Assert.True(provider.FeatureIsEnabled(FeatureFlagName.SalesforceFileUpload));     // only in the file
            Assert.True(provider.FeatureIsEnabled(FeatureFlagName.SubmitCventMeetingRequest)); // only in the defaults
            Assert.False(provider.FeatureIsEnabled(FeatureFlagName.UnitTest_Feature1));       // unreadable value reads as off
            Assert.False(provider.FeatureIsEnabled(FeatureFlagName.UnitTest_Feature2));       // two '=' : line ignored, in neither place

            WriteFlags("DisplayLocalDateTime=true");
            Assert.False(provider.FeatureIsEnabled(FeatureFlagName.DisplayLocalDateTime));    // cached
            provider.Reset();
            Assert.True(provider.FeatureIsEnabled(FeatureFlagName.DisplayLocalDateTime));
        }

        [Fact]
        public void A_flag_named_twice_discards_the_file_and_is_logged()
        {
            // A repeated name makes the repo drop the whole file, not just the repeated line.
            WriteFlags("DisplayLocalDateTime=false\nDisplayLocalDateTime=false\nSalesforceFileUpload=true");
            var provider = new FeatureFlagProvider(new LocalFeatureFlagRepo(), _defaults);

            // Falls back to the default true, while the other flag, which is set only in the
            // dropped file, reads false.
            Assert.True(provider.FeatureIsEnabled(FeatureFlagName.DisplayLocalDateTime));
            Assert.False(provider.FeatureIsEnabled(FeatureFlagName.SalesforceFileUpload));
            // Exactly one entry, the repo method's name, is logged for the discarded file.
            lock (_logged) Assert.Single(_logged, "LocalFeatureFlagRepo.GetFeatureFlags()");
        }
    }
}
