/*
 * Runs DataBaseService and the helpers built on it against a new SQLite file per test. The
 * signed-in user's identifier and connection reach the service through the shared locator as
 * Answers proxies. SignedInTo registers those answers before building the service, so the user
 * identifier decides whether MainDbConn exists. Each test creates only the tables and columns its
 * queries read and inserts rows with bound parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Service;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    /// <summary>An interface whose calls are answered by name from a table.</summary>
    public class Answers : DispatchProxy
    {
        /// <summary>
        /// Answers keyed by method name; a property getter appears as get_Name.
        /// </summary>
        private Dictionary<string, object> _byName;

        public static T For<T>(Dictionary<string, object> byName) where T : class
        {
            // DispatchProxy.Create builds a proxy that implements T and is of type Answers, and
            // the cast through object reaches its answer table.
            var proxy = Create<T, Answers>();
            ((Answers)(object)proxy)._byName = byName;
            return proxy;
        }

        /// <summary>
        /// A listed method returns its value as is. Any other member throws NotSupportedException
        /// naming the method, so an unexpected call fails the test.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) =>
            _byName.TryGetValue(method.Name, out var value) ? value : throw new NotSupportedException(method.Name);
    }

    [Collection(LocatorCollection.Name)]
    public class DataBaseAndLabelTests
    {
        /// <summary>The program's own SQLiteConnectionWithLock (sqlite-net has one of the same name) on a temp-folder file.</summary>
        private static object NewDb() => Activator.CreateInstance(
            typeof(DataBaseService).Assembly.GetType("SQLite.SQLiteConnectionWithLock"),
            new SQLiteConnectionString(Path.Combine(TempFolderFiles.NewFolder(), "main.db"), false), null);

        /// <summary>The program's DataBaseService, its main connection given by the signed-in user's providers.</summary>
        private static DataBaseService SignedInTo(object conn, string user = "user-1", Action<ContainerBuilder> more = null)
        {
            // The empty-user test shows MainDbConn is null when the identifier is empty, even
            // though SqliteConn is answered.
            Locator.Use(b =>
            {
                b.RegisterInstance(Answers.For<ICommonFolderPathProvider>(new() { ["get_UserIdentifier"] = user }));
                b.RegisterInstance(Answers.For<IDbConnectionProvider>(new() { ["get_SqliteConn"] = conn }));
                more?.Invoke(b);
            });
            return new DataBaseService(new LogWrapper());
        }

        [Fact]
        public void BulkCommandsRunInOneTransactionAndADuplicateIdIsSkipped()
        {
            var db = SignedInTo(NewDb());
            db.ExecuteNonQuery(db.MainDbConn, "CREATE TABLE doc (id TEXT PRIMARY KEY, name__v TEXT)");

            // Three inserts run in one bulk call. The second repeats id D1 and is skipped by the
            // primary key, yet the third still goes in. The apostrophe in a bound value needs no
            // escaping.
            db.ExecuteNonQuerysInBulk(new List<SQLiteCommand>
            {
                db.CreateCommand(db.MainDbConn, "INSERT INTO doc VALUES (?, ?)", "D1", "first"),
                db.CreateCommand(db.MainDbConn, "INSERT INTO doc VALUES (?, ?)", "D1", "duplicate"),
                db.CreateCommand(db.MainDbConn, "INSERT INTO doc VALUES (?, ?)", "D2", "O'Brien"),
            });

            // Each row is a dictionary keyed by column name.
            var rows = db.QueryAsDict(db.MainDbConn, "SELECT id, name__v FROM doc ORDER BY id");
            Assert.Equal(new[] { "first", "O'Brien" }, rows.Select(r => r["name__v"]));
            Assert.True(db.DoesTableExist(db.MainDbConn, "doc"));
            Assert.True(db.DoesTableColumnExist(db.MainDbConn, "doc", "name__v"));
        }

        [Fact]
        public void AUserTerritoryTableIsCreatedFromItsDescribe()
        {
            var db = SignedInTo(NewDb());
            // The describe lists only UserId, yet the created UserTerritory table also gets an
            // IsDeleted column.
            var desc = new DescribeObjectResult { Fields = new[] { new Field { Name = "UserId", Type = FieldType.String } } };

            // Only the database service is passed; the other dependencies are null.
            Assert.True(new DataBaseUtils(new LogWrapper(), null, db, null).CreateTable("UserTerritory", desc, db.MainDbConn));
            Assert.True(db.DoesTableColumnExist(db.MainDbConn, "UserTerritory", "IsDeleted"));
            Assert.True(db.DoesTableColumnExist(db.MainDbConn, "UserTerritory", "UserId"));
        }

        [Fact]
        public void WithoutASignedInUserThereIsNoConnectionAndLookupsAnswerEmpty()
        {
            // An empty user identifier leaves MainDbConn null. The lookups below accept the null
            // connection and answer false or null, or do nothing, without throwing.
            var db = SignedInTo(NewDb(), user: "");

            Assert.Null(db.MainDbConn);
            Assert.False(db.DoesTableExist(db.MainDbConn, "doc"));
            Assert.Null(db.QueryVObject(db.MainDbConn, "", "account__v"));
            db.ExecuteNonQuerysInBulk(new List<SQLiteCommand>());
        }

        [Fact]
        public void LabelsAreReadFromTheirContentPreferencesPerPresentation()
        {
            Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.Initialize(true);
            var db = SignedInTo(NewDb(), more: b => b.RegisterInstance(Answers.For<IClmConfigService>(new() { ["IsClmDocumentModelEnabled"] = false })));
            var conn = db.MainDbConn;
            // Only the columns the label queries read, with the flags stored as text.
            db.ExecuteNonQuery(conn, "CREATE TABLE content_preference__v (id TEXT, label__v TEXT, clm_presentation__v TEXT, object_type__v TEXT, IsDeleted TEXT)");
            foreach (var row in new[]
            {
                new object[] { "C1", "Urgent", "P1", "LBL", "false" },
                new object[] { "C2", "Urgent", "p1", "LBL", "false" },   // same presentation, other spelling
                new object[] { "C3", "Urgent", "P2", "LBL", "false" },
                new object[] { "C4", "Old", "P1", "LBL", "true" },       // deleted
                new object[] { "C5", "Hidden", "P1", "SLIDE", "false" }, // another preference type
            })
            {
                db.ExecuteNonQuery(conn, "INSERT INTO content_preference__v VALUES (?, ?, ?, ?, ?)", row);
            }
            // Labels are the content preferences whose object_type__v equals the labels record
            // type id, LBL here.
            var labels = new LabelUtils(null, db, new LogWrapper(),
                Answers.For<IContentPreferenceService>(new() { ["get_LabelsRecordTypeId"] = "LBL" }));

            // P1 yields one Urgent label: C1 and C2 merge because presentation ids are compared
            // ignoring case, and its list holds P1 and P2 once each. The deleted Old label and the
            // SLIDE-type Hidden one are left out.
            var label = Assert.Single(labels.GetPresentationLabels("P1", "P1"));
            Assert.Equal("Urgent", label.Name);
            Assert.Equal(new[] { "P1", "P2" }, label.Presentations);
            // Label existence ignores case and skips deleted rows, and a blank new name is
            // invalid.
            Assert.True(labels.IsLabelExisting("URGENT"));
            Assert.False(labels.IsLabelExisting("Old"));
            Assert.False(labels.IsNewLabelValid("   "));
            // Mobile ids are told apart by length: 21 characters pass and 20 do not.
            Assert.True(labels.IsMobileIdFormat(new string('m', 21)));
            Assert.False(labels.IsMobileIdFormat(new string('m', 20)));
        }

        [Fact]
        public void CustomPresentationsAreFoundByEitherIdAndNamesAreUniqueIgnoringCaseDeletedAndExpired()
        {
            var db = SignedInTo(NewDb());
            // One approved presentation with a mobile id, one expired and one deleted, all with
            // text flags.
            db.ExecuteNonQuery(db.MainDbConn, "CREATE TABLE clm_presentation__v (id TEXT, mobile_id__v TEXT, name__v TEXT, IsDeleted TEXT, clm_presentation_status__v TEXT)");
            foreach (var row in new[]
            {
                new object[] { "V1", "M-offline-1", "Cardio Deck", "false", "approved__v" },
                new object[] { "V2", null, "Old Deck", "false", "expired__v" },
                new object[] { "V3", null, "Gone Deck", "true", "approved__v" },
            })
            {
                db.ExecuteNonQuery(db.MainDbConn, "INSERT INTO clm_presentation__v VALUES (?, ?, ?, ?, ?)", row);
            }
            var presentations = new CustomPresentationService(db, null, null, null, new LogWrapper());

            // A presentation is found by its vault id or by its mobile id; an unknown or blank id
            // is not found.
            Assert.True(presentations.DoesPresentationExist("V1"));
            Assert.True(presentations.DoesPresentationExist("M-offline-1"));
            Assert.False(presentations.DoesPresentationExist("V9"));
            Assert.False(presentations.DoesPresentationExist(" "));
            // Name uniqueness ignores case and checks only live, unexpired rows. Cardio Deck
            // clashes, the expired and deleted decks' names are free, and a blank name is not
            // unique.
            Assert.False(presentations.IsCustomPresentationNameUnique("CARDIO deck"));
            Assert.True(presentations.IsCustomPresentationNameUnique("Old Deck"));
            Assert.True(presentations.IsCustomPresentationNameUnique("Gone Deck"));
            Assert.False(presentations.IsCustomPresentationNameUnique("  "));
        }

        [Fact]
        public void UnreadKeyMessagesAreTheNewSlidesOfThePresentationThatAreNotDeleted()
        {
            Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.Initialize(true);
            DataBaseService db = null;
            // db is declared first so the registration lambda can capture it. The lambda runs when
            // ICustomPresentationServiceInner is resolved, by which time db is assigned.
            db = SignedInTo(NewDb(), more: b =>
            {
                b.Register(_ => new CustomPresentationService(db, null, null, null, new LogWrapper())).As<ICustomPresentationServiceInner>();
                b.RegisterType<CustomPresentationServiceImpl>().As<ICustomPresentationService>();
            });
            db.ExecuteNonQuery(db.MainDbConn, "CREATE TABLE clm_presentation__v (id TEXT, mobile_id__v TEXT, name__v TEXT)");
            db.ExecuteNonQuery(db.MainDbConn, "CREATE TABLE clm_presentation_slide__v (id TEXT, clm_presentation__v TEXT, key_message__v TEXT, display_order__v INTEGER, IsNew_vod TEXT, IsDeleted TEXT)");
            db.ExecuteNonQuery(db.MainDbConn, "CREATE TABLE key_message__v (id TEXT, name__v TEXT)");
            // Two presentations; P2 holds a slide that must not count toward P1.
            db.ExecuteNonQuery(db.MainDbConn, "INSERT INTO clm_presentation__v VALUES ('P1', NULL, 'Cardio'), ('P2', NULL, 'Other')");
            // The flags are bound as sqlite-net binds a bool (1/0): the text 'true' that the sync
            // writes reads back as false through sqlite-net's typed query.
            foreach (var row in new[]
            {
                new object[] { "S1", "P1", "K1", 1, true, false },
                new object[] { "S2", "P1", "K2", 2, false, false },
                new object[] { "S3", "P1", "K3", 3, true, false },
                new object[] { "S4", "P1", "K1", 4, true, true },
                new object[] { "S5", "P2", "K1", 1, true, false },
            })
            {
                // Of P1's slides, only S1 and S3 count: S2 is not new, S4 is deleted and S5
                // belongs to P2.
                db.ExecuteNonQuery(db.MainDbConn, "INSERT INTO clm_presentation_slide__v VALUES (?, ?, ?, ?, ?, ?)", row);
            }
            db.ExecuteNonQuery(db.MainDbConn, "INSERT INTO key_message__v VALUES ('K1', 'Intro'), ('K2', 'Dosing'), ('K3', 'Safety')");

            var messages = new MessageService();

            // P1 has two unread key messages, K1 and K3. An unknown presentation gives 0 instead
            // of failing.
            Assert.Equal(2, messages.UnreadKeyMessageCount("P1"));
            Assert.Equal(0, messages.UnreadKeyMessageCount("P9"));
        }
    }
}
