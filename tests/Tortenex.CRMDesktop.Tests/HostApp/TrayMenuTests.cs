/*
 * Builds TrayMenuVM with fakes and records the option list RefreshOptions hands to the tray
 * service's SetAvailableOptions. The class belongs to the service-locator collection, so it does
 * not run alongside other tests in that collection that set the global locator.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Metadata;
using MelneDor.HostApp.Utils;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// The tray icon's menu (TrayMenuVM.RefreshOptions) as the tray service receives it.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class TrayMenuTests
    {
        [Fact]
        public void DuringACall_TheMenuOffersTheBannerToggleAndEndCall()
        {
            DispatcherHelper.Initialize(true);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IUserInfoProvider>.Create().Service).As<IUserInfoProvider>();
            // The global ServiceLocator is pointed at a container holding only a fake
            // IUserInfoProvider.
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // The program sets the version as it starts.
            RunTimeInfo.VersionInfo ??= new Version(1, 0, 0);
            // shown receives the list passed to SetAvailableOptions. The message service returns
            // its third argument as the text, so labels are the texts passed in that position.
            IList<WindowsTrayOption> shown = null;
            var tray = Fake<IWindowsTrayService>.Create(("SetAvailableOptions", a => shown = (IList<WindowsTrayOption>)a[0])).Service;
            var messages = Fake<IMessageService>.Create(("GetMessageText", a => a[2])).Service;
            var vm = new TrayMenuVM(null, Fake<IAuthProvider>.Create().Service, messages, null, null, null, null, null,
                new EventAggregator(), null, null, tray);
            // Call mode must be on before RefreshOptions for the banner toggle and End Call
            // entries to appear.
            vm.IsCallModeActive = true;

            vm.RefreshOptions();

            Assert.Contains(shown, o => o.Command == vm.ToggleBannerCmd);
            Assert.Contains(shown, o => o.Label == "End Call" && o.Command == vm.EndCallCmd);
        }
    }
}
