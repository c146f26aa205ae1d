using System;
using Microsoft.UI.Xaml;
using SeltaVo.View.Converter;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.View
{
    /// <summary>
    /// View converters and helpers that run without WinUI objects: the sample wizard shows the step whose
    /// name is the parameter, quantities read back as int (blank 0, unreadable int.MinValue), and calendar
    /// periods count days the way the calendar controls show them.
    /// </summary>
    public class ViewConverterTests
    {
        [Theory]
        [InlineData(SampleWizardStep.LotStep, "LotStep", Visibility.Visible)]
        [InlineData(SampleWizardStep.LotStep, "lotstep", Visibility.Collapsed)]
        [InlineData(SampleWizardStep.ItemStep, "LotStep", Visibility.Collapsed)]
        [InlineData("LotStep", "LotStep", Visibility.Collapsed)]
        public void WizardStep_VisibleOnlyForTheNamedStep(object step, string parameter, Visibility expected)
        {
            Assert.Equal(expected, new WizardStepToVisibilityConverter().Convert(step, typeof(Visibility), parameter, string.Empty));
        }

        [Theory]
        [InlineData(null, 0)]
        [InlineData("", 0)]
        [InlineData("12", 12)]
        [InlineData("twelve", int.MinValue)]
        public void SampleQuantity_ReadsBackAsInt(string text, int expected)
        {
            Assert.Equal(expected, new SampleQuantityConverter().ConvertBack(text, typeof(int), null, string.Empty));
        }

        [Fact]
        public void SampleQuantity_ShowsZeroForNoValue()
        {
            Assert.Equal(0, new SampleQuantityConverter().Convert(null, typeof(object), null, string.Empty));
        }

        [Fact]
        public void CalendarPeriod_EndAtMidnightIsNotCounted()
        {
            Assert.Equal(3, CalendarUtils.NumDaysInPeriodForExtCalendar(new DateTime(2024, 3, 1), new DateTime(2024, 3, 5)));
            Assert.Equal(4, CalendarUtils.NumDaysInPeriod(new DateTime(2024, 3, 1), new DateTime(2024, 3, 5)));
        }

        [Fact]
        public void CalendarPeriod_ReversedIsZeroAndShortSpanOverMidnightIsOne()
        {
            Assert.Equal(0, CalendarUtils.NumDaysInPeriod(new DateTime(2024, 3, 5), new DateTime(2024, 3, 1)));
            Assert.Equal(1, CalendarUtils.NumDaysInPeriod(new DateTime(2024, 3, 1, 23, 0, 0), new DateTime(2024, 3, 2, 1, 0, 0)));
        }
    }
}
