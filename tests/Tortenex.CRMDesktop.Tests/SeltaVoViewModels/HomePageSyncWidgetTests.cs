using MelneDor.Common.Applications.Interfaces.Core.Auth;
using SeltaVo.Sync;
using SeltaVo.ViewModel.HomePage;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>The home page's sync widget from the program's container, after a full sync five days ago.</summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class HomePageSyncWidgetTests
    {
        [Fact]
        public async Task Once_the_connection_returns_an_overdue_refresh_reads_as_not_completing_not_as_no_network()
        {
            using var start = new SyncedStart();
            await start.SyncAsync(SyncedStart.Describe("user__sys", "", "id:ID", "name__v:String"),
                $":LastUpdTs:{DateTime.UtcNow.AddDays(-5):yyyy-MM-ddTHH:mm:ss.fffZ}\n");
            var widget = start.Locator.GetInstance<HPDataAutoSync>();
            // AutoSyncStatusManager.Instance, through which App reports, is the container's (earlier tests' locators aside).
            var statusManager = start.Locator.GetInstance<IAutoSyncStatusManager>();

            // What App.NetworkStatusChanged reports when the connection goes, then when it returns.
            statusManager.UpdateSessionStatus(AuthStatusType.DevNetworkNotAvailable);
            Assert.Equal(WidgetSyncStatus.NoInternetWarn, widget.Status);
            statusManager.UpdateSessionStatus(AuthStatusType.ValidSession);

            Assert.Equal(WidgetSyncStatus.PendingChangesWarn, widget.Status);
            Assert.Equal(widget.LabelSyncNotCompleting, widget.SessionErrorDescription);
        }
    }
}
