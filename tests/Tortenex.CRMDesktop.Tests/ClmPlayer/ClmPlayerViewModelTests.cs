using Autofac;
using Autofac.Extras.CommonServiceLocator;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ClmPlayer
{
    /// <summary>
    /// The CLM player's empty-slides label, with the program's own message service taken from the service
    /// locator, and the scope that keeps thumbnail selection changes quiet.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ClmPlayerViewModelTests
    {
        private readonly MessageService _messages = new MessageService();

        public ClmPlayerViewModelTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_messages).As<IMessageService>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);
        }

        [Fact]
        public void NoSlidesLabel_IsTheCatalogDefaultBeforeMessagesLoad()
        {
            var vm = new VMNoSlidesZeroDataStateControl();

            Assert.Equal("No Slides", vm.ContentNoSlidesLabel);
        }

        [Fact]
        public void CustomNoSlidesLabel_TakesEffectAtTheNextMessageUpdate_AndNotAfterCleanUp()
        {
            var vm = new VMNoSlidesZeroDataStateControl();

            vm.CustomPresentationEditNoSlidesLabel = "Nothing here yet";
            Assert.Equal("No Slides", vm.ContentNoSlidesLabel);

            _messages.MessagesUpdated();
            Assert.Equal("Nothing here yet", vm.ContentNoSlidesLabel);

            vm.CleanUp();
            vm.CustomPresentationEditNoSlidesLabel = "Later";
            _messages.MessagesUpdated();
            Assert.Equal("Nothing here yet", vm.ContentNoSlidesLabel);
        }

        [Fact]
        public void SkipThumbnailSelectionNotification_StaysSetUntilTheOutermostScopeEnds()
        {
            Assert.False(SkipThumbnailSelectionChangedNotification.isSet());

            using (new SkipThumbnailSelectionChangedNotification())
            {
                using (new SkipThumbnailSelectionChangedNotification())
                {
                    Assert.True(SkipThumbnailSelectionChangedNotification.isSet());
                }

                Assert.True(SkipThumbnailSelectionChangedNotification.isSet());
            }

            Assert.False(SkipThumbnailSelectionChangedNotification.isSet());
        }
    }
}
