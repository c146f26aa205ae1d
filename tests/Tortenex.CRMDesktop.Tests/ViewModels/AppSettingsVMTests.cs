/*
 * Builds the settings view model around a fake settings service. Its AppSettingsProvider getter
 * returns a prepared provider with all three choices on, and its save reports success. The other
 * dependencies are empty fakes. The test checks that the view model's three properties match the
 * stored values. It also checks that building the view model leaves the stored provider unchanged.
 */
using System.Threading.Tasks;
using Autofac;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ViewModels
{
    /// <summary>
    /// The media settings pane: it shows the stored slideshow, presenter view and hardware
    /// acceleration choices and saves the full set whenever one of them changes.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AppSettingsVMTests
    {
        [Fact]
        public void Opening_the_settings_shows_and_keeps_the_stored_choices()
        {
            DispatcherHelper.Initialize(true);
            // A fake call report service is put into the locator before the view model is
            // constructed.
            Locator.Use(b => b.RegisterInstance(Fake<ICallReportService>.Create().Service));
            var stored = new AppSettingsProvider
            {
                IsStartSlideshowWindowed = true,
                AlwaysStartPresenterView = true,
                HardwareAcceleration = new HardwareAccelerationInfo { UseHardwareAccelerationWhenAvailable = true }
            };
            // "get_AppSettingsProvider" is the property's getter, so every read of the property
            // returns the same stored object.
            var service = Fake<IAppSettingsService>.Create(("get_AppSettingsProvider", _ => stored), ("SaveSettingsAsync", _ => Task.FromResult(true)));

            var vm = new AppSettingsVM(Fake<IMessageService>.Create().Service, new LogWrapper(), service.Service,
                Fake<ILocalizationService>.Create().Service, Fake<IMediaLibraryTopBarViewModel>.Create().Service);

            Assert.True(vm.IsPlaySlideShowWindowedChecked && vm.AlwaysStartPresenterView && vm.UseHardwareAccelerationWhenAvailable);
            // The stored values are still true after construction, so nothing overwrote them while
            // the view model was set up.
            Assert.True(stored.IsStartSlideshowWindowed && stored.AlwaysStartPresenterView && stored.HardwareAcceleration.UseHardwareAccelerationWhenAvailable);
        }
    }
}
