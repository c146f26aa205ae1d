/*
 * Tests several desktop services on a temp folder. A service locator resolves the log, the real
 * DbConnectionProvider, and an app-settings service that returns an in-memory AppSettingsProvider
 * and counts saves. The classes that tests build without arguments use the services the
 * constructor registers, so the locator is set up before any test body runs. The locator is
 * process-wide; xUnit runs the classes in ServiceLocatorCollection one after another, so another
 * class there cannot replace it during these tests. The tests cover clearing old transaction
 * files, the CLM device id, and the attachment-field store.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    /// <summary>
    /// Folder paths, the clear-transaction service, the CLM device id and the attachment-field cache,
    /// on a temp folder with the real folder and connection providers in the service locator.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class DesktopServicesTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a unique folder, which Dispose deletes after the providers
        /// are released.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("crm-services-").FullName;
        private readonly CommonFolderPathProvider _folders;
        private readonly DbConnectionProvider _db;
        private readonly AppSettingsProvider _settings = new AppSettingsProvider();
        /// <summary>
        /// Kept so tests can read call counts, such as how many times the settings were saved.
        /// </summary>
        private readonly Fake<IAppSettingsService> _settingsService;

        public DesktopServicesTests()
        {
            _folders = new CommonFolderPathProvider { BaseFolder = _root, UserIdentifier = "u1" };
            _db = new DbConnectionProvider(_folders);
            // Saving goes to a file beside the program; the double only counts the saves.
            var settingsService = Fake<IAppSettingsService>.Create(
                ("get_AppSettingsProvider", _ => _settings),
                ("SaveSettingsAsync", _ => Task.FromResult(true)));
            _settingsService = settingsService.Fake;

            var builder = new ContainerBuilder();
            builder.RegisterInstance(new LogWrapper()).As<ILogWrapper>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(settingsService.Service).As<IAppSettingsService>();
            var locator = new AutofacServiceLocator(builder.Build());
            // Replaces the global locator, so this class's services are the ones resolved while
            // its tests run.
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            _db.Dispose();
            _folders.Dispose();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void OldTransactionFilesAreClearedFromTheUsersFolders()
        {
            // Sixty-one days back; files given this time are old enough to be removed, while
            // new.xml keeps the current time.
            var old = DateTime.Now.AddDays(-61);
            Directory.CreateDirectory(_folders.ProcessedFolder);
            var files = new[]
            {
                Path.Combine(_folders.VTransUserFolder, "old.xml"),
                Path.Combine(_folders.VTransUserFolder, "new.xml"),
                Path.Combine(_folders.VTransUserFolder, "old.txt"),
                Path.Combine(_folders.ProcessedFolder, "old.xml"),
            };
            foreach (var file in files)
            {
                File.WriteAllText(file, "<t/>");
                if (!file.EndsWith("new.xml"))
                {
                    File.SetLastWriteTime(file, old);
                }
            }

            new ClearTransactionService(_folders).ClearOldTransactions();

            // Old XML files are removed from both the user folder and the processed folder;
            // new.xml stays, and so does old.txt, which is old but not XML.
            Assert.Equal(new[] { false, true, true, false }, files.Select(File.Exists));
            // The user's transaction folder sits under VTrans in the base folder.
            Assert.StartsWith(Path.Combine(_root, "VTrans"), _folders.VTransUserFolder);
        }

        [Fact]
        public void DeviceIdIsMadeOnceSavedAndRenewedOnlyWhenForced()
        {
            // The provider stores its id in the settings that the locator's app-settings service
            // returns.
            var provider = new ClmDeviceIdProvider();

            var first = provider.DeviceId;

            Assert.True(Guid.TryParse(first, out _));
            // The new id is written to the settings' ClmDeviceId.
            Assert.Equal(first, _settings.ClmDeviceId);
            Assert.Equal(first, provider.GetDeviceId());
            var renewed = provider.GetDeviceId(forceNewDeviceId: true);
            Assert.NotEqual(first, renewed);
            // A fresh provider reads the renewed id back from the settings instead of making
            // another one.
            Assert.Equal(renewed, new ClmDeviceIdProvider().DeviceId);
            // Two saves: one for the first id and one for the forced renewal; reading an id that
            // already exists saves nothing.
            Assert.Equal(2, _settingsService.Calls["SaveSettingsAsync"]);
        }

        [Fact]
        public void SavedAttachmentBytesAreFoundByTheirUploadPath()
        {
            var service = new AttachmentFieldService();
            service.EnsureDatabaseStatus();
            var bytes = new byte[] { 1, 2, 3 };

            Assert.True(service.SaveAttachmentField("account__v", "a1", "notes__c", bytes, "/dev1/notes__c-a1-1.txt"));
            // Empty bytes are refused, so nothing is stored under that path and the lookup below
            // returns null.
            Assert.False(service.SaveAttachmentField("account__v", "a1", "notes__c", Array.Empty<byte>(), "/dev1/empty.txt"));

            Assert.Equal(bytes, service.GetAttachmentFieldBytesForUpload("/dev1/notes__c-a1-1.txt"));
            Assert.Null(service.GetAttachmentFieldBytesForUpload("/dev1/empty.txt"));
            // The hash is the MD5 of the bytes, written as 32 lowercase hex characters.
            Assert.Equal("5289df737df57326fcdd22597afb1fac", AttachmentFieldService.GetMd5Hash(bytes));
            // With an empty base, the path is /temp/ followed by the field name, the object id, a
            // number and .txt.
            Assert.Matches(@"^/temp/notes__c-a1-\d+\.txt$", service.GenerateUploadFilePath("", "notes__c", objectId: "a1"));
        }
    }
}
