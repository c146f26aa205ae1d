/*
 * Wraps one application window as a list item that has a live capture preview. The constructor
 * asks the Dwm wrapper whether it is enabled and passes that flag to the factory, which builds the
 * capture view model this item keeps for its lifetime. Load must run before the preview can show
 * anything: it stores the window and starts capture into the given container window using the
 * window's handle. Pause, Resume and Dispose are passed on to the capture view model.
 */
using System;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Views;
using Tortenex.CrmDesktop.ViewModels.Core;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class ApplicationWindowItemViewModel : ViewModelBase, IApplicationWindowItemViewModel, IDisposable
    {
        private ApplicationWindow _window;
        private IWindowCaptureViewModel _windowCaptureViewModel;
        private readonly IDwmWin32Wrapper _dwmWin32Wrapper;

        public ApplicationWindow Window 
        {
            get { return _window; }
            set { _window = this.RaiseAndSetIfChangedTS(ref _window, value); }
        }

        public IWindowCaptureViewModel WindowCaptureViewModel 
        {
            get { return _windowCaptureViewModel; } 
            set { _windowCaptureViewModel = this.RaiseAndSetIfChangedTS(ref _windowCaptureViewModel, value); }
        }

        public ApplicationWindowItemViewModel(IApplicationWindowItemView view, Func<bool, IWindowCaptureViewModel> windowCaptureViewModelFactory, IDwmWin32Wrapper dwmWin32Wrapper)
            : base(view)
        {
            if (windowCaptureViewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(windowCaptureViewModelFactory));
            }

            if (dwmWin32Wrapper == null)
            {
                throw new ArgumentNullException(nameof(dwmWin32Wrapper));
            }

            _dwmWin32Wrapper = dwmWin32Wrapper;

            bool enabled = _dwmWin32Wrapper.IsEnabled();
            this.WindowCaptureViewModel = windowCaptureViewModelFactory(enabled);
        }

        public void Load(nint containerWindowId, ApplicationWindow window)
        {
            this.Window = window;
            // The window must not be null, because its handle is read directly.
            this.WindowCaptureViewModel.Load(containerWindowId, window.Handle);
        }

        public void Dispose()
        {
            // Disposes the capture view model that the constructor created through the factory.
            this.WindowCaptureViewModel.Dispose();
        }

        public void Pause()
        {
            if (WindowCaptureViewModel != null)
            {
                WindowCaptureViewModel.Pause();
            }
        }

        public void Resume()
        {
            if (WindowCaptureViewModel != null)
            {
                WindowCaptureViewModel.Resume();
            }
        }
    }
}
