/*
 * Checks EvtAttendeeRecordtypeHelper.ApplyObjectTypeMappingToEventAttendee, which picks an event's
 * new attendee type from the event's type through the default_attendee_record_type__v setting. The
 * constructor installs a temp-folder database, metadata that knows one event type and two attendee
 * types, and settings providers in a new global locator. It then clears TortenexSettings and
 * writes a single settings row. Dispose clears the settings again, closes the connection and
 * deletes the folder.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel.EM.Event;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The attendee record type given to an event's new attendee (a walk-in), mapped from the
    /// event's record type by the default_attendee_record_type__v setting read from a temp-folder
    /// database.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class EventAttendeeRecordTypeTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-attendee-type-").FullName;
        private readonly DbConnectionProvider _db;

        public EventAttendeeRecordTypeTests()
        {
            _db = new DbConnectionProvider(new CommonFolderPathProvider { BaseFolder = _folder });
            ObjectType Type(string id, string apiName) => new ObjectType { Id = id, ApiName = apiName, Label = apiName, Active = true };
            // The empty applicationProfile matches the settings row's empty
            // application_profile__v. The distinct ids AT1 and AT0 let the assertion tell the
            // mapped type apart from the one GetDefaultObjectType returns.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "u1", applicationProfile = "" }),
                ("GetObjectTypeById", a => (string)a[0] == "ET1" ? Type("ET1", "em_event_record_type_100__bc") : null),
                ("GetObjectTypeByApiName", a => (string)a[0] == "default_event_attendee_100__bc" ? Type("AT1", "default_event_attendee_100__bc") : null),
                ("GetDefaultObjectType", _ => Type("AT0", "default_event_attendee__v"))).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<ITortenexAccountSettingsProvider>.Create().Service).As<ITortenexAccountSettingsProvider>();
            builder.RegisterInstance(Fake<ITortenexSettingsProvider>.Create().Service).As<ITortenexSettingsProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);
            // Clearing here keeps settings from an earlier test from being used instead of the row
            // written below.
            TortenexSettings.Clear();

            _db.SqliteConn.Execute("CREATE TABLE tortenex_settings__v (application_profile__v TEXT, default_attendee_record_type__v TEXT)");
            // The value pairs the event type's api name with the attendee type's api name,
            // separated by a comma and a space. GetObjectTypeByApiName matches only the exact name
            // default_event_attendee_100__bc, so getting AT1 shows the leading space was dropped.
            _db.SqliteConn.Execute("INSERT INTO tortenex_settings__v VALUES ('', 'em_event_record_type_100__bc, default_event_attendee_100__bc')");
        }

        public void Dispose()
        {
            TortenexSettings.Clear();
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void A_setting_written_with_a_space_after_the_comma_maps_the_event_type_to_its_attendee_type()
        {
            // ET1 resolves to em_event_record_type_100__bc, which is the left half of the
            // setting's pair.
            MObjectType attendeeType = EvtAttendeeRecordtypeHelper.ApplyObjectTypeMappingToEventAttendee(new MMedicalEvent { object_type__v = "ET1" });

            Assert.Equal("AT1", attendeeType.id);
        }
    }
}
