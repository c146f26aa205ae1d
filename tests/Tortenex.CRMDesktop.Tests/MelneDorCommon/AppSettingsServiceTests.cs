/*
 * Runs AppSettingsService against the real settings file. WithSettingsFile gives each test a
 * chosen file content, or no file, and restores what stood there before even when the test fails.
 * The tests cover a save followed by a read in a fresh service, reading a hand-written file, and a
 * failed read with no file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    /// <summary>
    /// AppSettingsService keeps appSettings.json one folder above the program's folder (here the test output's);
    /// each test puts back whatever stood there before.
    /// </summary>
    [Collection(LocatorCollection.Name)]
    public class AppSettingsServiceTests
    {
        /// <summary>
        /// Resolved once: the parent of the base directory joined with appSettings.json.
        /// </summary>
        private static readonly string SettingsFile = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "appSettings.json"));

        private static async Task WithSettingsFile(string content, Func<Task> test)
        {
            // Null records that no file existed, so the finally block deletes the file instead of
            // rewriting it.
            string saved = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
            try
            {
                // Null content starts the test with no file.
                if (content == null) File.Delete(SettingsFile); else File.WriteAllText(SettingsFile, content);
                await test();
            }
            finally
            {
                if (saved == null) File.Delete(SettingsFile); else File.WriteAllText(SettingsFile, saved);
            }
        }

        [Fact]
        public Task SavedSettingsAreReadBackByTheNextStart() => WithSettingsFile(null, async () =>
        {
            Locator.Use();
            var service = new AppSettingsService(new LogWrapper());
            // Changes one value of each kind: a string, a bool away from its default, a four-part
            // Version and a list entry.
            service.AppSettingsProvider.UserName = "rep@vault.test";
            service.AppSettingsProvider.IsFirstRun = false;
            service.AppSettingsProvider.DeclinedUpdateVersion = new Version(24, 3, 1, 7);
            service.AppSettingsProvider.SearchHistory.Add("cardiology");
            Assert.True(await service.SaveSettingsAsync());

            var next = new AppSettingsService(new LogWrapper());
            bool replaced = false;
            // The read replaces the whole AppSettingsProvider object and raises PropertyChanged
            // for it, which this flag records.
            next.PropertyChanged += (s, e) => replaced |= e.PropertyName == nameof(next.AppSettingsProvider);
            Assert.True(await next.ReadSettingsAsync());
            Assert.True(replaced);
            Assert.Equal("rep@vault.test", next.AppSettingsProvider.UserName);
            Assert.False(next.AppSettingsProvider.IsFirstRun);
            Assert.Equal(new Version(24, 3, 1, 7), next.AppSettingsProvider.DeclinedUpdateVersion);
            Assert.Equal(new[] { "cardiology" }, next.AppSettingsProvider.SearchHistory);
        });

        [Fact]
        public Task ANightlyVersionObjectIsReadAndMissingFieldsKeepTheirDefaults() => WithSettingsFile(
            "{\"UserName\":\"u\",\"DeclinedUpdateVersion\":{\"Major\":\"5\",\"Minor\":\"0\",\"Build\":\"12\",\"Revision\":\"3\"}}", async () =>
        {
            Locator.Use();
            var service = new AppSettingsService(new LogWrapper());
            Assert.True(await service.ReadSettingsAsync());
            // The file gives the Version parts as strings inside an object, and they still read as
            // 5.0.12.3. Fields absent from the file keep their defaults: IsFirstRun and
            // AlwaysStartPresenterView true, HardwareAcceleration null.
            Assert.Equal(new Version(5, 0, 12, 3), service.AppSettingsProvider.DeclinedUpdateVersion);
            Assert.True(service.AppSettingsProvider.IsFirstRun);
            Assert.True(service.AppSettingsProvider.AlwaysStartPresenterView);
            Assert.Null(service.AppSettingsProvider.HardwareAcceleration);
        });

        [Fact]
        public Task WithoutAFileTheReadFailsAndKeepsTheDefaults() => WithSettingsFile(null, async () =>
        {
            var service = new AppSettingsService(new LogWrapper());
            var before = service.AppSettingsProvider;
            // With no file the read returns false and leaves the same provider instance in place.
            // The constructor rejects a null log wrapper.
            Assert.False(await service.ReadSettingsAsync());
            Assert.Same(before, service.AppSettingsProvider);
            Assert.Throws<ArgumentNullException>(() => new AppSettingsService(null));
        });
    }
}
