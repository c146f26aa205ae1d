/*
 * Exercises SeltaVo's record saving, formula evaluation, default values and upload retry queue
 * against a real SQLite connection in a temp folder. Each test instance builds its own Autofac
 * container from the real folder and connection providers and a faked IMetadataProvider whose
 * answers are read from the mutable fields _formulas, _fields and _onLayout, so a test sets up
 * metadata by filling those before it calls the code under test. The container becomes the
 * process-wide service locator, which is why the class joins the non-parallel collection. Tests
 * create the tables they need with raw SQL or DatabaseFunc helpers, and Dispose closes the
 * connection before it removes the folder.
 */
using System.Globalization;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Model;
using SeltaVo.Sync;
using SeltaVo.Validation;
using SeltaVo.Validation.SearchFilter;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// SeltaVo's records, formulas and sync queue as the program joins them: the real folder and
    /// connection providers on a temp folder, the user's metadata (not built yet) a test double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ModelValidationSyncTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder and with it
        /// an empty database.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-024-").FullName;
        private readonly DbConnectionProvider _db;
        /// <summary>
        /// Maps a field name to its default value formula; the fake's GetDefaultValueFormula looks
        /// up its second argument here and gives null for any name that is absent.
        /// </summary>
        private readonly Dictionary<string, string> _formulas = new Dictionary<string, string>();
        /// <summary>
        /// Returned for every IsFieldOnEditLayout call, whatever the field; only the hidden-field
        /// test sets it to true.
        /// </summary>
        private bool _onLayout;
        /// <summary>
        /// GetFieldDefn answers from this map only when its second argument is a string; otherwise
        /// it gives null.
        /// </summary>
        private readonly Dictionary<string, Field> _fields = new Dictionary<string, Field>();

        public ModelValidationSyncTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            // Only user__v and last_view_used__v are editable, which is why the save test expects
            // time_zone__v to stay null. The fake hands back this same instance on every call, so
            // tests may change its Fields or ChildRelationships without affecting other tests.
            var preferences = new DescribeObjectResult
            {
                Fields = new[]
                {
                    new Field { Name = "user__v", Type = FieldType.String, Editable = true },
                    new Field { Name = "last_view_used__v", Type = FieldType.String, Editable = true },
                    new Field { Name = "time_zone__v", Type = FieldType.String },
                },
            };
            // Each pair is a method name and a lambda over the call's argument array.
            // EscapeSingleQuotes doubles apostrophes and turns null into an empty string, and
            // GetSysFields names only created_by__v, which the save test expects to be filled with
            // the user id U1.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDefaultValueFormula", a => _formulas.GetValueOrDefault((string)a[1])),
                ("GetFieldDefn", a => a[1] is string field ? _fields.GetValueOrDefault(field) : null),
                ("EscapeSingleQuotes", a => ((string)a[0])?.Replace("'", "''") ?? string.Empty),
                ("GetDescribeObjectResult", a => (string)a[0] == "preferences__v" ? preferences : null),
                ("GetSysFields", _ => new[] { "created_by__v" }),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1" }),
                ("IsFieldOnEditLayout", _ => _onLayout));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            builder.RegisterInstance(metadata.Service).As<IMetadataProvider>();
            builder.RegisterType<SearchFilterHelpers>().As<ISearchFilterHelpers>();
            // DoesTableExist always answers true, so code that checks for a table goes on to query
            // the tables a test created itself.
            builder.RegisterInstance(Fake<IMetadataDbService>.Create(("DoesTableExist", _ => true)).Service).As<IMetadataDbService>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // Change notifications go through the dispatcher helper (test mode: run inline).
            DispatcherHelper.Initialize(true);
        }

        /// <summary>
        /// The connection is closed first because an open SQLite file can block the folder delete;
        /// an IOException is swallowed so a leftover folder does not fail the test.
        /// </summary>
        public void Dispose()
        {
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void A_failed_upload_is_queued_for_retry_and_a_later_success_clears_it()
        {
            var conn = _db.SqliteConn;
            // Creates the ErrorTransactions_vod table that the queue is written to and read from.
            DatabaseFunc.createErrorTransactionTable(conn);
            var failed = new ObjectSync { SObjectType = "account__v", Success = false };
            failed.Data["id"] = "0AC000000000001";
            // Umlauts, an ampersand and angle brackets check that the queued data round-trips
            // unchanged.
            failed.Data["name__v"] = "Dr. Müller & Söhne <GmbH>";

            MobileTransactionUtils.saveObjectSyncErrors(conn, new List<ObjectSync> { failed });

            // The lookup is by server id with an empty mobile id.
            var queued = MobileTransactionUtils.getObjectSyncErrorTransaction(conn, "0AC000000000001", "");
            Assert.Equal("account__v", queued.SObjectType);
            Assert.Equal("Dr. Müller & Söhne <GmbH>", queued.Data["name__v"]);
            Assert.False(queued.Success);

            // The same record sent successfully takes its entry off the queue.
            failed.Success = true;
            MobileTransactionUtils.saveObjectSyncErrors(conn, new List<ObjectSync> { failed });
            Assert.Null(MobileTransactionUtils.getObjectSyncErrorTransaction(conn, "0AC000000000001", ""));

            // A damaged queue entry (found by mobile id) is logged and read as no entry.
            conn.Execute("INSERT INTO ErrorTransactions_vod (SObjectId, TransactionType, TransactionData) VALUES ('M2', 'ObjectSync', 'not base64!')");
            Assert.Null(MobileTransactionUtils.getObjectSyncErrorTransaction(conn, "0AC000000000002", "M2"));
        }

        [Fact]
        public void A_new_record_saved_through_the_data_service_is_stored_and_logged_for_upload()
        {
            var conn = _db.SqliteConn;
            conn.Execute("CREATE TABLE preferences__v (id TEXT PRIMARY KEY, name__v TEXT, mobile_id__v TEXT, IsNew_vod TEXT, IsChanged_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, user__v TEXT, last_view_used__v TEXT, time_zone__v TEXT, created_by__v TEXT)");
            DatabaseFunc.createAddLogTable(conn);
            // The apostrophes check that quoting in the generated SQL keeps the text as typed.
            var prefs = new MPreferences { user__v = "U1", last_view_used__v = "My 'Accounts'", time_zone__v = "UTC", IsNew_vod = true };
            var service = DataServiceFactory.GetInstance();
            service.ObjectName = "preferences__v";

            Assert.True(service.Save(prefs, null));

            // A new record gets a mobile id as its id; only editable fields and system fields are written.
            Assert.True(prefs.id.Length > 20);
            Assert.False(prefs.IsNew_vod);
            var row = conn.Query<PrefRow>("SELECT * FROM preferences__v").Single();
            // The stored IsNew_vod column is still "true" while the object's flag has been
            // cleared. time_zone__v is null because it is not editable, and created_by__v is U1,
            // the user id from GetUserInfo, written as a system field.
            Assert.Equal((prefs.id, prefs.id, "true", "U1", "My 'Accounts'", null, "U1"),
                (row.id, row.mobile_id__v, row.IsNew_vod, row.user__v, row.last_view_used__v, row.time_zone__v, row.created_by__v));
            // The add log records the object type under the new record's id.
            Assert.Equal("preferences__v", conn.ExecuteScalar<string>("SELECT ObjectType FROM AddLog_vod WHERE id = ?", prefs.id));
        }

        [Fact]
        public void A_child_that_fails_to_save_fails_the_whole_save_although_a_later_relationship_saves()
        {
            var conn = _db.SqliteConn;
            conn.Execute("CREATE TABLE preferences__v (id TEXT PRIMARY KEY, name__v TEXT, mobile_id__v TEXT, IsNew_vod TEXT, IsChanged_vod TEXT, IsDeleted TEXT, UploadTimeStamp TEXT, user__v TEXT, last_view_used__v TEXT, time_zone__v TEXT, created_by__v TEXT)");
            DatabaseFunc.createAddLogTable(conn);
            // This pre-existing id makes the a__vr child's insert hit the primary key.
            conn.Execute("INSERT INTO preferences__v (id) VALUES ('P-TAKEN')");
            // Both relationships point back to preferences__v through last_view_used__v, on the
            // shared describe instance.
            ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult("preferences__v").ChildRelationships = new[] { "a__vr", "b__vr" }
                .Select(name => new ChildRelationship { Name = name, ChildObject = "preferences__v", Field = "last_view_used__v" }).ToArray();
            var prefs = new MPreferences { user__v = "U1", IsNew_vod = true };
            prefs.AddChild("a__vr", new MPreferences { id = "P-TAKEN", IsNew_vod = true });
            prefs.AddChild("b__vr", new MPreferences { IsNew_vod = true });
            var service = DataServiceFactory.GetInstance();
            service.ObjectName = "preferences__v";
            // Each child service is registered under the same relationship name that the record
            // uses for its child.
            foreach (var relationship in new[] { "a__vr", "b__vr" })
            {
                var child = DataServiceFactory.GetInstance();
                child.ObjectName = "preferences__v";
                service.AddChild(relationship, child);
            }

            // The taken id fails the first relationship's insert; the second's insert must not make the save succeed.
            Assert.False(service.Save(prefs, new SortedSet<string> { "a__vr", "b__vr" }));
            // A count of 1 means only the pre-inserted P-TAKEN row is left: neither the parent nor
            // the b__vr child stays in the table.
            Assert.Equal(1, conn.ExecuteScalar<int>("SELECT COUNT(*) FROM preferences__v"));
        }

        [Fact]
        public void A_record_loads_with_its_children_when_the_child_service_names_no_fields()
        {
            var conn = _db.SqliteConn;
            conn.Execute("CREATE TABLE preferences__v (id TEXT PRIMARY KEY, name__v TEXT, mobile_id__v TEXT, IsNew_vod TEXT, user__v TEXT, last_view_used__v TEXT)");
            // P2's last_view_used__v holds P1, which makes P2 P1's child through the relationship
            // field; P1's own value is empty.
            conn.Execute("INSERT INTO preferences__v (id, user__v, last_view_used__v) VALUES ('P1', 'U1', ''), ('P2', 'U1', 'P1')");
            var describe = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult("preferences__v");
            // The faked describe has no id field until this line adds one.
            describe.Fields = describe.Fields.Append(new Field { Name = "id", Type = FieldType.Id }).ToArray();
            describe.ChildRelationships = new[] { new ChildRelationship { Name = "a__vr", ChildObject = "preferences__v", Field = "last_view_used__v" } };
            var service = DataServiceFactory.GetInstance();
            service.ObjectName = "preferences__v";
            // Only P1 matches as a parent; P2 is reached only as its child.
            service.WhereClause = "id = 'P1'";
            var child = DataServiceFactory.GetInstance();
            child.ObjectName = "preferences__v";
            service.AddChild("a__vr", child);

            service.Execute();

            var parent = Assert.Single(service.GetSObjects());
            Assert.Equal("P2", Assert.Single(parent.Children["a__vr"]).id);
        }

        [Fact]
        public void Lots_asked_for_by_product_id_without_a_product_field_are_an_empty_list()
        {
            // Clear runs both before and after the test so that nothing RepoSampleLots holds
            // passes between tests.
            RepoSampleLots.Clear();
            try
            {
                // The lot object has no product__v field here, so no lot can match a product id.
                Assert.Empty(RepoSampleLots.GetSampleLots("PROD-1", matchingId: true));
            }
            finally
            {
                RepoSampleLots.Clear();
            }
        }

        [Fact]
        public void A_number_default_is_written_in_invariant_form_whatever_the_user_culture()
        {
            // "1,5" is written as a German decimal; under de-DE it parses as 1.5, and the test
            // expects the invariant text "1.5".
            _formulas["quantity__v"] = "1,5";
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", MobileTransactionUtils.getDefaultValue("call2__v", new Field { Name = "quantity__v", Type = FieldType.Number }));
            }
            finally
            {
                // The current culture is restored so later tests on this thread do not run under
                // de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void An_uploaded_attendee_without_a_type_takes_the_type_of_its_account()
        {
            var conn = _db.SqliteConn;
            conn.Execute("CREATE TABLE account__v (id TEXT PRIMARY KEY, ispersonaccount__v TEXT)");
            // ispersonaccount__v 'true' is expected to give person_account__v, and 'false' to give
            // group_account__v.
            conn.Execute("INSERT INTO account__v (id, ispersonaccount__v) VALUES ('A-PERSON', 'true'), ('A-GROUP', 'false')");

            foreach (var (account, type) in new[] { ("A-PERSON", "person_account__v"), ("A-GROUP", "group_account__v") })
            {
                // With entity_reference_id__v and attendee_type__v blank, the type has to come
                // from the account row; the dictionary is passed by ref.
                var data = new Dictionary<string, string> { ["entity_reference_id__v"] = "", ["attendee_type__v"] = "", ["account__v"] = account };
                MobileTransactionUtils.setEntityReference(conn, ref data, "call2__v");
                Assert.Equal(type, data["attendee_type__v"]);
            }
        }

        [Fact]
        public void A_failed_record_that_is_reapplied_keeps_its_apostrophes_as_typed()
        {
            var conn = _db.SqliteConn;
            conn.Execute("CREATE TABLE preferences__v (id TEXT PRIMARY KEY, mobile_id__v TEXT, IsNew_vod TEXT, last_view_used__v TEXT)");
            DatabaseFunc.createAddLogTable(conn);
            // Registers the field's definition so the fake's GetFieldDefn knows last_view_used__v
            // during reapply.
            _fields["last_view_used__v"] = new Field { Name = "last_view_used__v", Type = FieldType.String };
            var failed = new ObjectSync { SObjectType = "preferences__v" };
            failed.Data["id"] = "M-0000000000-0000000000-1";
            failed.Data["last_view_used__v"] = "My 'Accounts'";

            Assert.True(failed.reapply(conn, false));

            // The value must come back with single apostrophes, not doubled ones.
            Assert.Equal("My 'Accounts'", conn.ExecuteScalar<string>("SELECT last_view_used__v FROM preferences__v"));
        }

        [Fact]
        public void A_changed_order_without_a_mobile_id_does_not_take_other_pending_orders_as_its_children()
        {
            var conn = _db.SqliteConn;
            conn.Execute("CREATE TABLE order__v (id TEXT PRIMARY KEY, mobile_id__v TEXT, parent_order__v TEXT, IsNew_vod TEXT, IsChanged_vod TEXT)");
            conn.Execute("CREATE TABLE order_line__v (id TEXT PRIMARY KEY, order__v TEXT, IsNew_vod TEXT, IsChanged_vod TEXT)");
            // Both rows have an empty parent_order__v and O-SERVER has an empty mobile id, so
            // matching parents to that empty mobile id would put O-NEW under O-SERVER; the test
            // expects neither order to get any children.
            conn.Execute("INSERT INTO order__v VALUES ('O-SERVER', '', '', 'false', 'true'), ('O-NEW-000000000000000001', 'O-NEW-000000000000000001', '', 'true', 'false')");
            foreach (var field in new[] { "mobile_id__v", "parent_order__v" })
                _fields[field] = new Field { Name = field, Type = FieldType.String };

            var orders = OrderObject.getOrderTransactionIds(conn);

            // The ids are sorted so the order of the result does not matter.
            Assert.Equal(new[] { "O-NEW-000000000000000001", "O-SERVER" }, orders.Select(o => o.Id).OrderBy(id => id));
            Assert.All(orders, o => Assert.Empty(o.ChildOrders));
        }

        /// <summary>
        /// Target for the row query: properties map to columns by name, and all are strings because
        /// the columns are TEXT.
        /// </summary>
        public class PrefRow
        {
            public string id { get; set; }
            public string mobile_id__v { get; set; }
            public string IsNew_vod { get; set; }
            public string user__v { get; set; }
            public string last_view_used__v { get; set; }
            public string time_zone__v { get; set; }
            public string created_by__v { get; set; }
        }

        [Fact]
        public void A_default_value_formula_is_evaluated_into_the_new_record()
        {
            // Trace: LEFT gives "sample", UPPER gives "SAMPLE", 2*3+1 is 7 and TEXT gives "7", and
            // & joins them into "SAMPLE-7".
            _formulas["name__v"] = "UPPER(LEFT(\"sample request\", 6)) & \"-\" & TEXT(2*3+1)";
            var record = new SObject { SObjName = "call2__v" };

            record.SetFieldDefaultValue(new Field { Name = "name__v", Type = FieldType.String });

            Assert.Equal("SAMPLE-7", record.name__v);
        }

        [Fact]
        public void A_default_value_formula_that_does_not_parse_leaves_the_field_alone()
        {
            _formulas["name__v"] = "(1, 2)";
            var record = new SObject { SObjName = "call2__v", name__v = "kept" };

            // Confirms the formula really fails to parse, so the next call exercises the failure
            // path.
            Assert.Throws<ParsingExecption>(() => ParsingEngine.ParseValidationString("(1, 2)"));
            record.SetFieldDefaultValue(new Field { Name = "name__v", Type = FieldType.String });

            Assert.Equal("kept", record.name__v);
        }

        /// <summary>
        /// When no record is passed, the formula is evaluated against a blank call2__v record.
        /// </summary>
        private static object Evaluate(string formula, SObject record = null) =>
            ParsingEngine.ParseValidationString(formula).Result(record ?? new SObject { SObjName = "call2__v" });

        [Fact]
        public void Formula_comments_weekday_and_text_functions_give_the_expected_text()
        {
            // "//" inside a quoted constant is text; a comment on the last line has no newline.
            Assert.Equal("http://xy", Evaluate("\"http://x\" // a link\n & \"y\" // the end"));
            // DayOfWeek counts Sunday as 0, so adding 1 gives WEEKDAY's range of 1 to 7 with
            // Sunday as 1; a Monday gives "2".
            Assert.Equal(((int)DateTime.Now.DayOfWeek + 1).ToString(), Evaluate("TEXT(WEEKDAY())"));
            // The start position is 1-based, and a length that runs past the end is cut at the end
            // of the string.
            Assert.Equal("bc", Evaluate("MIDDLE(\"abc\", 2, 10)"));
            // An empty pad string pads with spaces to the length 4: "  ab" on the left and "ab  "
            // on the right.
            Assert.Equal("  ab|ab  ", Evaluate("LPAD(\"ab\", 4, \"\") & \"|\" & RPAD(\"ab\", 4, \"\")"));
        }

        [Fact]
        public void A_field_hidden_on_one_record_gives_null_and_does_not_blank_the_next_record()
        {
            // hidden__v is not in the user's metadata, so a blank value on the layout reads as a hidden field.
            _onLayout = true;
            var blank = new MPreferences { id = "P1" };
            Assert.Null(Evaluate("DAY(hidden__v)", blank));
            var rule = ParsingEngine.ParseValidationString("UPPER(hidden__v)");
            Assert.Null(rule.Result(blank));

            // The same parsed rule is reused for the next record once its error state is cleared;
            // the second record must still read its own value, so "kept" becomes "KEPT".
            rule.ClearErrorInfo();

            var filled = new MPreferences { id = "P2" };
            filled.SetValue("hidden__v", "kept");
            Assert.Equal("KEPT", rule.Result(filled));
        }

        [Fact]
        public void Resending_a_transaction_purges_unchanged_fields_but_never_identity_or_mandatory_ones()
        {
            var sent = new MTransaction("call2__v");
            sent.Data = new Dictionary<string, string>
            {
                ["id"] = "C1", ["mobile_id__v"] = "M1", ["account__v"] = "A1",
                ["detail__v"] = "same", ["notes__v"] = "", ["status__v"] = "saved__v",
            };
            var again = new MTransaction("call2__v");
            again.Data = new Dictionary<string, string>
            {
                ["id"] = "C1", ["mobile_id__v"] = "M1", ["account__v"] = "A1",
                ["detail__v"] = "same", ["notes__v"] = null, ["status__v"] = "submitted__v",
            };

            // detail__v is equal in both and notes__v is "" against null, so both are purged.
            // status__v changed and stays. id, mobile_id__v and account__v are equal in both yet
            // are kept.
            again.PurgeData(sent);

            Assert.Equal(new[] { "detail__v", "notes__v" }, again.PurgedFields.OrderBy(f => f));
        }
    }
}
