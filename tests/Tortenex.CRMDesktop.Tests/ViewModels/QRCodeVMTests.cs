/*
 * Checks the QR code modal's view model against fakes. Each test builds it with two fakes. The
 * fake container records the next-step value that each OnModalClose call passes. The fake message
 * service returns its third argument, so every label equals its default text. Init sets the QR
 * code URL and the name label from the share and the short link. Closing goes through the
 * container, and the view model absorbs the container's failure.
 */
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ViewModels
{
    /// <summary>
    /// The QR code modal of the share flow: it shows the short link with the shared item's name and
    /// hands the close back to its container.
    /// </summary>
    public class QRCodeVMTests
    {
        /// <summary>
        /// Holds the argument of each OnModalClose call, in call order; the close test compares it
        /// with a one-element array.
        /// </summary>
        private readonly List<SendPresentationOpenNext> _closes = new();
        /// <summary>
        /// When set, the fake container throws on OnModalClose, so a later close adds nothing to
        /// _closes.
        /// </summary>
        private bool _containerFails;
        private readonly QRCodeVM _vm;

        public QRCodeVMTests()
        {
            DispatcherHelper.Initialize(true);
            var container = Fake<ISendPresentationContainer>.Create(("OnModalClose", a =>
            {
                if (_containerFails) throw new InvalidOperationException("closed twice");
                _closes.Add((SendPresentationOpenNext)a[0]);
                return Task.CompletedTask;
            }));
            // The third argument of GetMessageText is the default text, which is why the labels
            // read "QR Code" and "Close".
            var messages = Fake<IMessageService>.Create(("GetMessageText", a => (string)a[2]));
            _vm = new QRCodeVM(container.Service, messages.Service, new LogWrapper());
        }

        /// <summary>
        /// The fake answers property reads by accessor name, so "get_SendType" and "get_Link" stand
        /// for the two getters.
        /// </summary>
        private static IShareProperties Share(SendPresentationType type, string link) =>
            Fake<IShareProperties>.Create(("get_SendType", _ => type), ("get_Link", _ => link)).Service;

        [Fact]
        public void SharedLinkShowsItsShortLinkAndName()
        {
            // For a Link share the share's link becomes the name label, and the second argument
            // becomes the QR code URL.
            _vm.Init(Share(SendPresentationType.Link, "https://example.test/page"), "https://s.test/abc");

            Assert.Equal("https://s.test/abc", _vm.QRCodeURL);
            Assert.Equal("https://example.test/page", _vm.PresNameLabel);
            Assert.Equal(("QR Code", "Close"), (_vm.MainLabel, _vm.CloseLabel));

            // Other send types change the link but keep the name shown before.
            _vm.Init(Share(SendPresentationType.RemoteClm, "ignored"), "https://s.test/def");
            Assert.Equal("https://s.test/def", _vm.QRCodeURL);
            Assert.Equal("https://example.test/page", _vm.PresNameLabel);
        }

        [Fact]
        public async Task CloseAsksTheContainerForNothingNextAndSwallowsItsFailure()
        {
            // The fake container returns a completed task, so the close is recorded by the time
            // Execute returns.
            _vm.CloseCommand.Execute(null);
            Assert.Equal(new[] { SendPresentationOpenNext.Nothing }, _closes);

            _containerFails = true;
            // The container throws here, yet the awaited Close completes without an exception and
            // nothing is added to _closes.
            await _vm.Close();
            Assert.Single(_closes);
        }
    }
}
