/*
 * Checks view model rules that need no window: VMPagingCtrl paging, EmailTabSessionData's selected
 * email per list, ObjectOperation's permission lookup and the replies of three stakeholder map
 * commands. The Paging helper sets the page size before the total, and the tests trace page, start
 * and last indices through moves forward and back. The command test awaits each command and checks
 * the shape of the dictionary it returns.
 */
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.StakeholderNavigator.SNCommands;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// Rules of SeltaVo's view models that need no window: list paging, the email page's per-tab
    /// selection, calendar permissions by operation, and the stakeholder map's command replies.
    /// </summary>
    [Collection(nameof(Tortenex.CRMDesktop.Tests.SeltaVo.ServiceLocatorCollection))]
    public class ViewModelRulesTests
    {
        /// <summary>
        /// The page size is set before the total, and the next test shows that setting a total
        /// sends the control back to page 0.
        /// </summary>
        private static VMPagingCtrl Paging(int perPage, int total)
        {
            DispatcherHelper.Initialize(true);
            var paging = new VMPagingCtrl { NumberOfItemsPerPage = perPage };
            paging.TotalItemCount = total;
            return paging;
        }

        [Fact]
        public void Paging_walks_the_pages_and_clamps_the_last_one()
        {
            // 45 items at 20 a page make three pages, with indices 0 to 2.
            var paging = Paging(20, 45);
            Assert.True(paging.IsPagingVisible);
            Assert.False(paging.CanNavigateToPreviousPage);

            paging.NavigateToNextPage();
            paging.NavigateToNextPage();
            Assert.Equal(2, paging.PageIndex);
            Assert.Equal(40, paging.StartIndex);
            // Page 2 starts at item 40 and ends at 44, the last item, and not at 59 as a full page
            // would.
            Assert.Equal(44, paging.LastIndex);
            Assert.False(paging.CanNavigateToNextPage);

            // Past the last page nothing moves.
            paging.NavigateToNextPage();
            // Moving forward from the last page leaves the index unchanged.
            Assert.Equal(2, paging.PageIndex);

            paging.NavigateToPreviousPage();
            Assert.Equal(1, paging.PageIndex);
        }

        [Fact]
        public void Paging_goes_back_to_the_first_page_when_the_total_changes_and_hides_for_one_page()
        {
            var paging = Paging(20, 45);
            paging.NavigateToNextPage();
            // A new total moves the control back to the first page.
            paging.TotalItemCount = 60;
            Assert.Equal(0, paging.PageIndex);

            var onePage = Paging(20, 20);
            // 20 items fill exactly one page, so the pager is hidden and there is no next page.
            Assert.False(onePage.IsPagingVisible);
            Assert.False(onePage.CanNavigateToNextPage);
            onePage.NavigateToPreviousPage();
            // Moving back from the first page stays at page 0.
            Assert.Equal(0, onePage.PageIndex);
        }

        [Fact]
        public void Email_tab_keeps_one_selected_email_per_list()
        {
            var tab = new EmailTabSessionData();
            // A list that has never been given a selection returns null.
            Assert.Null(tab.GetSelectedEmailId(EmailSelectorBarMode.Sent));

            tab.SetSelectedEmailId(EmailSelectorBarMode.Sent, "sent-1");
            tab.SetSelectedEmailId(EmailSelectorBarMode.Drafts, "draft-1");
            // A second id for the same list replaces the first and leaves the other list's
            // selection as it was.
            tab.SetSelectedEmailId(EmailSelectorBarMode.Sent, "sent-2");
            Assert.Equal("sent-2", tab.GetSelectedEmailId(EmailSelectorBarMode.Sent));
            Assert.Equal("draft-1", tab.GetSelectedEmailId(EmailSelectorBarMode.Drafts));
            Assert.Null(tab.GetSelectedEmailId(EmailSelectorBarMode.Scheduled));

            // Setting null clears that list's selection.
            tab.SetSelectedEmailId(EmailSelectorBarMode.Drafts, null);
            Assert.Null(tab.GetSelectedEmailId(EmailSelectorBarMode.Drafts));
        }

        [Fact]
        public void Calendar_operation_reads_the_matching_permission_only()
        {
            // Each operation reads only its own flag; delete is denied here while add and edit are
            // allowed.
            var operation = new ObjectOperation { ObjectName = "call2__v", AllowAdd = true, AllowDelete = false, AllowEdit = true };
            Assert.True(operation.GetAllowed(EnumOperationType.Add));
            Assert.True(operation.GetAllowed(EnumOperationType.Edit));
            Assert.False(operation.GetAllowed(EnumOperationType.Delete));

            // A fresh snapshot denies everything.
            var none = new ObjectOperation();
            // A new snapshot is not defined and allows nothing.
            Assert.False(none.Defined);
            Assert.False(none.GetAllowed(EnumOperationType.Add));
        }

        [Fact]
        public async Task Stakeholder_map_commands_answer_in_their_reply_shapes()
        {
            var message = new Dictionary<string, object> { { "command", "ping" }, { "data", 7 } };
            ISNCommand ping = new SNPingCommand(message);
            // The ping command answers with the very dictionary it was given, not a copy.
            Assert.Same(message, await ping.ExecuteCommand());

            ISNCommand online = new SNHasInternetConnectionCommand(new Dictionary<string, object>());
            var reply = await online.ExecuteCommand();
            Assert.Equal("hasInternetConnection", reply["command"]);
            var data = Assert.IsType<Dictionary<string, object>>(reply["data"]);
            // The connection state depends on the machine running the test, so only its type is
            // checked, along with the command name and the data dictionary.
            Assert.IsType<bool>(data["hasInternetConnection"]);

            ISNCommand count = new SNUpdateNumberAccountsCommand(null);
            // Built from a null message, this command answers with an empty reply and still has
            // its command name.
            Assert.Empty(await count.ExecuteCommand());
            Assert.Equal("updateNumberAccounts", count.CommandName);
        }
    }
}
