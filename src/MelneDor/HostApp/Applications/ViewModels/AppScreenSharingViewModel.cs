/*
 * Drives the window-picker dialog for screen sharing. It holds the list of capturable application
 * windows, the current selection, the sound and video options and a busy flag, and passes show,
 * hide and bring-to-front requests on to its view. Show marks the dialog as shown before calling
 * BringToFront, which acts only while that mark is set; Hide and Close both clear the mark and the
 * selection. IsNoAppWindow depends on the busy flag and the list, so each setter that replaces
 * either of them raises a change for it. RefreshSelectedWindow picks a selection again after the
 * list is rebuilt, matching by window title.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.HostApp.Applications.Views;
using MelneDor.HostApp.Presentation.Views;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class AppScreenSharingViewModel : ViewModelBase, IAppScreenSharingViewModel
    {
        private IMessageService _messageService;
        private ObservableCollection<IApplicationWindowItemViewModel> _applicationWindows;
        private IApplicationWindowItemViewModel _selectedApplicationWindow;
        private ICommand _startSharingCommand;
        private ICommand _loadedCommand;
        private ICommand _closedCommand;
        private bool _isSpinning;

        private string _windowHeader;
        private string _noAppWindowText;
        private string _shareSoundMessage;
        private string _optimizeVideoLabelMessage;

        private bool _isShareSoundEnabled;
        private bool _isOptimizeVideoEnabled;
        private bool _isShown;

        public ObservableCollection<IApplicationWindowItemViewModel> ApplicationWindows
        {
            get
            {
                // The collection is created on first read, so bindings and IsNoAppWindow never see
                // null; if the setter stores null, the next read creates a new empty collection.
                if (_applicationWindows == null)
                {
                    _applicationWindows = new ObservableCollection<IApplicationWindowItemViewModel>();
                }

                return _applicationWindows;
            }
            set
            {
                _applicationWindows = this.RaiseAndSetIfChangedTS(ref _applicationWindows, value);
                // IsNoAppWindow is computed from this list, so its binding is told to read it
                // again.
                this.RaisePropertyChanged(nameof(IsNoAppWindow));
            }
        }

        public IApplicationWindowItemViewModel SelectedApplicationWindow
        {
            get { return _selectedApplicationWindow; }
            set
            {
                _selectedApplicationWindow = this.RaiseAndSetIfChangedTS(ref _selectedApplicationWindow, value);
                this.RaisePropertyChanged(nameof(IsNoAppWindow));
            }
        }
        public bool IsShareSoundEnabled
        {
            get => _isShareSoundEnabled;
            set => _isShareSoundEnabled = this.RaiseAndSetIfChangedTS(ref _isShareSoundEnabled, value);
        }

        public bool IsOptimizeVideoEnabled
        {
            get => _isOptimizeVideoEnabled;
            set
            {
                _isOptimizeVideoEnabled = this.RaiseAndSetIfChangedTS(ref _isOptimizeVideoEnabled, value);
                // Turning video optimization on also turns sound sharing on, while turning it off
                // leaves sound as it was. Example: with sound off, toggling video on gives both
                // on; toggling video off again keeps sound on.
                if (IsOptimizeVideoEnabled)
                {
                    if (!IsShareSoundEnabled)
                    {
                        IsShareSoundEnabled = true;
                    }
                }
            }
        }

        public bool IsSpinning
        {
            get
            {
                return _isSpinning;
            }

            set
            {
                _isSpinning = this.RaiseAndSetIfChangedTS(ref _isSpinning, value);
                this.RaisePropertyChanged(nameof(IsNoAppWindow));
            }
        }
        public ICommand StartSharingCommand
        {
            get => _startSharingCommand;
            set => _startSharingCommand = this.RaiseAndSetIfChangedTS(ref _startSharingCommand, value);
        }
        public ICommand LoadedCommand
        {
            get { return _loadedCommand; }
            set { _loadedCommand = this.RaiseAndSetIfChangedTS(ref _loadedCommand, value); }
        }
        public ICommand ClosedCommand
        {
            get { return _closedCommand; }
            set { _closedCommand = this.RaiseAndSetIfChangedTS(ref _closedCommand, value); }
        }

        /// <summary>
        /// Each read returns a new command that flips the matching flag.
        /// </summary>
        public ICommand ShareSoundEnabledToggle => new RelayCommand(toggleShareSoundsetting);
        public ICommand OptimizeVideoEnabledToggle => new RelayCommand(toggleOptimizeVideoEnabled);

        public nint WindowId
        {
            //During initialization the view may not exist, so make sure if a null
            //view exists. returning default of 0.
            get
            {
                // Any view other than an AppScreenSharingWindow also yields zero.
                if (base.View is AppScreenSharingWindow view)
                {
                    return view.WindowId;
                }

                return IntPtr.Zero;
            }
        }

        public string WindowTitle
        {
            get { return Universal.AppTitle; }
        }

        public string WindowHeader
        {
            get 
            {
                // The catalog text is fetched on first read, and again whenever the stored header
                // is null or empty; the last argument is the fallback text.
                if (string.IsNullOrEmpty(_windowHeader))
                {
                    _windowHeader = _messageService.GetMessageText("SELECT_WINDOW_TO_SHARE", MessageCatalogConstants.MSG_CAT_CLM, "Select a window or an application that you want to share");
                }

                return _windowHeader;
            }
            set 
            {
                _windowHeader = this.RaiseAndSetIfChangedTS(ref _windowHeader, value);
            }
        }
        public string ShareSoundLabel => _shareSoundMessage ?? (_shareSoundMessage = _messageService.GetMessageText("HOST_SHARE_SOUND", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Share Sound"));
        public string OptimizeVideoLabel => _optimizeVideoLabelMessage ?? (_optimizeVideoLabelMessage = _messageService.GetMessageText("HOST_OPTIMIZE_VIDEO", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Optimize for Video Clip"));

        public string NoAppWindowText
        {
            get 
            {
                if (_noAppWindowText == null)
                {
                    _noAppWindowText = _messageService.GetMessageText("NO_WINDOWS_AVAILABLE", MessageCatalogConstants.MSG_CAT_CLM, "No windows available");
                }
                
                return _noAppWindowText;
            }
        }

        public bool IsNoAppWindow 
        {
            // True only when no load is running and the list is empty, so the no-windows message
            // stays hidden while the spinner shows.
            get { return !IsSpinning && !ApplicationWindows.Any();  }
        } 

        public AppScreenSharingViewModel(IAppScreenSharingView view, IMessageService messageService)
            : base(view)
        {
            _messageService = messageService;
            view.SetDataContext(this);
        }

        public void Show()
        {
            // Set before BringToFront, which does nothing unless the dialog is marked as shown.
            _isShown = true;

            IAppScreenSharingView view = base.View as IAppScreenSharingView;

            if (view != null)
            {
                view.Show();
            }

            BringToFront();
        }

        public void Hide()
        {
            HideWindows();
        }

        private void HideWindows()
        {
            _isShown = false;

            IAppScreenSharingView view = base.View as IAppScreenSharingView;

            if (view != null)
            {
                view.HideWindow();
            }

            // Clearing the selection means the dialog has no chosen window until
            // RefreshSelectedWindow picks one.
            SelectedApplicationWindow = null;
        }

        public void Close()
        {
            HideWindows();
        }

        public bool BringToFront()
        {
            bool bringToFront = false;

            // Returns true whenever the dialog is marked as shown, even if the view is not an
            // IAppScreenSharingView and nothing was raised.
            if (_isShown)
            {
                IAppScreenSharingView view = base.View as IAppScreenSharingView;

                if (view != null)
                {
                    view.BringToFront();
                }

                bringToFront = true;
            }

            return bringToFront;
        }

        public void ShowSpinnerProgress() 
        {
            IsSpinning = true;
        }

        public void HideSpinnerProgress() 
        {
            IsSpinning = false;
        }

        public void HideApplicationsWindow()
        {
            AppScreenSharingWindow view = base.View as AppScreenSharingWindow;

            if (view != null)
            {
                view.hideDesktopWindows();
            }

            // Pauses every item's capture preview while the desktop windows are hidden.
            foreach (var appWindow in ApplicationWindows)
            {
                appWindow.Pause();
            }
        }

        public void ShowApplicationsWindow()
        {
            AppScreenSharingWindow view = base.View as AppScreenSharingWindow;

            if (view != null)
            {
                view.showDesktopWindows();
            }
        }

        public void RefreshSelectedWindow(IApplicationWindowItemViewModel selectedWindow)
        {
            if (this.ApplicationWindows == null)
                return;

            // If any item has lost its window, the current selection is left as it is.
            bool anyClosedApps = this.ApplicationWindows.Any(t => t.Window == null);

            if (!anyClosedApps) 
            {
                if (selectedWindow != null) 
                {
                    // The match is by title, so a rebuilt list yields its new item for the same
                    // window. Example: the prior selection is titled Notes and the new list holds
                    // an item titled Notes, so that item is selected; with no such title the first
                    // item is selected, or null when the list is empty.
                    selectedWindow = this.ApplicationWindows.FirstOrDefault(s => s.Window?.Title == selectedWindow.Window?.Title);
                }

                if (selectedWindow == null)
                {
                    this.SelectedApplicationWindow = this.ApplicationWindows.FirstOrDefault();
                }
                else
                {
                    this.SelectedApplicationWindow = selectedWindow;
                }
            }
        }

        private void toggleShareSoundsetting()
        {
            IsShareSoundEnabled = !IsShareSoundEnabled;
        }

        private void toggleOptimizeVideoEnabled()
        {
            IsOptimizeVideoEnabled = !IsOptimizeVideoEnabled;
        }
    }
}
