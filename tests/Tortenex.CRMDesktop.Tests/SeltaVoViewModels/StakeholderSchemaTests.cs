using SeltaVo.ViewModel.StakeholderNavigator;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The stakeholder navigator filters territories by active or inactive status, but overview
    /// layouts only by active: any other status yields no filter value.
    /// </summary>
    public class StakeholderSchemaTests
    {
        [Fact]
        public void Territory_maps_both_statuses_and_layout_only_active()
        {
            Assert.Equal("active__v", TerritorySchema.FldStatusString(Status.active));
            Assert.Equal("inactive__v", TerritorySchema.FldStatusString(Status.inactive));
            Assert.Equal("active__v", AccountOverviewLayoutSchema.FldStatusString(Status.active));
            Assert.Equal(string.Empty, AccountOverviewLayoutSchema.FldStatusString(Status.inactive));
        }
    }
}
