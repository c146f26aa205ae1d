using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ViewModels
{
    /// <summary>
    /// Starting a share from a parent window: it is stopped before any dialog opens when the device
    /// is offline (with an error through the parent) or when the send type's rules are not met.
    /// </summary>
    [Collection(LocatorCollection.Name)]
    public class SendPresentationVMTests
    {
        [Fact]
        public async Task ShareStopsOfflineWithErrorAndRefusesTwoLinksSilently()
        {
            bool online = false;
            Locator.Use(b =>
            {
                b.RegisterInstance(Fake<INetworkWrapper>.Create(("IsNetworkAvailable", _ => online)).Service);
                b.RegisterInstance(Fake<ISendPresentationLogService>.Create().Service);
                b.RegisterInstance(Fake<ISendPresentationDataService>.Create().Service);
                b.RegisterInstance(Fake<ICallReportService>.Create().Service);
            });
            var errors = new List<string>();
            var parent = Fake<ISendPresentationParentContainer>.Create(("ShowError", a => { errors.Add((string)a[0]); return null; }));
            var vm = new SendPresentationVM(Fake<IMessageService>.Create(("GetMessageText", a => (string)a[2])).Service,
                Fake<ISettingsService>.Create().Service, new LogWrapper(), Fake<IFileSystemService>.Create().Service, parent.Service);
            IShareProperties Link(string url) =>
                Fake<IShareProperties>.Create(("get_SendType", _ => SendPresentationType.Link), ("get_Link", _ => url)).Service;

            await vm.Share(Link("https://example.test/a"));
            Assert.Equal(new[] { "No Internet Connection" }, errors);

            online = true;
            await vm.Share(new[] { Link("https://example.test/a"), Link("https://example.test/b") });
            Assert.Single(errors);
            Assert.False(vm.IsAccountSelectorOpen || vm.IsSharePresentationOpen || vm.IsQRCodeOpen);
            Assert.False(parent.Fake.Calls.ContainsKey("OnSendPresentationOpen"));
        }
    }
}
