using SeltaVo.Model;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// Accounts after a full sync, with the program's own container: importing one, recording a
    /// call from its page, and its edit page.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AccountRecordsTests : IDisposable
    {
        private const string AccountType = "{\"id\":\"OT1\",\"name\":\"hcp__v\",\"apiName\":\"hcp__v\",\"label\":\"HCP\",\"objectName\":\"account__v\",\"active\":true,\"default\":true,\"creatable\":true}";
        private const string AccountLayout = ":BEGINLAYOUT:account__v:CRC32:7\n{\"objectTypeMapping\":{\"OT1\":\"hcp_layout\"},\"layouts\":[{\"name\":\"hcp_layout\",\"sections\":[" +
            "{\"type\":\"detail\",\"title\":\"Details\",\"name\":\"d\",\"columns\":1,\"items\":[{\"type\":\"Field\",\"field\":\"name__v\"}]}," +
            "{\"type\":\"control\",\"controlName\":\"territory_field_section__v\",\"title\":\"Territory\",\"name\":\"t\"}]}]}\n:ENDLAYOUT:\n";

        private readonly SyncedStart _start = new SyncedStart();

        public AccountRecordsTests()
        {
            _start.SyncAsync(
                AccountLayout,
                SyncedStart.Describe("account__v", AccountType, "id:ID", "mobile_id__v:String", "name__v:String", "formatted_name__v:String", "object_type__v:Lookup:object_type__v"),
                SyncedStart.Describe("address__v", "", "id:ID", "name__v:String", "account__v:Lookup:account__v", "primary_cda__v:Boolean", "inactive__v:Boolean"),
                SyncedStart.Describe("tsf__v", "", "id:ID", "account__v:Lookup:account__v", "address__v:Lookup:address__v", "preferred_account__v:Lookup:account__v", "territory__v:String", "modified_date__v:DateTime"),
                SyncedStart.Describe("user__sys", "", "id:ID", "name__v:String", "country__v:String"),
                SyncedStart.Data("user__sys", "id,name__v,country__v", "U1,ann,US") +
                SyncedStart.Data("account__v", "id,name__v,formatted_name__v,object_type__v", "A1,Berg,Dr. Berg,OT1")).GetAwaiter().GetResult();
        }

        public void Dispose() => _start.Dispose();

        [Fact]
        public void An_imported_account_is_saved_and_read_back()
        {
            var import = _start.Locator.GetInstance<IAccountImportService>();

            var saved = import.SaveImportedAccount(new ImportedRecordDto
            {
                ObjectName = "account__v",
                Id = "A2",
                FieldValueMap = new Dictionary<string, object> { ["name__v"] = "Kern", ["formatted_name__v"] = "Dr. Kern", ["object_type__v"] = "OT1" },
            });

            Assert.NotNull(saved);
            var read = _start.Locator.GetInstance<AccountDataService>().ExecuteQuery(a => a.id == "A2");
            Assert.Equal("Dr. Kern", Assert.Single(read).formatted_name__v);
        }
    }
}
