/*
 * Covers accounts in a database filled by one sync that the whole class shares: importing one,
 * building a call for it, the ship-to and email steps of that call, the user's account lists, the
 * account view data and the account page. The SyncedAccounts fixture runs SyncAsync once, and each
 * test takes its services from that fixture's Locator. The constructor points the process-wide
 * CommonServiceLocator at that container before each test. WithUser swaps in a small container
 * with a metadata double for one action and restores the synced one afterwards. Sharing the
 * ServiceLocatorCollection keeps these global swaps from overlapping other classes in that
 * collection, since xUnit runs a collection's tests one at a time.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// Accounts after a full sync, with the program's own container: importing one, recording a
    /// call from its page, the user's account lists, and its edit page.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AccountRecordsTests : IClassFixture<AccountRecordsTests.SyncedAccounts>
    {
        /// <summary>
        /// Object type OT1 of account__v, which AccountLayout's objectTypeMapping sends to
        /// hcp_layout and which the synced account A1 and the page tests use.
        /// </summary>
        private const string AccountType = "{\"id\":\"OT1\",\"name\":\"hcp__v\",\"apiName\":\"hcp__v\",\"label\":\"HCP\",\"objectName\":\"account__v\",\"active\":true,\"default\":true,\"creatable\":true}";
        /// <summary>
        /// The layout block is framed by the BEGINLAYOUT and ENDLAYOUT markers with the object
        /// name. It holds one detail section with name__v and the territory_field_section__v
        /// control section that HasTSF reports. It also holds one email_opt_in_action__v action,
        /// which the opt-in test expects to find exactly once.
        /// </summary>
        private const string AccountLayout = ":BEGINLAYOUT:account__v:CRC32:7\n{\"objectTypeMapping\":{\"OT1\":\"hcp_layout\"},\"layouts\":[{\"name\":\"hcp_layout\",\"sections\":[" +
            "{\"type\":\"detail\",\"title\":\"Details\",\"name\":\"d\",\"columns\":1,\"items\":[{\"type\":\"Field\",\"field\":\"name__v\"}]}," +
            "{\"type\":\"control\",\"controlName\":\"territory_field_section__v\",\"title\":\"Territory\",\"name\":\"t\"}]," +
            "\"actions\":[{\"name\":\"email_opt_in_action__v\",\"label\":\"Opt In\"}]}]}\n:ENDLAYOUT:\n";

        /// <summary>
        /// Call type CT1 of call2__v, the type every call test passes to CreateInstance.
        /// </summary>
        private const string CallType = "{\"id\":\"CT1\",\"name\":\"call__v\",\"apiName\":\"call__v\",\"label\":\"Call\",\"objectName\":\"call2__v\",\"active\":true,\"default\":true,\"creatable\":true}";
        /// <summary>
        /// Maps CT1 to call_layout, whose only field is account__v.
        /// </summary>
        private const string CallLayout = ":BEGINLAYOUT:call2__v:CRC32:8\n{\"objectTypeMapping\":{\"CT1\":\"call_layout\"},\"layouts\":[{\"name\":\"call_layout\",\"sections\":[" +
            "{\"type\":\"detail\",\"title\":\"Call\",\"name\":\"c\",\"columns\":1,\"items\":[{\"type\":\"Field\",\"field\":\"account__v\"}]}]}]}\n:ENDLAYOUT:\n";

        /// <summary>The account, address, territory, call and user descriptions, the account and call layouts, one account and the user, synced once for the class.</summary>
        public sealed class SyncedAccounts : SyncedStart
        {
            /// <summary>
            /// A constructor cannot await, so SyncAsync is blocked on with
            /// GetAwaiter().GetResult(); xUnit builds the fixture once and hands it to every test
            /// of the class.
            /// </summary>
            public SyncedAccounts()
            {
                // Arguments go in this order: the two layouts, then one description per object,
                // then the data. Each description takes fields as "name:Type" or
                // "name:Lookup:target". The Data blocks are concatenated into a single string that
                // holds user U1, account A1 of type OT1, list AL1 owned by U1, and item ALI1
                // linking AL1 to A1. No address, territory or call rows are synced.
                SyncAsync(
                    AccountLayout,
                    CallLayout,
                    Describe("account__v", AccountType, "id:ID", "mobile_id__v:String", "name__v:String", "formatted_name__v:String", "object_type__v:Lookup:object_type__v"),
                    Describe("address__v", "", "id:ID", "name__v:String", "account__v:Lookup:account__v", "primary_cda__v:Boolean", "inactive__v:Boolean"),
                    Describe("tsf__v", "", "id:ID", "account__v:Lookup:account__v", "address__v:Lookup:address__v", "preferred_account__v:Lookup:account__v", "territory__v:String", "modified_date__v:DateTime"),
                    Describe("call2__v", CallType, "id:ID", "mobile_id__v:String", "name__v:String", "account__v:Lookup:account__v", "call_datetime__v:DateTime",
                        "call_date__v:Date", "call2_status__v:Picklist", "ownerid__v:Lookup:user__sys", "territory__v:String", "object_type__v:Lookup:object_type__v"),
                    Describe("user__sys", "", "id:ID", "name__v:String", "country__v:String"),
                    Describe("account_list__v", "", "id:ID", "name__v:String", "icon_name__v:String", "ownerid__v:Lookup:user__sys", "display_order__v:Number"),
                    Describe("account_list_item__v", "", "id:ID", "account_list__v:Lookup:account_list__v", "account__v:Lookup:account__v"),
                    Data("user__sys", "id,name__v,country__v", "U1,ann,US") +
                    Data("account__v", "id,name__v,formatted_name__v,object_type__v", "A1,Berg,Dr. Berg,OT1") +
                    Data("account_list__v", "id,name__v,icon_name__v,ownerid__v", "AL1,Visits,red__v,U1") +
                    Data("account_list_item__v", "id,account_list__v,account__v", "ALI1,AL1,A1")).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Typed as the base class, as the tests only read its Locator.
        /// </summary>
        private readonly SyncedStart _start;

        public AccountRecordsTests(SyncedAccounts start)
        {
            _start = start;
            // xUnit makes a new class instance per test, so each test starts on the synced
            // container even if an earlier test in the collection set another.
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => start.Locator);
        }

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
            // Reads A2 back through AccountDataService so the test sees the stored row, not just
            // the object SaveImportedAccount returned.
            var read = _start.Locator.GetInstance<AccountDataService>().ExecuteQuery(a => a.id == "A2");
            Assert.Equal("Dr. Kern", Assert.Single(read).formatted_name__v);
        }

        [Fact]
        public void A_call_recorded_from_the_account_page_gets_a_new_call_for_the_account()
        {
            // The view-model builder from the synced container, which knows the CT1 call type and
            // call layout.
            var builder = _start.Locator.GetInstance<IViewModelBuilder>();

            // As VMAccountDetail's record-a-call command asks for it.
            var vm = builder.CreateInstance(null, "call2__v", "CT1", eObjectState.Create, new Dictionary<string, object> { ["account__v"] = "A1" });

            // The builder must return a VMCallReport whose Model is an MCall with the passed
            // account__v and marked new.
            var call = Assert.IsType<MCall>(Assert.IsType<VMCallReport>(vm).Model);
            Assert.Equal("A1", call.account__v);
            Assert.True(call.IsNew_vod);
        }

        [Fact]
        public void The_ship_to_list_of_a_new_call_keeps_the_no_location_choice()
        {
            var builder = _start.Locator.GetInstance<IViewModelBuilder>();
            var call = Assert.IsType<VMCallReport>(builder.CreateInstance(null, "call2__v", "CT1", eObjectState.Create, new Dictionary<string, object> { ["account__v"] = "A1" }));
            // Samples are switched on before InitShipToLocations. With no other accounts or
            // addresses synced for A1, the list must hold only MAccount.AccountNone.
            call.Samples_sbl = true;

            call.InitShipToLocations();

            Assert.Equal(new[] { MAccount.AccountNone }, call.ShipToLocations);
        }

        [Fact]
        public void A_ship_to_location_picked_without_a_sample_receiver_lists_its_addresses()
        {
            var builder = _start.Locator.GetInstance<IViewModelBuilder>();
            var call = Assert.IsType<VMCallReport>(builder.CreateInstance(null, "call2__v", "CT1", eObjectState.Create, new Dictionary<string, object> { ["account__v"] = "A1" }));
            // Call is set to the view model's own model, so the ship-to logic works on the same
            // MCall the builder made.
            call.Call = Assert.IsType<MCall>(call.Model);
            var address = new MAddress { id = "AD9", name__v = "Main St 1" };
            var location = new MAccount { id = "L9", name__v = "Clinic" };
            // The address is hung under the location's address__vr child key. The expected
            // ShipToAddresses are MAddress.AddressNone followed by this address, and
            // SampleReceiver stays null.
            location.Children["address__vr"] = new List<SObject> { address };

            call.ShipToLocation = location;

            Assert.Null(call.SampleReceiver);
            Assert.Equal(new[] { MAddress.AddressNone, address }, call.ShipToAddresses);
        }

        [Fact]
        public void An_email_sent_from_a_presentation_on_a_synced_call_names_the_call_as_its_transaction()
        {
            var builder = _start.Locator.GetInstance<IViewModelBuilder>();
            var call = Assert.IsType<VMCallReport>(builder.CreateInstance(null, "call2__v", "CT1", eObjectState.Create, new Dictionary<string, object> { ["account__v"] = "A1" }));
            call.Call = Assert.IsType<MCall>(call.Model);
            // The call gets an id so that the email's related_transaction_id__v can be checked
            // against it; call2__v is expected to stay empty.
            call.Call.id = "V0C000000000000000C1";
            CLMSendEmail clm = null;
            // CLMSendEmail is built inside WithUser with no user info and a metadata double whose
            // GetObjectField returns an editable Field; clm is declared outside so the rest of the
            // test can use it.
            WithUser(null, () => clm = new CLMSendEmail(call, "T1", new List<string>()), ("GetObjectField", _ => new Field { Editable = true }));
            var email = new MSentEmail();

            // The pre-save step gets a data-service double whose SelectFields is empty.
            clm.EntryModule().SpecificPreSaveAction(new[] { email }, Fake<IDataService>.Create(("get_SelectFields", _ => new HashSet<string>())).Service, null);

            Assert.Equal(("V0C000000000000000C1", ""), (email.related_transaction_id__v, email.call2__v));
        }

        [Fact]
        public void The_users_account_lists_are_read_with_the_count_of_their_accounts()
        {
            // U1 is the owner of AL1, and the single item ALI1 gives the expected count of 1.
            WithUser(new GetUserInfoResult { userId = "U1" }, () =>
            {
                var list = Assert.Single(AccountList.getMyAccountLists());

                Assert.Equal(("AL1", "Visits", 1), (list.Id, list.Name, list.Count));
            });
        }

        [Fact]
        public void Setting_the_territory_without_user_info_leaves_the_view_data_as_it_is()
        {
            WithUser(null, () =>
            {
                var data = new AccountViewData("V1", "T1", "", false, false, null, false);

                // With GetUserInfo answering null, setting TerrId must keep the new value and
                // leave Preference null.
                data.TerrId = "T2";

                Assert.Equal("T2", data.TerrId);
                Assert.Null(data.Preference);
            });
        }

        /// <summary>Runs the action with the synced database and a metadata double that answers the given user info and any other given answers.</summary>
        private void WithUser(GetUserInfoResult user, Action action, params (string Method, Func<object[], object> Answer)[] answers)
        {
            // A fresh container holding only what WithUser registers. GetUserInfo is appended
            // after the caller's answers and returns the given user, which may be null.
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create(answers.Append(("GetUserInfo", _ => user)).ToArray()).Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<IMetadataDbService>.Create().Service).As<IMetadataDbService>();
            // Reuses the synced database connection, so queries made inside the action read the
            // rows from the fixture's sync.
            builder.RegisterInstance(_start.Locator.GetInstance<IDbConnectionProvider>()).As<IDbConnectionProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => locator);
            try
            {
                action();
            }
            finally
            {
                // Runs in finally, so a failing action still leaves the synced container in place
                // for the next code.
                CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => _start.Locator);
            }
        }

        [Fact]
        public void The_account_edit_page_builds_and_tells_that_it_has_a_territory_section()
        {
            // Edit state must yield a DescribeAccountPage that is not in view mode and reports the
            // territory section from AccountLayout.
            var page = Assert.IsType<DescribeAccountPage>(DescribePageBuilder.CreatePageConfig("account__v", "OT1", eObjectState.Edit));

            Assert.False(page.ViewMode);
            Assert.True(page.HasTSF);
        }

        [Fact]
        public void The_opt_in_action_of_the_layout_shows_once()
        {
            // View state; the layout's single opt-in action must appear exactly once among
            // DescribeLayoutActions.
            var page = Assert.IsType<DescribeAccountPage>(DescribePageBuilder.CreatePageConfig("account__v", "OT1", eObjectState.View));

            Assert.Single(page.DescribeLayoutActions, a => a.Name == "email_opt_in_action__v");
        }
    }
}
