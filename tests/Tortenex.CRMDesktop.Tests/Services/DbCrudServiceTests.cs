/*
 * Runs DbCrudService and DataChangeRequestService on real SQLite files that DbConnectionProvider
 * opens for user u1 under a temp folder. AddRequests seeds five data change requests with pending,
 * processed, null and submitted statuses, a quote inside one account id, and one record tied to a
 * child account. The tests read these back through LoadItems with column filters and through the
 * pending-request queries. A table that was never created reads as empty instead of failing.
 */
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.Services.BusinessRules;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Database;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    /// <summary>
    /// DbCrudService reads the signed-in user's database (a real SQLite file in a temp folder), and
    /// DataChangeRequestService answers pending-request questions through it.
    /// </summary>
    public class DbCrudServiceTests : IDisposable
    {
        /// <summary>
        /// A unique temp root for each test instance, removed with all its files in Dispose.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dbcrud-" + Guid.NewGuid().ToString("N"));
        private readonly CommonFolderPathProvider _folders;
        private readonly DbConnectionProvider _provider;
        /// <summary>
        /// Both CRUD services share the provider, so they read the tables that AddRequests creates
        /// on its SqliteConn.
        /// </summary>
        private readonly DbCrudService<data_change_request__v> _dcrs;
        private readonly DbCrudService<data_change_request_line__v> _lines;

        public DbCrudServiceTests()
        {
            _folders = new CommonFolderPathProvider { BaseFolder = _root, UserIdentifier = "u1" };
            _provider = new DbConnectionProvider(_folders);
            _dcrs = new DbCrudService<data_change_request__v>(_provider, new LogWrapper());
            _lines = new DbCrudService<data_change_request_line__v>(_provider, new LogWrapper());
        }

        public void Dispose()
        {
            _provider.Dispose();
            _folders.Dispose();
            Directory.Delete(_root, true);
        }

        private void AddRequests()
        {
            var conn = _provider.SqliteConn;
            conn.CreateTable<data_change_request__v>();
            // D4's account id holds a single quote and D3's status is null, the cases the filter
            // test reads back; D5 has a child account and no account.
            conn.InsertAll(new[]
            {
                new data_change_request__v { id = "D1", account__v = "A1", data_change_request_status__v = "pending__v" },
                new data_change_request__v { id = "D2", account__v = "A1", data_change_request_status__v = "processed__v" },
                new data_change_request__v { id = "D3", account__v = "A1", data_change_request_status__v = null, mobile_id__v = "M3" },
                new data_change_request__v { id = "D4", account__v = "A'2", data_change_request_status__v = "submitted__v", mobile_id__v = "M4" },
                new data_change_request__v { id = "D5", child_account__v = "C1", data_change_request_status__v = "pending__v" },
            });
        }

        [Fact]
        public async Task TableIsReadWithFiltersBoundAsValues()
        {
            AddRequests();

            // The two filters are combined, and the quote in A'2 is matched as a literal value.
            var quoted = await _dcrs.LoadItems("data_change_request__v", ("account__v", "A'2"), ("data_change_request_status__v", "submitted__v"));
            Assert.Equal("D4", Assert.Single(quoted).id);

            // A null filter value matches only the row whose status is null, D3.
            var withoutStatus = await _dcrs.LoadItems("data_change_request__v", ("data_change_request_status__v", (object)null));
            Assert.Equal("D3", Assert.Single(withoutStatus).id);

            // Without a filter, all five rows are returned.
            Assert.Equal(5, (await _dcrs.LoadItems("data_change_request__v")).Count);
        }

        [Fact]
        public async Task MissingTableReadsAsEmpty()
        {
            // No table was created in this test.
            Assert.Empty(await _dcrs.LoadItems("data_change_request__v"));
            Assert.Empty(_dcrs.LoadItems(x => x.id == "D1"));
            Assert.False(_dcrs.DoesTableExist());
            Assert.False(_dcrs.DoesTableExist("no such table"));
        }

        [Fact]
        public void PendingRequestsAreThoseStillOpenForTheRecord()
        {
            AddRequests();
            _provider.SqliteConn.CreateTable<data_change_request_line__v>();
            // L2 has no field name, and L3 belongs to D2.
            _provider.SqliteConn.InsertAll(new[]
            {
                new data_change_request_line__v { id = "L1", data_change_request__v = "D1", field_api_name__v = "name__v" },
                new data_change_request_line__v { id = "L2", data_change_request__v = "D1", field_api_name__v = null },
                new data_change_request_line__v { id = "L3", data_change_request__v = "D2", field_api_name__v = "name__v" },
            });
            // The metadata and settings providers have no configured answers here; the request,
            // line and field-type CRUD services all read the same user database.
            var service = new DataChangeRequestService(Fake<IMetadataProviderCommon>.Create().Service, Fake<ISettingsService>.Create().Service,
                _dcrs, _lines, new DbCrudService<dcr_field_type__v>(_provider, new LogWrapper()));

            // For account A1 only D1 counts, because D2 is processed and D3 has no status.
            Assert.Equal(new[] { "D1" }, service.GetPendingDCRs(VObjectName.Account, "A1").Select(x => x.id));
            // For A'2, a submitted status counts as pending, and both D4's id and its mobile id M4
            // are returned.
            Assert.Equal(new[] { "D4", "M4" }, service.GetPendingDCRIds(VObjectName.Account, "A'2"));
            // For a healthcare professional, D5 is found through its child account C1.
            Assert.Equal("D5", Assert.Single(service.GetPendingDCRs(VObjectName.Healthcare_Professional, "C1")).id);
            // The DataChangeRequest object type finds nothing for A1.
            Assert.Empty(service.GetPendingDCRs(VObjectName.DataChangeRequest, "A1"));

            // D1's lines are grouped by field API name; L2 has no name, so a single group is left,
            // holding only L1.
            var byField = service.GetDCRLinesByApiName("D1");
            Assert.Equal("L1", Assert.Single(Assert.Single(byField).Value).id);
        }
    }
}
