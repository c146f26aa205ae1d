/*
 * Checks the event-management switches read through EMSwitchManager against a settings table in a
 * per-test SQLite database and a metadata double whose answers the test can change between calls.
 * The constructor builds the container and points the process-wide service locator at it. It then
 * clears cached settings and seeds two settings rows: one for the user's profile and one with a
 * blank profile. The test flips the attendee field's editability, the view's source field and the
 * stored setting one at a time, to show that each is needed.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ConnectedMode;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// The event-management switches the program reads through EMSwitchManager, over the user's settings in a
    /// temp-folder SQLite database; the object descriptions are a double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ConnectedModeSwitchTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own temp folder and database
        /// file.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-010-em-").FullName;
        private readonly DbConnectionProvider _db;
        /// <summary>
        /// The double hands out this same instance, so changing Editable in the test changes what
        /// the next switch check sees.
        /// </summary>
        private readonly Field _childAccount = new Field { Name = "child_account__v", Editable = true };
        /// <summary>
        /// Read by the DoesFieldExist lambda at call time, not when the double is built.
        /// </summary>
        private bool _viewHasSource = true;

        public ConnectedModeSwitchTests()
        {
            _db = new DbConnectionProvider(new CommonFolderPathProvider { BaseFolder = _folder });
            var user = new GetUserInfoResult { userId = "U1", applicationProfile = "sales" };
            // GetObjectField yields the attendee field only for the pair (child_account__v,
            // event_attendee__v), and null for any other field or object.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetUserInfo", _ => user),
                ("GetObjectField", a => (string)a[0] == "child_account__v" && (string)a[1] == "event_attendee__v" ? _childAccount : null),
                // DoesFieldExist<view__v>(field): the one-argument form.
                ("DoesFieldExist", a => a.Length == 1 && (string)a[0] == "source__v" && _viewHasSource));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<ITortenexAccountSettingsProvider>.Create().Service).As<ITortenexAccountSettingsProvider>();
            builder.RegisterInstance(Fake<ITortenexSettingsProvider>.Create().Service).As<ITortenexSettingsProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // Clearing the cached settings makes the switches read this test's table rather than
            // values left by an earlier test.
            TortenexSettings.Clear();
            _db.SqliteConn.Execute("CREATE TABLE tortenex_settings__v (application_profile__v TEXT, enable_child_account__v TEXT, enable_account_parent_display__v TEXT)");
            // The 'sales' row matches the user's applicationProfile. The first assert expects true
            // while the blank-profile row says 'false', so the row for the user's own profile is
            // the one used.
            _db.SqliteConn.Execute("INSERT INTO tortenex_settings__v VALUES ('sales', 'true', 'true'), ('', 'false', 'false')");
        }

        public void Dispose()
        {
            // Cleared again so this test's cached settings do not carry into the next class that
            // reads TortenexSettings.
            TortenexSettings.Clear();
            _db.Dispose();
            // A temp folder that cannot be removed is left behind rather than failing the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void Child_accounts_need_the_setting_an_editable_attendee_field_and_view_sources()
        {
            var switches = EMSwitchManager.Instance;
            Assert.True(switches.IsEventChildAccountEnabled());
            Assert.True(switches.IsAccountParentDisplayEnabled());
            Assert.False(switches.IsEMAttendeeBehavior());

            // Each condition is broken alone and restored before the next, so every false result
            // points at exactly one condition.
            _childAccount.Editable = false;
            Assert.False(switches.IsEventChildAccountEnabled());
            _childAccount.Editable = true;
            _viewHasSource = false;
            Assert.False(switches.IsEventChildAccountEnabled());
            _viewHasSource = true;

            _db.SqliteConn.Execute("UPDATE tortenex_settings__v SET enable_child_account__v = 'false'");
            // The cache is cleared so the switch reads the updated row.
            TortenexSettings.Clear();
            Assert.False(switches.IsEventChildAccountEnabled());
        }
    }
}
