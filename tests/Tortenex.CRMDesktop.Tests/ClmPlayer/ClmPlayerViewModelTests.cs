/*
 * Each test builds a fresh Autofac container holding a real message service and a fake metadata
 * provider, and installs it as the process-wide service locator. The view models under test then
 * resolve these services while being constructed. The tests cover the no-slides label, both its
 * default and a custom text surviving message reloads and CleanUp, the content viewer's initial
 * no-slides state, and nesting of the scope that silences thumbnail selection changes.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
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
        /// <summary>
        /// The test keeps this instance so it can raise MessagesUpdated on the same service the
        /// view models get from the locator.
        /// </summary>
        private readonly MessageService _messages = new MessageService();

        public ClmPlayerViewModelTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_messages).As<IMessageService>();
            // Settings read without a signed-in user find none.
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            // xUnit creates a new class instance for each test, so every test installs its own
            // container here.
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
        public void CustomNoSlidesLabel_TakesEffectWhenSet_AlsoAfterCleanUp()
        {
            var vm = new VMNoSlidesZeroDataStateControl();

            vm.CustomPresentationEditNoSlidesLabel = "Nothing here yet";
            Assert.Equal("Nothing here yet", vm.ContentNoSlidesLabel);

            // A messages reload must not overwrite a custom label with the catalog text.
            _messages.MessagesUpdated();
            Assert.Equal("Nothing here yet", vm.ContentNoSlidesLabel);

            // After CleanUp, a newly set custom label still takes effect and still survives a
            // reload.
            vm.CleanUp();
            vm.CustomPresentationEditNoSlidesLabel = "Later";
            _messages.MessagesUpdated();
            Assert.Equal("Later", vm.ContentNoSlidesLabel);
        }

        [Fact]
        public void ContentViewer_ShowsTheNoSlidesState_ForASubPresentationWithoutSlides()
        {
            // Only the event aggregator is real; every other collaborator is null or zero. This
            // shows that building the viewer and reaching its no-slides state need none of them.
            var viewer = new VMClmContentViewer(null, 0, null, null, null, null, null, null, null, null, null,
                                                new Prism.Events.EventAggregator(), null);

            // No slide is active, so the viewer shows its no-slides item, whose control shows only in the no-slides state.
            Assert.Same(viewer.NoSlidesContent, viewer.Content);
            Assert.True(viewer.Content.IsEmptyNoSlides);
            Assert.True(viewer.Content.NoSlidesZeroDataStateVM.IsNoSlidesState);
            Assert.Equal("No Slides", viewer.Content.NoSlidesZeroDataStateVM.ContentNoSlidesLabel);
        }

        [Fact]
        public void SkipThumbnailSelectionNotification_StaysSetUntilTheOutermostScopeEnds()
        {
            // The inner scope ending must leave the flag set. The assertions therefore require
            // nesting to be counted, not cleared on each Dispose.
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
