/*
 * Two test classes. The first calls converters and calendar helpers directly with plain values.
 * The second puts an Autofac-backed service locator in place before each test. It holds a fake
 * metadata provider, which knows only account_plan__v, and a fake view model builder. A fake
 * IFieldErrorSupport records into _errors every message a converter reports. Number conversions go
 * through EditConverter, which lets the tests call the base class's convertBackForEdit.
 */
using System;
using System.Globalization;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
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
        /// <summary>
        /// The exact step name gives Visible. "lotstep" gives Collapsed, so the name match is
        /// case-sensitive. Another step also gives Collapsed. The string "LotStep" in place of the
        /// enum value gives Collapsed, so the value must be a SampleWizardStep itself.
        /// </summary>
        [Theory]
        [InlineData(SampleWizardStep.LotStep, "LotStep", Visibility.Visible)]
        [InlineData(SampleWizardStep.LotStep, "lotstep", Visibility.Collapsed)]
        [InlineData(SampleWizardStep.ItemStep, "LotStep", Visibility.Collapsed)]
        [InlineData("LotStep", "LotStep", Visibility.Collapsed)]
        public void WizardStep_VisibleOnlyForTheNamedStep(object step, string parameter, Visibility expected)
        {
            // The fourth argument is the language string, which these tests leave empty.
            Assert.Equal(expected, new WizardStepToVisibilityConverter().Convert(step, typeof(Visibility), parameter, string.Empty));
        }

        /// <summary>
        /// A null or empty string both read as 0 and "12" reads as 12. "twelve" reads as
        /// int.MinValue, which tells unreadable input apart from a blank quantity.
        /// </summary>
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
            // A missing value is shown as the int 0, not as an empty string.
            Assert.Equal(0, new SampleQuantityConverter().Convert(null, typeof(object), null, string.Empty));
        }

        [Fact]
        public void CalendarPeriod_EndAtMidnightIsNotCounted()
        {
            // For 1 to 5 March, both at midnight, the external calendar counts 3 days.
            Assert.Equal(3, CalendarUtils.NumDaysInPeriodForExtCalendar(new DateTime(2024, 3, 1), new DateTime(2024, 3, 5)));
            // The general count gives 4 for the same span.
            Assert.Equal(4, CalendarUtils.NumDaysInPeriod(new DateTime(2024, 3, 1), new DateTime(2024, 3, 5)));
        }

        [Fact]
        public void CalendarPeriod_ReversedIsZeroAndShortSpanOverMidnightIsOne()
        {
            // An end before the start counts 0 days, not a negative number.
            Assert.Equal(0, CalendarUtils.NumDaysInPeriod(new DateTime(2024, 3, 5), new DateTime(2024, 3, 1)));
            // Only two hours, from 23:00 to 01:00, still count as 1 day because they cross
            // midnight.
            Assert.Equal(1, CalendarUtils.NumDaysInPeriod(new DateTime(2024, 3, 1, 23, 0, 0), new DateTime(2024, 3, 2, 1, 0, 0)));
        }
    }

    /// <summary>
    /// View converters that read field definitions or the message catalogue through the service
    /// locator (metadata and view model builder are test doubles, so every catalogue lookup gives its
    /// default): typed numbers keep their sign and unreadable text is flagged, a contract product
    /// without a product is the total order line, and an account plan shows its value and status.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ViewConverterLocatorTests
    {
        /// <summary>
        /// Messages are kept in the order they were reported, so a test can compare the whole list.
        /// </summary>
        private readonly List<string> _errors = new List<string>();
        private readonly IFieldErrorSupport _vmObject;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh locator and an
        /// empty _errors.
        /// </summary>
        public ViewConverterLocatorTests()
        {
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            var accountPlan = new DescribeObjectResult { Name = "account_plan__v", Fields = Array.Empty<Field>() };
            // The metadata fake returns the account plan description only for its own name and
            // null for any other object.
            builder.RegisterInstance(Fake<IMetadataProvider>.Create(
                ("GetDescribeObjectResult", a => (string)a[0] == accountPlan.Name ? accountPlan : null)).Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<IViewModelBuilder>.Create().Service).As<IViewModelBuilder>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // The message is SetFieldError's second argument.
            _vmObject = Fake<IFieldErrorSupport>.Create(("SetFieldError", a => { _errors.Add((string)a[1]); return null; })).Service;
        }

        private class EditConverter : VMSourceToViewTarget
        {
            public object Back(object value, VMSourceToViewTargetParameter param) => convertBackForEdit(value, param);
        }

        /// <summary>
        /// Culture is fixed to invariant so that the results do not depend on the host's number
        /// format.
        /// </summary>
        private object ConvertBack(Field field, string text, bool toDecimal = false) =>
            new EditConverter().Back(text, new VMSourceToViewTargetParameter
            {
                CultureInfo = CultureInfo.InvariantCulture,
                VMObject = _vmObject,
                VMField = new VMField(new DescribeFieldConfig(field)),
                ConvertNumberToDecimal = toDecimal,
            });

        [Fact]
        public void EditedNegativeIntegersKeepTheirSign()
        {
            var currency32 = new Field { Name = "amount__v", Type = FieldType.Number, SubType = "Currency", MaxValue = 1000000, MinValue = -1000000 };
            // The first field's bounds fit in an int and its value comes back as an int. The
            // second field's bounds exceed the int range and its value comes back as a long.
            var percent64 = new Field { Name = "share__v", Type = FieldType.Number, SubType = "Percent", MaxValue = 99999999999, MinValue = -99999999999 };

            // Parentheses read as a minus sign: "(12)" gives -12.
            Assert.Equal(-12, ConvertBack(currency32, "(12)"));
            Assert.Equal(-12L, ConvertBack(percent64, "-12"));
            Assert.Empty(_errors);
        }

        [Fact]
        public void UnreadableDecimalTextIsFlaggedAsInvalidFormat()
        {
            var rate = new Field { Name = "rate__v", Type = FieldType.Number, Scale = 2, MaxValue = 1000 };

            // With ConvertNumberToDecimal set, unreadable text gives null and reports exactly one
            // invalid-format error.
            Assert.Null(ConvertBack(rate, "abc", toDecimal: true));
            Assert.Equal(new[] { MessageManager.ErrInvalidFormat }, _errors);
        }

        [Fact]
        public void AccountPlanStatusShowsTheValueAndThePlansStatus()
        {
            var plan = new MAccountPlan { name__v = "Plan 2024", active__v = true };

            // The parameter names the object and the field. The result is that field's value, then
            // the plan's status: active__v true gives "Active".
            Assert.Equal("Plan 2024, Active", new VMValueToAccountPlanStatusConverter().Convert(plan, typeof(string), "account_plan__v.name__v", string.Empty));
        }

        [Fact]
        public void ContractProductWithoutAProductIsTheTotalOrderLine()
        {
            // A contract line with no product set is shown as the total order line.
            Assert.Equal("Total Order", new ContractLineTotalOrderConverter2().Convert(new ContractProduct(), typeof(string), null, string.Empty));
        }
    }
}
