using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The call report's colleague picker: the full user list and the search results hold their
    /// own rows for the same user, and a tap in one list is mirrored in the other.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class UserAttendeeHubTests
    {
        [Fact]
        public void A_user_picked_in_the_search_results_is_also_checked_in_the_full_list()
        {
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            var user = new MUser { id = "U1" };
            var hub = new VMUserAttendeeHub();
            var inFullList = new VMCallUserEntityInHub { User = user };
            var inResults = new VMCallUserEntityInHub { User = user };
            hub.AllUserAttendees.Add(inFullList);
            hub.SearchResultUsers.Add(inResults);
            hub.ShowSearchResult = true;

            hub.OnUserAttendeeItemClicked(inResults);
            Assert.True(inFullList.Attending);
            Assert.Single(hub.SelectedUserAttendees);

            hub.OnUserAttendeeItemClicked(inResults);
            Assert.False(inFullList.Attending);
            Assert.Empty(hub.SelectedUserAttendees);
        }
    }
}
