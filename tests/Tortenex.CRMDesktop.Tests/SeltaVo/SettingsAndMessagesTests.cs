/*
 * Checks how TortenexSettings, LocalizationUtils and MessageManager read the signed-in user's
 * settings and message rows through the process-wide service locator. ServiceLocatorCollection
 * defines the collection, with parallel runs disabled, that every locator-setting test class
 * joins. The constructor registers a real connection provider and faked metadata, message and
 * settings services, installs the locator, clears both static caches and then seeds the tables.
 * Tests call the static members directly, and the caches fill on the first read. Dispose clears
 * the caches again so cached values do not reach later tests.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using SeltaVo.ViewModel.GenericFilters;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>The tests that set the process-wide service locator; the program's container is started first (ProgramStart).</summary>
    [CollectionDefinition(nameof(ServiceLocatorCollection), DisableParallelization = true)]
    public class ServiceLocatorCollection : ICollectionFixture<Start.ProgramStart>
    {
    }

    /// <summary>
    /// Settings and the message catalogue read the signed-in user's local database through the
    /// service locator, as the program joins them: real folder and connection providers on a temp
    /// folder; the user's metadata, message service, defaults updater and settings providers
    /// (whose implementations do not build yet) are test doubles.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SettingsAndMessagesTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-settings-").FullName;
        private readonly DbConnectionProvider _db;
        private readonly Fake<IMessageService> _messageService;
        private readonly Fake<IDefaultMessageUpdater> _defaultsUpdater;
        /// <summary>
        /// DoesFieldExist answers true only for the "object.field" keys in this set, built from its
        /// first two arguments.
        /// </summary>
        private readonly HashSet<string> _fields = new HashSet<string> { "user__sys.language__sys", "message__v.user_language_code__v" };
        /// <summary>
        /// GetUserInfo returns whatever this holds at the time of the call, so a test can set it to
        /// null or give it a new locale. The profile "sales" selects the matching settings row.
        /// </summary>
        private GetUserInfoResult _user = new GetUserInfoResult { userId = "u1", userLanguage = "de", applicationProfile = "sales" };

        public SettingsAndMessagesTests()
        {
            _db = new DbConnectionProvider(new CommonFolderPathProvider { BaseFolder = _folder });
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetUserInfo", _ => _user),
                ("DoesFieldExist", a => _fields.Contains(a[0] + "." + a[1])));
            var messageService = Fake<IMessageService>.Create();
            var defaultsUpdater = Fake<IDefaultMessageUpdater>.Create();
            // The Fake halves record call counts by method name, which the catalogue tests assert
            // on.
            _messageService = messageService.Fake;
            _defaultsUpdater = defaultsUpdater.Fake;

            var builder = new ContainerBuilder();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            builder.RegisterInstance(messageService.Service).As<IMessageService>();
            builder.RegisterInstance(defaultsUpdater.Service).As<IDefaultMessageUpdater>();
            // Clearing the settings asks both settings providers to refresh.
            builder.RegisterInstance(Fake<ITortenexAccountSettingsProvider>.Create().Service).As<ITortenexAccountSettingsProvider>();
            builder.RegisterInstance(Fake<ITortenexSettingsProvider>.Create().Service).As<ITortenexSettingsProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);
            // Clearing before seeding stops values cached by an earlier test from answering for
            // this one.
            TortenexSettings.Clear();
            MessageManager.clearCache();

            var conn = _db.SqliteConn;
            conn.Execute("CREATE TABLE tortenex_settings__v (application_profile__v TEXT, enable_feature__v TEXT, page_size__v TEXT, DISABLE_USER_TYPE_COUNTRY_REQUIRED_vod__c TEXT)");
            // A 'sales' profile row and a global row with an empty profile: enable_feature__v is
            // true against false and page_size__v 25 against 10, so each answer shows which row
            // was used.
            conn.Execute("INSERT INTO tortenex_settings__v VALUES ('sales', 'true', '25', '1'), ('', 'false', '10', '1')");
            conn.Execute("CREATE TABLE network_settings__v (application_profile__v TEXT, nas_mode__v TEXT)");
            // Only a global row, so a profile lookup has to fall back to it.
            conn.Execute("INSERT INTO network_settings__v VALUES ('', '2')");
            conn.Execute("CREATE TABLE user__sys (id TEXT, language__sys TEXT)");
            conn.Execute("INSERT INTO user__sys VALUES ('u1', 'de')");
            conn.Execute("CREATE TABLE message__v (name__v TEXT, category__v TEXT, text__v TEXT, language__v TEXT, active__v TEXT, user_language_code__v TEXT)");
            // GREETING has German and English rows, CANCEL only a German row with a <br>, BYE only
            // an English row, and OLD is inactive.
            conn.Execute(@"INSERT INTO message__v VALUES
                ('GREETING', 'Common', 'Hallo {0}', 'de', 'true', 'de'),
                ('GREETING', 'Common', 'Hello {0}', 'en_US', 'true', 'en'),
                ('CANCEL', 'Common', 'Abbrechen<br>jetzt', 'de', 'true', 'de'),
                ('BYE', 'Common', 'Goodbye', 'en_US', 'true', 'en'),
                ('OLD', 'Common', 'Alt', 'de', 'false', 'de')");
        }

        public void Dispose()
        {
            TortenexSettings.Clear();
            MessageManager.clearCache();
            _db.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SettingsComeFromTheUsersProfileRowElseTheGlobalRow()
        {
            Assert.True(TortenexSettings.GetBooleanWithDefault("enable_feature__v", false));
            Assert.Equal(25, TortenexSettings.GetIntegerWithDefault("page_size__v", null, null, 0));
            // network_settings__v has no row for this profile: the global row answers.
            Assert.Equal("2", TortenexSettings.GetSetting("nas_mode__v", "network_settings__v"));
            Assert.Equal(2, TortenexSettings.GetIntegerWithDefault("nas_mode__v", "network_settings__v"));
            // No such column exists, so the given default of true is returned.
            Assert.True(TortenexSettings.GetBooleanWithDefault("missing__v", true));
        }

        [Fact]
        public void SettingsAreCachedPerTableUntilCleared()
        {
            Assert.Equal(25, TortenexSettings.GetIntegerWithDefault("page_size__v", null, null, 0));
            // Changes the database behind the cached value; the next read still gives 25, and only
            // after Clear does it give 50.
            _db.SqliteConn.Execute("UPDATE tortenex_settings__v SET page_size__v = '50' WHERE application_profile__v = 'sales'");
            Assert.Equal(25, TortenexSettings.GetIntegerWithDefault("page_size__v", null, null, 0));

            TortenexSettings.Clear();
            Assert.Equal(50, TortenexSettings.GetIntegerWithDefault("page_size__v", null, null, 0));
        }

        [Fact]
        public void ValuesDerivedFromTheSettingsAreDroppedWithThem()
        {
            _db.SqliteConn.Execute("ALTER TABLE network_settings__v ADD COLUMN add_parents_to_territory__v TEXT");
            // The column exists but is null, which reads as 0. That value is cached, so the update
            // only shows after Clear.
            Assert.Equal(0, TortenexSettings.AddParentsToTerritory);
            _db.SqliteConn.Execute("UPDATE network_settings__v SET add_parents_to_territory__v = '1'");

            TortenexSettings.Clear();
            Assert.Equal(1, TortenexSettings.AddParentsToTerritory);
        }

        [Fact]
        public void WithoutUserInfoNoSettingsLoadAndDefaultsApply()
        {
            // With no user info no settings rows load, so the defaults false and 7 win even though
            // matching rows exist.
            _user = null;
            Assert.False(TortenexSettings.GetBooleanWithDefault("enable_feature__v", false));
            Assert.Equal(7, TortenexSettings.GetIntegerWithDefault("page_size__v", null, null, 7));
        }

        [Fact]
        public void ALocaleChangeTakesTheWeekOfTheNewLocale()
        {
            // The language is left as it is so that only the locale changes; de_DE starts the week
            // on Monday.
            _user = new GetUserInfoResult { userId = "u1", userLanguage = LocalizationUtils.Language, userLocale = "de_DE", corpCurrencyIsoCode = "EUR" };
            try
            {
                LocalizationUtils.UpdateLocaleCultureLanguageWithUserInfo();
                Assert.Equal(DayOfWeek.Monday, LocalizationUtils.LocaleFirstDayOfWeek());
                Assert.Equal(DayOfWeek.Monday, RelativeDateUtils.StartOfWeek);
            }
            finally
            {
                // Switching back to en_US keeps the German week start from reaching later tests.
                _user.userLocale = "en_US";
                LocalizationUtils.UpdateLocaleCultureLanguageWithUserInfo();
            }
        }

        [Fact]
        public void CatalogueGivesTheUsersLanguageThenEnglishThenTheDefault()
        {
            // The user's language is de, so the German row is used, and {0} is filled with "Ann".
            Assert.Equal("Hallo Ann", MessageManager.getMessageCatalogWithDefault("GREETING", "Common", "Hi {0}", "Ann"));
            // BYE has only an English row, so the English text is used.
            Assert.Equal("Goodbye", MessageManager.getMessageCatalogWithDefault("BYE", "Common", "Bye"));
            // Inactive rows are not loaded.
            Assert.Equal("Old", MessageManager.getMessageCatalogWithDefault("OLD", "Common", "Old"));
            // With no row at all, the default is formatted with the argument.
            Assert.Equal("Missing x", MessageManager.getMessageCatalogWithDefault("MISSING", "Common", "Missing {0}", "x"));
            // Built-in call channel texts stand beside the database rows.
            Assert.Equal("Kanal", MessageManager.getMessageCatalogWithDefault("Call_Channel", "CALL_PRIVATE", "Channel"));

            // Loaded once; listeners and the defaults updater are told once.
            Assert.Equal(1, _messageService.Calls["MessagesUpdated"]);
            Assert.Equal(1, _defaultsUpdater.Calls["UpdateDefaultsAfterLoad"]);
        }

        [Fact]
        public void LocalizedFacadeReadsTheCatalogueAndTurnsBreaksIntoLineBreaks()
        {
            // CANCEL's German text has its <br> turned into "\r\n".
            Assert.Equal("Abbrechen\r\njetzt", CommonMessageManager.CancelMessage);
        }

        [Fact]
        public void WithoutAMessageTableEveryLookupGivesItsDefault()
        {
            // With the table gone the catalogue loads nothing, so the default "Cancel" is returned
            // and MessagesUpdated is never called.
            _db.SqliteConn.Execute("DROP TABLE message__v");
            Assert.Equal("Cancel", CommonMessageManager.CancelMessage);
            Assert.False(_messageService.Calls.ContainsKey("MessagesUpdated"));
        }
    }
}
