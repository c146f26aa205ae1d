using SeltaVo.Model;
using SeltaVo.ViewModel.MySchedule;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The calendar's choice of medical events for a shown date range
    /// (MyScheduleMedicalEventFunc.FilterItems, which the calendar loaders run on the events read).
    /// </summary>
    public class MedicalEventScheduleTests
    {
        [Fact]
        public void A_timed_event_that_starts_before_the_range_and_ends_after_it_is_shown()
        {
            DispatcherHelper.Initialize(true);
            var congress = new MMedicalEvent { start_time__v = new DateTime(2024, 3, 1, 9, 0, 0), end_time__v = new DateTime(2024, 3, 20, 17, 0, 0) };
            var earlier = new MMedicalEvent { start_time__v = new DateTime(2024, 2, 1, 9, 0, 0), end_time__v = new DateTime(2024, 2, 2, 17, 0, 0) };

            var shown = MyScheduleMedicalEventFunc.FilterItems(new List<SObject> { congress, earlier }, new DateTime(2024, 3, 11), new DateTime(2024, 3, 15));

            Assert.Same(congress, Assert.Single(shown));
        }
    }
}
