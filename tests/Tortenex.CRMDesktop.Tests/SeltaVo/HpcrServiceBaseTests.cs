/*
 * HpcrServiceBase.OnMSAuthResponse gets navigation, the UI dispatcher and the window service from
 * the static service locator, so the constructor registers fakes for all three. When a call report
 * is open and sign-in succeeds, the service must resume the Teams switch (the entry point is
 * SwitchTo) and raise BringToFrontRequested. When sign-in fails, it must show the failure dialog
 * instead. When no call report is open, it may only bring the root window to front, without
 * touching the call report.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.SynoTor;
using Tortenex.CrmDesktop.ValroNor;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// After a Microsoft sign-in the call report picks up the Teams action the user had started.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class HpcrServiceBaseTests
    {
        private readonly Fake<IHpcrVM> _callReport;
        private readonly Fake<IWindowService> _windows;
        /// <summary>
        /// The navigation fake reads this field each time it is called, so a test can set it to
        /// false before calling the service.
        /// </summary>
        private bool _onCallReport = true;

        public HpcrServiceBaseTests()
        {
            // "get_MSAuthEntryPoint" is the getter's method name as DispatchProxy sees it;
            // answering SwitchTo is what makes a successful sign-in resume the Teams switch.
            var callReport = Fake<IHpcrVM>.Create(
                ("get_MSAuthEntryPoint", _ => MSAuthEntryPoint.SwitchTo),
                ("SwitchToMSTeamsAsync", _ => Task.CompletedTask),
                ("ShowFailedMSAuthDialog", _ => Task.CompletedTask));
            var navigation = Fake<INavigationServiceBase>.Create(
                ("IsNavigatedViewModelVMCallReport", _ => _onCallReport),
                ("GetActiveHpcrVM", _ => callReport.Service));
            // Runs UI work at once, as on the UI thread.
            var dispatcher = Fake<IUIDispatcherProvider>.Create(("RunOnUI", a => ((Delegate)a[0]).DynamicInvoke()));
            // No answers are given, so every call only counts and returns its default.
            var windows = Fake<IWindowService>.Create();
            _callReport = callReport.Fake;
            _windows = windows.Fake;

            var builder = new ContainerBuilder();
            builder.RegisterInstance(navigation.Service).As<INavigationServiceBase>();
            builder.RegisterInstance(dispatcher.Service).As<IUIDispatcherProvider>();
            builder.RegisterInstance(windows.Service).As<IWindowService>();
            var locator = new AutofacServiceLocator(builder.Build());
            // The locator is process-wide, which is why this class runs in
            // ServiceLocatorCollection and re-registers it in every test's constructor.
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        [Fact]
        public async Task SuccessfulSignInResumesTheSwitchToTeamsAndRaisesTheWindow()
        {
            var service = new HpcrServiceBase();
            bool raised = false;
            // The subscription stays open only for the call, so only a raise during
            // OnMSAuthResponse sets the flag.
            using (service.BringToFrontRequested.Subscribe(_ => raised = true))
            {
                await service.OnMSAuthResponse(AppActivationTarget.MSAuthSuccess);
            }

            Assert.True(raised);
            Assert.Equal(1, _callReport.Calls["SwitchToMSTeamsAsync"]);
            Assert.False(_callReport.Calls.ContainsKey("ShowFailedMSAuthDialog"));
        }

        [Fact]
        public async Task FailedSignInShowsTheFailureDialog()
        {
            await new HpcrServiceBase().OnMSAuthResponse(AppActivationTarget.MSAuthFail);

            Assert.Equal(1, _callReport.Calls["ShowFailedMSAuthDialog"]);
            Assert.False(_callReport.Calls.ContainsKey("SwitchToMSTeamsAsync"));
        }

        [Fact]
        public async Task AwayFromACallReportOnlyTheMainWindowComesToFront()
        {
            _onCallReport = false;
            await new HpcrServiceBase().OnMSAuthResponse(AppActivationTarget.MSAuthSuccess);

            Assert.Equal(1, _windows.Calls["BringRootToFront"]);
            // Empty means no call-report member was touched, not even the MSAuthEntryPoint getter.
            Assert.Empty(_callReport.Calls);
        }
    }
}
