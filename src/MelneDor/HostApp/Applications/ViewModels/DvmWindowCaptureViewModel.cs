/*
 * Draws a DWM thumbnail of one window inside a container window through IDwmWin32Wrapper. Load
 * records both handles and registers the thumbnail; it must run before any draw, because _thumbId
 * is zero until then. Both the loaded and the layout-updated commands redraw into the view's
 * drawing area unless the model is paused or disposed. A ClmPlayerLocationChangedEvent for the
 * same window re-registers the thumbnail and redraws, and Dispose unregisters it and drops the
 * event subscription.
 */
using Microsoft.UI.Composition;

using Microsoft.UI.Xaml.Media;

using Prism.Commands;
using Prism.Events;
using System.Windows.Input;
using MelneDor.HostApp.Applications.Views;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Wrappers;
using IDwmWindowCaptureView = MelneDor.HostApp.Applications.Views.IDwmWindowCaptureView;
using Windows.Foundation;
using Tortenex.CrmDesktop.ViewModels.Core;

namespace MelneDor.HostApp.Applications.ViewModels
{
    /// <summary>
    /// ViewModel used to support drawing a Thumnail of a provided HWND
    /// </summary>
    public class DvmWindowCaptureViewModel : ViewModelBase, IDvmWindowCaptureViewModel, IWindowCaptureViewModel, IDisposable
    {
        /// <summary>
        /// Thumbnail handle returned by Register; a value of -1 is treated as nothing to
        /// unregister.
        /// </summary>
        private IntPtr _thumbId;
        private IntPtr _windowId;
        private IntPtr _containerWindowId;
        private ICommand _loadedCommand;
        private ICommand _layoutUpdatedCommand;
        /// <summary>
        /// Set by Dispose; from then on every draw is skipped.
        /// </summary>
        private bool _isUnloaded;
        /// <summary>
        /// Toggled by Pause and Resume; while true, layout updates draw nothing.
        /// </summary>
        private bool _isPaused;

        private readonly IDwmWin32Wrapper _dwmWin32Wrapper;
        private readonly IEventAggregator _eventAggregator;
        
        public ICommand LoadedCommand
        {
            get => _loadedCommand;
            set => this.RaiseAndSetIfChangedTS(ref _loadedCommand, value);
        }

        public ICommand LayoutUpdatedCommand
        {
            get => _layoutUpdatedCommand;
            set => this.RaiseAndSetIfChangedTS(ref _layoutUpdatedCommand, value);
        }

        public DvmWindowCaptureViewModel(IDwmWindowCaptureView view, IDwmWin32Wrapper dwmWin32Wrapper, IEventAggregator eventAggregator) : base(view)
        {
            if (dwmWin32Wrapper == null)
            {
                throw new ArgumentNullException(nameof(dwmWin32Wrapper));
            }

            _dwmWin32Wrapper = dwmWin32Wrapper;
            _eventAggregator = eventAggregator;

            // Both commands run the same redraw, so the first draw after loading uses the view's
            // current drawing area.
            LoadedCommand = new DelegateCommand(OnLayoutUpdated);
            LayoutUpdatedCommand = new DelegateCommand(OnLayoutUpdated);
            _eventAggregator.GetEvent<ClmPlayerLocationChangedEvent>().Subscribe(ReloadThumbnail);
        }

        public void Load(IntPtr containerWindowId, IntPtr windowId)
        {
            _windowId = windowId;
            _containerWindowId = containerWindowId;
            // The handle from Register is the one that Draw, UnRegister and ReloadThumbnail later
            // use.
            _thumbId = _dwmWin32Wrapper.Register(containerWindowId, windowId);
        }

        public void Dispose()
        {
            _isUnloaded = true;

            if (_thumbId != new IntPtr(-1))
            {
                //Unregister the underlying DWM service
                _dwmWin32Wrapper.UnRegister(_thumbId);
            }

            _eventAggregator.GetEvent<ClmPlayerLocationChangedEvent>().Unsubscribe(ReloadThumbnail);
        }

        private void ReloadThumbnail(ClmPlayerWindowInfo clmPlayerWindowInfo)
        {
            // Events for other windows are ignored.
            if (clmPlayerWindowInfo.WindowId == _windowId)
            {
                // The old thumbnail is released before a new one is registered for the same pair
                // of windows, and the new one is then drawn at once.
                if (_thumbId != new IntPtr(-1))
                {
                    _dwmWin32Wrapper.UnRegister(_thumbId);
                }

                _thumbId = _dwmWin32Wrapper.Register(_containerWindowId, _windowId);
                OnLayoutUpdated();
            }
        }

        private void OnLayoutUpdated()
        {
            // Resume alone does not redraw; the next layout update or reload does.
            if (_isUnloaded || _isPaused)
                return;

            // Only views implementing IDwmWindowCaptureView supply a drawing area; any other view
            // draws nothing.
            if (View is IDwmWindowCaptureView dwmWindowCaptureView)
            {
                var drawingArea = dwmWindowCaptureView.GetDrawingArea();
                _dwmWin32Wrapper.Draw(_thumbId, drawingArea);
            }
        }

        public void Pause() => _isPaused = true;

        public void Resume() => _isPaused = false;
    }
}
