/*
 * Builds a real ApplicationWindowItemViewModel whose factory creates one DvmWindowCaptureViewModel
 * over a fake DWM wrapper and view, all sharing one EventAggregator. Each fake DWM call appends to
 * an ordered text log that the tests compare. Loading a window registers its thumbnail and a
 * layout update draws it. A player-location event for the loaded window unregisters and
 * re-registers it, and Pause or Dispose stop drawing.
 */
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.Views;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// A row of the screen-sharing window picker as the program joins it: ApplicationWindowItemViewModel over the
    /// DWM thumbnail capture (DvmWindowCaptureViewModel), with the real event aggregator; the DWM calls and the
    /// view are test doubles that record what they are asked.
    /// </summary>
    public class WindowCaptureTests
    {
        /// <summary>
        /// Ordered log of DWM calls; the handles in it are the values Register returned.
        /// </summary>
        private readonly List<string> _dwm = new List<string>();
        private readonly EventAggregator _events = new EventAggregator();
        private readonly IDwmWin32Wrapper _dwmWrapper;
        private readonly IDwmWindowCaptureView _view;

        public WindowCaptureTests()
        {
            DispatcherHelper.Initialize(true);
            // Register logs 'register target<-source' and returns the log length plus 100. The
            // first registration gives 101; one made when the log then holds three entries gives
            // 103.
            _dwmWrapper = Fake<IDwmWin32Wrapper>.Create(
                ("IsEnabled", _ => true),
                ("Register", a => { _dwm.Add($"register {a[0]}<-{a[1]}"); return (IntPtr)(_dwm.Count + 100); }),
                ("UnRegister", a => { _dwm.Add($"unregister {a[0]}"); return null; }),
                ("Draw", a => { _dwm.Add($"draw {a[0]} {((RectItem)a[1]).Width}x{((RectItem)a[1]).Height}"); return null; })).Service;
            // The view's drawing area is fixed at 320x200, which each draw should carry.
            _view = Fake<IDwmWindowCaptureView>.Create(("GetDrawingArea", _ => new RectItem { Width = 320, Height = 200 })).Service;
        }

        /// <summary>
        /// The factory asserts it is asked for a DWM-enabled capture and records what it builds.
        /// Assert.Single then shows the item's constructor made exactly one capture.
        /// </summary>
        private ApplicationWindowItemViewModel NewItem(out DvmWindowCaptureViewModel capture)
        {
            var made = new List<DvmWindowCaptureViewModel>();
            var item = new ApplicationWindowItemViewModel(
                Fake<IApplicationWindowItemView>.Create().Service,
                dwmEnabled => { Assert.True(dwmEnabled); var vm = new DvmWindowCaptureViewModel(_view, _dwmWrapper, _events); made.Add(vm); return vm; },
                _dwmWrapper);
            capture = Assert.Single(made);
            return item;
        }

        [Fact]
        public void LoadingAWindow_RegistersItsThumbnailAndDrawsIntoTheViewsArea()
        {
            var item = NewItem(out var capture);

            // Target handle 7 and source window 42: Load registers 42 into 7, getting handle 101,
            // and the layout command draws 101 at the view's size.
            item.Load((IntPtr)7, new ApplicationWindow((IntPtr)42, "Slides"));
            capture.LayoutUpdatedCommand.Execute(null);

            Assert.Equal("Slides", item.Window.Title);
            Assert.Equal(new[] { "register 7<-42", "draw 101 320x200" }, _dwm);
        }

        [Fact]
        public void PlayerWindowMoving_ReRegistersOnlyItsOwnThumbnail_AndDisposeStopsListening()
        {
            var item = NewItem(out _);
            item.Load((IntPtr)7, new ApplicationWindow((IntPtr)42, "Slides"));
            var moved = _events.GetEvent<ClmPlayerLocationChangedEvent>();

            // The event for window 99 is ignored. For window 42, thumbnail 101 is unregistered and
            // 42 registered again; the log then holds three entries, so the new handle is 103, and
            // it is drawn at once.
            moved.Publish(new ClmPlayerWindowInfo((IntPtr)99));
            moved.Publish(new ClmPlayerWindowInfo((IntPtr)42));
            Assert.Equal(new[] { "register 7<-42", "unregister 101", "register 7<-42", "draw 103 320x200" }, _dwm);

            // Dispose unregisters 103 and stops listening, so the later event adds nothing and the
            // log ends at five entries.
            item.Dispose();
            moved.Publish(new ClmPlayerWindowInfo((IntPtr)42));
            Assert.Equal("unregister 103", _dwm[^1]);
            Assert.Equal(5, _dwm.Count);
        }

        [Fact]
        public void PausedOrDisposedCapture_DoesNotDraw()
        {
            var item = NewItem(out var capture);
            item.Load((IntPtr)7, new ApplicationWindow((IntPtr)42, "Slides"));

            // Paused, a layout update draws nothing. After Resume the item is disposed, so the
            // Loaded command draws nothing either.
            item.Pause();
            capture.LayoutUpdatedCommand.Execute(null);
            item.Resume();
            item.Dispose();
            capture.LoadedCommand.Execute(null);

            Assert.DoesNotContain(_dwm, d => d.StartsWith("draw"));
        }
    }
}
