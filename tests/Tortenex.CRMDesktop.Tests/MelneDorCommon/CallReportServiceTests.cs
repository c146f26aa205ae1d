/*
 * Starts offline call mode twice for the same call, first with product Cardio and then with Neuro.
 * Afterwards only Neuro's key messages must be allowed. Slide builds a key message whose id and
 * product name are both the given product.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    [Collection(LocatorCollection.Name)]
    public class CallReportServiceTests
    {
        private static LogicalKeyMessage Slide(string product) =>
            new LogicalKeyMessage(new MKeyMessage { Product_Name_vod__x = product }) { KeyMessageId = product };

        [Fact]
        public async Task A_call_updated_in_place_allows_only_its_new_products()
        {
            Locator.Use();
            DispatcherHelper.Initialize(true);
            var callReport = new CallReportService(new LogWrapper(), null);
            var call = new ClmCallReportInfo { CallId = "C1", AccountId = "A1" };

            // Same call and account both times, so the second start updates the call in place. Its
            // product replaces the first rather than adding to it.
            Assert.True(await callReport.StartCallModeOffline("Acme", call, 0, null, null, null, "Cardio", new List<ClmCallReportInfo>(), false));
            Assert.True(await callReport.StartCallModeOffline("Acme", call, 0, null, null, null, "Neuro", new List<ClmCallReportInfo>(), false));

            Assert.True(callReport.IsKeyMessageAllowed(Slide("Neuro")));
            Assert.False(callReport.IsKeyMessageAllowed(Slide("Cardio")));
        }
    }
}
