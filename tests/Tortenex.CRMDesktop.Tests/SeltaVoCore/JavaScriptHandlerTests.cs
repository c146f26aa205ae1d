/*
 * Exercises the page-script request helpers against fakes. Each test installs its own Autofac
 * locator with a metadata fake, builds a request from JSON or an argument dictionary, and runs one
 * helper. It then reads what the helper passed to the recording Callbacks manager, or to a data or
 * Nitro fake. Two subclasses override GetFailJsonResponse so a failure reply can be made without
 * WinRT, and one also exposes the analytics error text and where-clause parsing. The one test that
 * swaps the static real-time sync and activity log agents puts the real ones back in a finally
 * block.
 */
using System.Reflection;
using System.Text;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json.Linq;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.Nitro;
using SeltaVo.Utils.JavaScriptHandler;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// Page script requests answered by the request helpers: the real helpers, callbacks caught by a
    /// recording helpers manager, the metadata (its database is the server's) a double.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class JavaScriptHandlerTests
    {
        /// <summary>
        /// Records every callback in call order. Both overloads store the argument as a string so
        /// tests can parse it as JSON.
        /// </summary>
        private sealed class Callbacks : IJavaScriptHelpersManager
        {
            public List<(string Name, string Arg)> Runs { get; } = new();

            public void RunCallBack(string callBackFunctionName, string callBackArg) => Runs.Add((callBackFunctionName, callBackArg));

            public void RunCallBack(string callBackFunctionName, StringBuilder callBackArg) => Runs.Add((callBackFunctionName, callBackArg.ToString()));
        }

        /// <summary>The analytics helpers with their error readable and the fail response made without WinRT.</summary>
        private sealed class Analytics : AnalyticsJavaScriptHelpers
        {
            public string Error => _errorMsg;

            /// <summary>
            /// Opens the protected processWhereClause, so a test can hand getSalesData a parsed
            /// clause.
            /// </summary>
            public WhereClauseData Where(string whereClause) => processWhereClause(whereClause);

            /// <summary>
            /// Joins code and message as "code: message". After the misspelt-field query, Error
            /// reads "1021: queryObject called with field that cannot be accessed: product_grp__v".
            /// </summary>
            public override string GetFailJsonResponse(string msg, string errorCode, Dictionary<string, object> additionalValues = null) => errorCode + ": " + msg;
        }

        /// <summary>The create and update helpers with the fail response made without WinRT.</summary>
        private sealed class CreateUpdate(Dictionary<string, object> request, IJavaScriptHelpersManager callbacks, IDataService data)
            : MyInsightsCreateUpdateJavaScriptHelpers(request, callbacks, data, null)
        {
            /// <summary>
            /// Builds a JSON object with success false, code and message, so tests read success
            /// from a failure the same way as from a normal reply.
            /// </summary>
            public override string GetFailJsonResponse(string msg, string errorCode, Dictionary<string, object> additionalValues = null) =>
                new JObject { ["success"] = false, ["code"] = errorCode, ["message"] = msg }.ToString();
        }

        /// <summary>
        /// Only the given object is described; a describe request for any other name gets null.
        /// </summary>
        private static void UseMetadata(DescribeObjectResult describe)
        {
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => (string)a[0] == describe.Name ? describe : null)).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        [Fact]
        public async Task GetObjectMetadata_answers_the_fields_sorted_with_their_types_and_the_message_id()
        {
            // The fields go in unsorted, name__v before birth_date__v, so the order of the reply
            // shows the helper sorts them.
            UseMetadata(new DescribeObjectResult
            {
                Name = "account__v",
                Fields = new[] { new Field { Name = "name__v", Type = FieldType.String }, new Field { Name = "birth_date__v", Type = FieldType.Date } },
            });
            var callbacks = new Callbacks();
            var request = MyInsightsJavaScriptHelpers2.ParseJsonRequest("{\"command\":\"getObjectMetadata\",\"objectName\":\"account__v\",\"messageId\":7}");

            await new GetObjectMetadataJavaScriptHelper(request, callbacks, new IdentityCcmTranslator()).RunRequest();

            // Exactly one callback, to postMessage. Its JSON holds the message id and the fields
            // as name and dataType, birth_date__v first.
            var (name, arg) = Assert.Single(callbacks.Runs);
            Assert.Equal("postMessage", name);
            var reply = JObject.Parse(arg);
            Assert.True((bool)reply["success"]);
            Assert.Equal(7, (int)reply["messageId"]);
            Assert.Equal("account__v", (string)reply["data"]["object"]);
            Assert.Equal(new[] { "birth_date__v:Date", "name__v:String" },
                reply["data"]["fields"].Select(f => (string)f["name"] + ":" + (string)f["dataType"]));
        }

        [Fact]
        public async Task An_unsupported_command_answers_failure_with_the_message_id()
        {
            var callbacks = new Callbacks();
            // Here the messageId arrives as the string "12", yet the reply still holds a value
            // that reads as 12.
            var request = MyInsightsJavaScriptHelpers2.ParseJsonRequest("{\"command\":\"noSuchCommand\",\"messageId\":\"12\"}");

            await new UnsupportedCommandJavaScriptHelper(request, callbacks).RunRequest();

            var reply = JObject.Parse(Assert.Single(callbacks.Runs).Arg);
            Assert.False((bool)reply["success"]);
            Assert.Equal(12, (int)reply["messageId"]);
        }

        [Fact]
        public void Error_numbers_the_helpers_raise_look_up_the_message_that_fits_their_arguments()
        {
            // setError looks a number up as its four-digit form.
            string Message(int code, params string[] args) => JavaScriptHelpers.GetErrorMsg(code.ToString("D4"), args);

            // Arguments fill the message's placeholders in order. For MISSING_PARAMETER,
            // "getObjectMetadata", "object" and "{}" give "getObjectMetadata called with no
            // object: {}".
            Assert.Equal("getObjectMetadata called with no object: {}",
                Message(JSHelperError.BigFragments.MISSING_PARAMETER, "getObjectMetadata", "object", "{}"));
            Assert.Equal("request called with invalid parameter timeout: -1",
                Message(JSHelperError.BigFragments.BAD_CONFIG_PAYLOAD, "request", "timeout", "-1"));
            Assert.Equal("No Internet connection.", Message(JSHelperError.BigFragments.CLIENT_EXCEPTION, "No Internet connection."));
            Assert.Equal("Timeout value exceeded", Message(JSHelperError.BigFragments.TIMEOUT));
            Assert.Equal("createRecord request failed: {}", Message(JavaScriptHandlerError.INVALID_FUNCTION_CALL, "createRecord", "{}"));
            Assert.Equal("createRecord attempted to insert a value that exceeds the maximum length defined by the field constraints: call2__v.name__v",
                Message(JavaScriptHandlerError.MAX_LENGTH_EXCEEDED, "createRecord", "call2__v", "name__v"));
            Assert.Equal("No Access Granted", Message(JavaScriptHandlerError.GEO_LOCATION_API_ERROR));
            Assert.Equal("Location Unavailable", Message(62));
            Assert.Equal("newRecord called with a record type that is not valid", Message(1424));
            Assert.Equal("viewRecord called with an unsupported object: x__v", Message(1510, "x__v"));
            Assert.Equal("queryObject called with an invalid sort order: up", Message((int)NitroErrorCode.InvalidOrderTypeInOrderByForSearch, "up"));
            // A code with no known message gives an empty string, not an exception.
            Assert.Equal(string.Empty, Message(9999));
        }

        [Fact]
        public void A_where_clause_loses_its_where_keyword_and_booleans_are_compared_as_text()
        {
            // Without translation only the leading WHERE keyword goes. The space after it stays,
            // so "WHERE status__v = 'active__v'" becomes " status__v = 'active__v'".
            var (ok, where) = JavaScriptHelpers.GetTranslatedWhereClause(false, null, null, "WHERE status__v = 'active__v'", "account__v", ApiJsValues.QUERY_RECORDS, null);
            Assert.True(ok);
            Assert.Equal(" status__v = 'active__v'", where);

            // The fake types do_not_call__v as Boolean and every other field as Number.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetObjectField", a => new Field { Name = (string)a[0], Type = (string)a[0] == "do_not_call__v" ? FieldType.Boolean : FieldType.Number })).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);

            // Traced: do_not_call__v = 0 becomes 'false' because that field is Boolean. rank__v =
            // 1 stays as written. TRUE becomes 'true' even though active__v is typed Number.
            Assert.Equal("do_not_call__v = 'false' and rank__v = 1 and active__v = 'true'",
                JavaScriptHelpers.FixWhereClauseBoolean("do_not_call__v = 0 and rank__v = 1 and active__v = TRUE", "account__v"));
        }

        [Fact]
        public void A_translated_where_clause_keeps_dotted_names_signs_and_decimals()
        {
            // Through the translator the relationship name account__vr.name__v, the minus sign and
            // the decimal point all come out as written.
            var (ok, where) = JavaScriptHelpers.GetTranslatedWhereClause(true, new IdentityCcmTranslator(), null,
                "WHERE account__vr.name__v != null AND rank__v > -1.5", "call2__v", ApiJsValues.QUERY_RECORDS, null);
            Assert.True(ok);
            Assert.Equal(" account__vr.name__v != null AND rank__v > -1.5", where);
        }

        [Fact]
        public void A_Nitro_record_query_runs_the_fields_filter_sort_and_limit_the_page_asked_for()
        {
            var queries = new List<string>();
            string[] columns = { "name__v", "units__v" };
            // The fake records each SQL string and returns two empty rows. QueryRecord's result of
            // 2 matches that row count.
            var nitro = Fake<INitroDbRepository>.Create(
                ("GetDescribeNitroObject", a => (string)a[0] == "sales__v" ? new DescribeNitroObject() : null),
                ("DoesNitroFieldExist", a => (object)columns.Contains((string)a[1])),
                ("QueryNitroData", a => { queries.Add((string)a[0]); return new List<Dictionary<string, object>> { new(), new() }; }));
            var helpers = new NitroJavaScriptHelpers(nitro.Service);
            var args = new Dictionary<string, object>
            {
                ["callBack"] = "cb", ["objectName"] = "sales__v", ["fields"] = "name__v, units__v",
                ["where"] = "WHERE units__v > 5", ["sort"] = "[\"units__v desc\", \"name__v\"]", ["limit"] = "10",
            };

            Assert.Equal(2, helpers.QueryRecord(args, new IdentityCcmTranslator(), null));
            // Fields are joined by commas with no spaces. The where text sits between spaces, and
            // the JSON sort list becomes comma-separated ORDER BY entries, with COLLATE NOCASE
            // after name__v, then LIMIT 10.
            Assert.Equal("SELECT name__v,units__v FROM sales__v WHERE  units__v > 5  ORDER BY units__v desc, name__v COLLATE NOCASE LIMIT 10", Assert.Single(queries));
        }

        [Fact]
        public void A_Nitro_record_query_sorted_in_a_direction_sorts_that_way_without_regard_to_case()
        {
            // An in-memory SQLite database runs the generated SQL for real, so the order of the
            // rows comes from SQLite.
            using var db = new SQLiteConnection(":memory:");
            db.Execute("CREATE TABLE sales__v (name__v TEXT, units__v INTEGER)");
            // Mixed case shows the collation. A case-sensitive descending sort would give c, a, B,
            // since uppercase sorts below lowercase. The expected c, B, a shows case is ignored.
            db.Execute("INSERT INTO sales__v VALUES ('a', 1), ('B', 2), ('c', 3)");
            var names = new List<string>();
            var nitro = Fake<INitroDbRepository>.Create(
                ("GetDescribeNitroObject", a => new DescribeNitroObject()),
                ("DoesNitroFieldExist", a => (object)((string)a[1] is "name__v" or "units__v")),
                ("QueryNitroData", a =>
                {
                    // A query that SQLite refuses gives no rows here.
                    try { names = db.QueryScalars<string>((string)a[0]); }
                    catch (SQLiteException) { names = new List<string>(); }
                    // names is replaced on each query, so the assertions read the rows of the
                    // latest query.
                    return names.Select(n => new Dictionary<string, object> { ["name__v"] = n }).ToList();
                }));
            int Query(string sort) => new NitroJavaScriptHelpers(nitro.Service).QueryRecord(
                new Dictionary<string, object> { ["callBack"] = "cb", ["objectName"] = "sales__v", ["fields"] = "name__v", ["sort"] = sort },
                new IdentityCcmTranslator(), null);

            Assert.Equal(3, Query("name__v desc"));
            Assert.Equal(new[] { "c", "B", "a" }, names);

            // A bracketed entry with more than a field and a direction sorts by those two alone.
            names.Clear();
            // A count of 3 shows SQLite accepted the generated query, since a refused one yields
            // no rows here.
            Assert.Equal(3, Query("[\"name__v desc, units__v\"]"));
            Assert.Equal(new[] { "c", "B", "a" }, names);
        }

        [Fact]
        public void An_analytics_where_clause_matches_its_values_as_written_and_refuses_a_field_that_is_no_sales_field()
        {
            DispatcherHelper.Initialize(true);
            var folder = Directory.CreateTempSubdirectory("crm-analytics-").FullName;
            try
            {
                var folders = new CommonFolderPathProvider { BaseFolder = folder };
                Directory.CreateDirectory(folders.UserDataFolder);
                var metadata = Fake<IMetadataProvider>.Create(
                    ("GetObjectField", a => (string)a[0] == "product_group__v" && (string)a[1] == "sales_transaction__v" ? new Field { Name = "product_group__v", Type = FieldType.String } : null)).Service;
                var builder = new ContainerBuilder();
                builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
                builder.RegisterInstance(metadata).As<IMetadataProvider>();
                var locator = new AutofacServiceLocator(builder.Build());
                ServiceLocator.SetLocatorProvider(() => locator);
                using (var conn = DbFunc.NewAnalyticsDbConn)
                {
                    // The table holds the three sales rows. Its name carries DMT1, the template id
                    // set on the file record below.
                    conn.Execute("CREATE TABLE st_DMT1_ (id__v TEXT, product_group__v TEXT, b1__v TEXT)");
                    // The doubled quote is SQL's escape for the apostrophe, so the stored value is
                    // Women's Health.
                    conn.Execute("INSERT INTO st_DMT1_ VALUES ('X1', 'Women''s Health', '5'), ('X2', 'Brand B', '7'), ('X3', 'Brand C', '9')");
                }
                var file = new SObject();
                file.SetValue("data_map_template_id__v", "DMT1");
                file.SetValue("scale__v", AnalyticsJavaScriptHelpers.SCALE_WEEK);
                file.SetValue("data_date__v", new DateTime(2026, 12, 7));
                // getSalesData is non-public and is reached by reflection. Ids runs it over the
                // one file with the week and TRx terms plus the given condition, and returns each
                // row's id__v.
                var getSalesData = typeof(AnalyticsJavaScriptHelpers).GetMethod("getSalesData", BindingFlags.NonPublic | BindingFlags.Instance);
                IEnumerable<string> Ids(Analytics helpers, string where) =>
                    ((IEnumerable<AnalyticsJavaScriptHelpers.SalesData>)getSalesData.Invoke(helpers, new object[] { new[] { file }, helpers.Where("scale = 'Week_vod' AND dataType = 'TRx' AND " + where) }))
                    .Select(row => (string)row.Data["id__v"]);

                // The doubled quote in the clause is read as one apostrophe, so only X1 matches.
                Assert.Equal(new[] { "X1" }, Ids(new Analytics(), "product_group__v = 'Women''s Health'"));
                // An in-list may mix single and double quotes. Both values match, giving X1 then
                // X2.
                Assert.Equal(new[] { "X1", "X2" }, Ids(new Analytics(), "product_group__v in ('Women''s Health', \"Brand B\")"));

                var misspelt = new Analytics();
                // The metadata fake returns a field only for product_group__v on
                // sales_transaction__v, so the misspelt name finds nothing: no rows, and error
                // 1021 naming the field.
                Assert.Empty(Ids(misspelt, "product_grp__v = 'Brand B'"));
                Assert.Equal("1021: queryObject called with field that cannot be accessed: product_grp__v", misspelt.Error);
            }
            finally
            {
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void An_update_saves_a_negative_decimal_into_a_number_field()
        {
            DispatcherHelper.Initialize(true);
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => new DescribeObjectResult { Name = "goal__v", Editable = true }),
                ("GetObjectField", a => (string)a[0] == "target__v" ? new Field { Name = "target__v", Type = FieldType.Number, Scale = 2, Editable = true } : null)).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            var record = new SObject();
            var saved = new List<SObject>();
            // Any lookup returns the one record, and every Save is recorded and reported as
            // successful.
            var data = Fake<IDataService>.Create(
                ("GetSObjects", a => new List<SObject> { record }),
                ("get_SelectFields", a => new HashSet<string>()),
                ("Save", a => { saved.Add((SObject)a[0]); return true; })).Service;
            // The static agents are swapped for fakes during the update. The finally block puts
            // real ones back so later tests do not inherit the fakes.
            RealTimeSyncUtils.SetAgent_OnlyUsedByUnitTestModule(Fake<IRTSAgent>.Create().Service);
            ActivityLog.SetAgent_OnlyUsedByUnitTestModule(Fake<IActivityLogAgent>.Create().Service);
            try
            {
                var callbacks = new Callbacks();
                // -2.5 goes in as a JSON number, negative and with a fraction, against a field of
                // scale 2.
                var request = MyInsightsJavaScriptHelpers2.ParseJsonRequest("{\"command\":\"updateRecord\",\"object\":\"goal__v\",\"id\":\"G1\",\"fields\":{\"target__v\":-2.5},\"messageId\":3}");

                new CreateUpdate(request, callbacks, data).UpdateRecord();

                Assert.True((bool)JObject.Parse(Assert.Single(callbacks.Runs).Arg)["success"]);
                // The saved record holds the decimal -2.5, keeping both the sign and the fraction.
                Assert.Equal(-2.5m, Assert.Single(saved).GetValue("target__v"));
            }
            finally
            {
                RealTimeSyncUtils.SetAgent_OnlyUsedByUnitTestModule(new RTSAgent());
                ActivityLog.SetAgent_OnlyUsedByUnitTestModule(new ActivityLogAgent());
            }
        }

        [Fact]
        public void An_update_with_text_for_a_long_number_field_fails_and_saves_nothing()
        {
            DispatcherHelper.Initialize(true);
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => new DescribeObjectResult { Name = "goal__v", Editable = true }),
                ("GetObjectField", a => (string)a[0] == "calls__v" ? new Field { Name = "calls__v", Type = FieldType.Number, MaxValue = 1000000000000000m, Editable = true } : null)).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(metadata).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            var saved = new List<SObject>();
            var data = Fake<IDataService>.Create(
                ("GetSObjects", a => new List<SObject> { new SObject() }),
                ("get_SelectFields", a => new HashSet<string>()),
                ("Save", a => { saved.Add((SObject)a[0]); return true; })).Service;
            var callbacks = new Callbacks();
            var request = MyInsightsJavaScriptHelpers2.ParseJsonRequest("{\"command\":\"updateRecord\",\"object\":\"goal__v\",\"id\":\"G1\",\"fields\":{\"calls__v\":\"many\"},\"messageId\":3}");

            new CreateUpdate(request, callbacks, data).UpdateRecord();

            // The reply reports failure, and Save was never called, so no record was written.
            Assert.False((bool)JObject.Parse(Assert.Single(callbacks.Runs).Arg)["success"]);
            Assert.Empty(saved);
        }
    }
}
