/*
 * Checks how SendPresentationVM starts a share. Each test registers fake services in the shared
 * locator and then builds the view model over a fake parent container. Tests in the same xUnit
 * collection do not run in parallel, so the locator registrations of one test never overlap
 * another's. The offline test switches the network answer between two Share calls. The link test
 * follows a share from the share dialog to the QR code dialog.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using MelneDor.Common.Wrappers.Interfaces;
using SeltaVo.Service;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ViewModels
{
    /// <summary>
    /// Starting a share from a parent window: it is stopped before any dialog opens when the device
    /// is offline (with an error through the parent) or when the send type's rules are not met; a link
    /// goes to the share dialog, and from there to its QR code.
    /// </summary>
    [Collection(LocatorCollection.Name)]
    public class SendPresentationVMTests
    {
        /// <summary>
        /// The network fake reads this field on each IsNetworkAvailable call, so changing it
        /// between calls changes what the next Share sees.
        /// </summary>
        private bool _online = true;

        // The services the share flow and its dialogs take from the service locator.
        private SendPresentationVM ViewModel(ISendPresentationParentContainer parent)
        {
            DispatcherHelper.Initialize(true);
            // The registrations are rebuilt each time a view model is made, so the lambda below
            // captures this instance's _online.
            Locator.Use(b =>
            {
                b.RegisterInstance(Fake<INetworkWrapper>.Create(("IsNetworkAvailable", _ => _online)).Service);
                b.RegisterInstance(Fake<ISendPresentationLogService>.Create().Service);
                // UploadSentMessage is the only member here given a behavior: it returns a
                // completed task, so awaiting it finishes at once.
                b.RegisterInstance(Fake<ISendPresentationDataService>.Create(("UploadSentMessage", _ => Task.CompletedTask)).Service);
                b.RegisterInstance(Fake<ICallReportService>.Create().Service);
                b.RegisterInstance(Fake<IUserObjectService>.Create().Service);
                b.RegisterInstance(Fake<IClipboardWrapper>.Create().Service);
                b.RegisterInstance(Fake<IWhatsAppLinkShare>.Create().Service);
                b.RegisterInstance(Fake<ILineWorksLinkShare>.Create().Service);
                b.RegisterInstance(Fake<IApprovedEmailComposer>.Create().Service);
                b.RegisterInstance(Fake<IHpcrService>.Create().Service);
            });
            // The message service echoes the default text, so the offline error is read as "No
            // Internet Connection".
            return new SendPresentationVM(Fake<IMessageService>.Create(("GetMessageText", a => (string)a[2])).Service,
                Fake<ISettingsService>.Create().Service, new LogWrapper(), Fake<IFileSystemService>.Create().Service, parent);
        }

        private static IShareProperties Link(string url) =>
            Fake<IShareProperties>.Create(("get_SendType", _ => SendPresentationType.Link), ("get_Link", _ => url)).Service;

        [Fact]
        public async Task ShareStopsOfflineWithErrorAndRefusesTwoLinksSilently()
        {
            _online = false;
            var errors = new List<string>();
            // ShowError records its first argument and returns null; the test counts errors
            // through this list.
            var parent = Fake<ISendPresentationParentContainer>.Create(("ShowError", a => { errors.Add((string)a[0]); return null; }));
            var vm = ViewModel(parent.Service);

            // Offline, a single link share reports exactly one error through the parent.
            await vm.Share(Link("https://example.test/a"));
            Assert.Equal(new[] { "No Internet Connection" }, errors);

            _online = true;
            // Online again, two links at once are refused with no new error, no open dialog and no
            // OnSendPresentationOpen call on the parent.
            await vm.Share(new[] { Link("https://example.test/a"), Link("https://example.test/b") });
            Assert.Single(errors);
            Assert.False(vm.IsAccountSelectorOpen || vm.IsSharePresentationOpen || vm.IsQRCodeOpen);
            // The fake's Calls is keyed by member name, so a missing key means that member was
            // never called.
            Assert.False(parent.Fake.Calls.ContainsKey("OnSendPresentationOpen"));
        }

        [Fact]
        public async Task ALinkShareOpensTheShareDialogWhoseQRCodeHoldsTheLink()
        {
            var vm = ViewModel(Fake<ISendPresentationParentContainer>.Create().Service);

            await vm.Share(Link("https://meet.test/j/42"));
            Assert.True(vm.IsSharePresentationOpen);
            // OpenQRCode moves the flow from the share dialog to the QR code dialog and carries
            // the shared link as the QR code URL, as the next three checks show.
            await ((SharePresentationVM)vm.SharePresentationControlVM).OpenQRCode();

            Assert.False(vm.IsSharePresentationOpen);
            Assert.True(vm.IsQRCodeOpen);
            Assert.Equal("https://meet.test/j/42", vm.QRCodeControlVM.QRCodeURL);
        }
    }
}
