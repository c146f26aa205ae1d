/*
 * Covers three behaviours. Switching the date condition resets the chosen dates without showing
 * the required-field error. Unchecking a label recomputes its count. A product filter value
 * matches a presentation whose product field lists several comma-separated names.
 */
using MelneDor.HostApp.Applications.ViewModels;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// The media library's date filter and the label picker's rows.
    /// </summary>
    public class MediaLibraryFilterTests
    {
        [Fact]
        public void ChangingTheDateCondition_ClearsTheDatesWithoutARequiredFieldError()
        {
            DispatcherHelper.Initialize(true);
            var item = new MediaLibraryDateFilterItem(Fake<IMessageService>.Create().Service);
            item.SelectedDateFilterOption = item.DateFilterOptions.Single(x => x.FilterType == DateFilterType.IsBefore);
            // A start date is set under IsBefore so that the switch below has something to clear.
            item.StartDate = new DateTimeOffset(2026, 3, 10, 0, 0, 0, TimeSpan.Zero);

            item.SelectedDateFilterOption = item.DateFilterOptions.Single(x => x.FilterType == DateFilterType.IsInTheRange);

            Assert.Null(item.StartDate);
            // The dates are cleared, yet no validation error shows on the switch itself.
            Assert.False(item.IsDateValidationErrorVisible);
        }

        [Fact]
        public void UncheckingALabel_CountsOffThePresentationsThatHadIt()
        {
            // 3 of the 5 chosen presentations carry the label, which 10 presentations carry in all.
            var row = new LabelSelectedVM("Cardio", 3, 5, 10);

            row.IsSelected = false;

            // The label is carried by 10 presentations in all, and 3 of them were among the chosen
            // ones. Unchecking it leaves 10 − 3 = 7.
            Assert.Equal("7", row.SelectedCount);
        }

        [Fact]
        public void ChoosingOneProduct_FindsThePresentationsThatNameItAmongOthers()
        {
            DispatcherHelper.Initialize(true);
            var messages = Fake<IMessageService>.Create().Service;
            var vm = new MediaLibraryFiltersViewModel(messages, null, null, null, null, null, null, null, null, null);
            // DispatchProxy sees property reads as get_ methods, so each fake answers PresId and
            // Product by those names.
            IMediaLibraryClmPresentationViewModel Pres(string id, string product) =>
                Fake<IMediaLibraryClmPresentationViewModel>.Create(("get_PresId", _ => id), ("get_Product", _ => product)).Service;
            // The product filter offers each name of "Cardio, Neuro" as its own value.
            vm.Filters.Add(new MediaLibraryFilterItem(messages)
            {
                FilterFieldApiName = "product__v",
                FilterValues = [new MediaLibraryFilterValue("Neuro", "Neuro", true, false)]
            });

            // Of the three values returned, only the matching ids are used.
            var (ids, _, _) = vm.GetFilteredPresentations([Pres("P1", "Cardio, Neuro"), Pres("P2", "Neuro"), Pres("P3", "Derma")]);

            // P1 matches because Neuro is one of its listed names, and P3 does not. The ids are
            // sorted because the order of the result is not checked.
            Assert.Equal(new[] { "P1", "P2" }, ids.OrderBy(x => x));
        }
    }
}
