/*
 * Runs the window picker for application screen sharing and turns the user's pick into published
 * sharing events. It lazily creates one picker view model and fills it with one item view model
 * per window that may be shared. Which windows appear depends on the open player windows, the
 * static desktop-sharing flag and the meeting type. The list is rebuilt each time the picker
 * opens, and again when a player window opens, closes or changes present state, or when
 * OnActivated is called, but only while the list is loaded and the picker view is visible. The
 * flags _isWindowOpen, _windowLoaded and _isIgnoreActivation coordinate these paths, and Dispose
 * removes the three event subscriptions made in the constructor.
 */
#region Using Directives

using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.MeetingSettings;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Interfaces;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.ViewModels;
using MelneDor.HostApp.Applications.Views;

#endregion

namespace MelneDor.HostApp.Applications.Controllers
{
    /// <summary>
    /// Holds at most one picker view model at a time; once the picker reports it has closed, that
    /// view model is dropped, so the next Show builds a fresh one.
    /// </summary>
    public class AppScreenSharingController :
        IAppScreenSharingController, IDisposable
    {
        #region Constructor
        /// <summary>
        /// Checks nine of the ten dependencies for null and throws ArgumentNullException naming the
        /// first one missing; after that, the fields are only assigned.
        /// </summary>
        public AppScreenSharingController(ILogWrapper logger,
                                      Func<IAppScreenSharingViewModel> appScreenSharingViewModelFunc,
                                      Func<IApplicationWindowItemViewModel> applicationWindowItemViewModelFunc,
                                      IWin32Wrapper win32Wrapper,
                                      IEventAggregator eventAggregator,
                                      ILocalizationService localizationService,
                                      IMessageService messageService,
                                      SessionContextProvider sessionContextProvider,
                                      IGetTortenexMeetingType getMeetingType,
                                      IClmPlayerWindowManager clmPlayerWindowManager)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (appScreenSharingViewModelFunc == null)
            {
                throw new ArgumentNullException(nameof(appScreenSharingViewModelFunc));
            }

            if (applicationWindowItemViewModelFunc == null)
            {
                throw new ArgumentNullException(nameof(applicationWindowItemViewModelFunc));
            }

            if (win32Wrapper == null)
            {
                throw new ArgumentNullException(nameof(win32Wrapper));
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            if (localizationService == null)
            {
                throw new ArgumentNullException(nameof(localizationService));
            }

            if (messageService == null)
            {
                throw new ArgumentNullException(nameof(messageService));
            }

            if (sessionContextProvider == null)
            {
                throw new ArgumentNullException(nameof(sessionContextProvider));
            }

            if (getMeetingType == null)
            {
                throw new ArgumentNullException(nameof(getMeetingType));
            }

            _logger = logger;
            _appScreenSharingViewModelFunc = appScreenSharingViewModelFunc;
            _applicationWindowItemViewModelFunc = applicationWindowItemViewModelFunc;
            _win32Wrapper = win32Wrapper;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
            _messageService = messageService;
            _SessionContextProvider = sessionContextProvider;
            _getMeetingType = getMeetingType;
            _clmPlayerWindowManager = clmPlayerWindowManager;
            _isIgnoreActivation = false;
            // All three player events lead to OnActivated, so opening, closing or switching a
            // player into present mode refreshes a visible, loaded picker list.
            _eventAggregator.GetEvent<ClmPlayerOpenedEvent>().Subscribe(OnClmPlayerOpened);
            _eventAggregator.GetEvent<ClmPlayerClosedEvent>().Subscribe(OnClmPlayerClosed);
            _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Subscribe(OnClmPlayerPresentStateChanged);
        }
        #endregion

        #region IAppScreenSharingController
        /// <summary>
        /// Does nothing when no picker view model exists, for example before the first Show or
        /// after the picker has closed.
        /// </summary>
        public void Close()
        {
            _appScreenSharingViewModel?.Close();
        }

        /// <summary>
        /// Returns false when there is no picker; otherwise it returns whatever the view model
        /// reports.
        /// </summary>
        public bool BringToFront()
        {
            return _appScreenSharingViewModel?.BringToFront() ?? false;
        }

        /// <summary>
        /// On the first call, or the first call after the picker closed, builds the view model and
        /// wires its commands. Each call reloads with clearPreviousSelection set to true, so the
        /// list is always rebuilt and no earlier selection is kept.
        /// </summary>
        public async Task Show(bool startMeetingWorkflow, bool joinMeetingWorkflow)
        {
            //Lazy and singleton init for application windows view
            if (_appScreenSharingViewModel == null)
            {
                _appScreenSharingViewModel = _appScreenSharingViewModelFunc();
                if (_appScreenSharingViewModel == null)
                {
                    _logger.Error("ScreenSharingViewMode is NULL from _screenSharingViewModelFunc", false);
                    // If the factory yields no view model, the picker is not shown and
                    // _isWindowOpen stays false.
                    return;
                }

                _appScreenSharingViewModel.StartSharingCommand = new RelayCommand(ExecuteStartScreenSharing);
                // ClosedCommand sets the view model to null through DisposeApplicationWindows,
                // which is why the null check above runs on every Show.
                _appScreenSharingViewModel.ClosedCommand = new RelayCommand(DisposeApplicationWindows);
            }

            _logger.Info("Screen sharing window is being opened.");

            //Open Application Sharing View
            _appScreenSharingViewModel.Show();
            await ReloadApplicationWindows(true);
            // Set only after loading finishes, so Dispose closes the picker only for a Show that
            // ran to completion.
            _isWindowOpen = true;
        }

        public void Dispose()
        {
            _logger.Info("MediaLibraryService being disposed.");

            // Closes the picker only if Show completed and the picker has not reported closing
            // since.
            if (_isWindowOpen)
            {
                _appScreenSharingViewModel?.Close();
            }

            if(_clmPlayerWindowManager != null)
            {
                _clmPlayerWindowManager.Dispose();
            }

            _eventAggregator.GetEvent<ClmPlayerOpenedEvent>().Unsubscribe(OnClmPlayerOpened);
            _eventAggregator.GetEvent<ClmPlayerClosedEvent>().Unsubscribe(OnClmPlayerClosed);
            _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Unsubscribe(OnClmPlayerPresentStateChanged);
        }

        /// <summary>
        /// Starts a share for a window chosen without the picker. It records the window and its
        /// present state, then publishes the same two events as ExecuteStartScreenSharing, in the
        /// same order, so the current share is told to stop before the new window is announced.
        /// </summary>
        public void StartNewShare(nint windowId, CLM_PLAYER_WINDOW_STATE initialShareStatePresentMode, bool isShareSoundEnabled = false, bool isOptimizeVideoEnabled = false)
        {
            _sharedClmPlayerWindowInfo = new ClmPlayerWindowInfo(windowId, initialShareStatePresentMode);
            _eventAggregator.GetEvent<ZoomSharingStartedEvent>()
                .Publish(new ZoomSharingStartedArguments(windowId));
            _eventAggregator.GetEvent<WindowSelectedForScreenSharingEvent>()
                .Publish(new WindowSelectedForScreenSharing(windowId, isShareSoundEnabled, isOptimizeVideoEnabled));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Bound to the picker's StartSharingCommand; returns at once when nothing is selected.
        /// </summary>
        private void ExecuteStartScreenSharing()
        {
            if (_appScreenSharingViewModel.SelectedApplicationWindow == null)
            {
                return;
            }

            _logger.Info($"Application is selected for screen sharing! Title:{_appScreenSharingViewModel.SelectedApplicationWindow.Window.Title} WindowId: {_appScreenSharingViewModel.SelectedApplicationWindow.Window.Handle}");
            try
            {
                var selectedWindowHandle =
                    _appScreenSharingViewModel.SelectedApplicationWindow.Window.Handle;
                // The player window manager's answer for this handle is stored with it, so
                // GetSharedWindowId can later return the handle of the window being shared.
                var clmPlayerWindowState = _clmPlayerWindowManager.IsClmPlayerWindowInPresentMode(selectedWindowHandle);
                _sharedClmPlayerWindowInfo = new ClmPlayerWindowInfo(selectedWindowHandle, clmPlayerWindowState);

                //notify zoom to stop current share
                _eventAggregator.GetEvent<ZoomSharingStartedEvent>()
                    .Publish(new ZoomSharingStartedArguments(selectedWindowHandle));

                // While the events are published and the picker is hidden, any OnActivated call
                // made on this thread returns without reloading. The finally block clears the flag
                // even if a subscriber throws.
                _isIgnoreActivation = true;
                _eventAggregator.GetEvent<WindowSelectedForScreenSharingEvent>()
                    .Publish(new WindowSelectedForScreenSharing(selectedWindowHandle, _appScreenSharingViewModel.IsShareSoundEnabled, _appScreenSharingViewModel.IsOptimizeVideoEnabled));
                _appScreenSharingViewModel.Hide();
                // With the flag cleared, later activations skip reloading until the next Show
                // loads the list again.
                _windowLoaded = false;
            }
            finally
            {
                _isIgnoreActivation = false;
            }
        }

        /// <summary>
        /// Clears the loaded flag first, so activations that arrive during the load do not start a
        /// second reload on top of it.
        /// </summary>
        private async Task ReloadApplicationWindows(bool clearPreviousSelection = false)
        {
            _windowLoaded = false;
            await ShowDesktop(clearPreviousSelection).ConfigureAwait(false);
        }

        /// <summary>
        /// Only forwards to LoadApplicationWindows with the same selection flag.
        /// </summary>
        private async Task ShowDesktop(bool clearPreviousSelection = false)
        {
            await LoadApplicationWindows(clearPreviousSelection);
        }

        /// <summary>
        /// Builds the candidate list and rebuilds the picker items only if the set of window
        /// handles changed. Example: with player windows {A} open and enumerated windows {A, B, C},
        /// the list is [A] when desktop sharing is disabled and the meeting is neither an event nor
        /// a webinar; otherwise it is [A, B, C], with player windows first.
        /// </summary>
        private async Task LoadApplicationWindows(bool clearPreviousSelection = false)
        {
            _logger.Info("Application window items are being loaded.");
            await DispatcherHelper
                .CheckBeginInvokeOnUiAsync(() => _appScreenSharingViewModel.ShowSpinnerProgress());
            await Task.Delay(50);
            // The picker can close during the delay above, which sets the view model to null, so
            // loading stops here.
            if (_appScreenSharingViewModel == null)
            {
                return;
            }

            //Get current application windows
            IApplicationWindowItemViewModel currentSelection = clearPreviousSelection ? null : _appScreenSharingViewModel.SelectedApplicationWindow;
            var presentationWindowIds =  _clmPlayerWindowManager.GetAllOpenedClmPlayerWindows();
            var newApplicationWindows = _win32Wrapper.GetApplicationWindows(presentationWindowIds);
            if (presentationWindowIds != null && presentationWindowIds.Any())
            {
                List<ApplicationWindow> appWindows = new List<ApplicationWindow>();
                IEnumerable<ApplicationWindow> presentationWindows =
                    newApplicationWindows.Where(w => presentationWindowIds.Contains(w.Handle));
                appWindows.AddRange(presentationWindows);
                // Don't all sharing desktop or applications in sharing type with admin disable (wnsharingmode is 0)
                if (!ControllerUtil.IsSharingDesktopDisabled  || IsEventMeeting()) 
                {
                    IEnumerable<ApplicationWindow> nonPresentationWindows = newApplicationWindows.Where(w => !presentationWindowIds.Contains(w.Handle));
                    appWindows.AddRange(nonPresentationWindows);
                }
                newApplicationWindows = appWindows;
            }
            else
            {
                // only demo app not open and desktop sharing is disabled. In this case, don't share any app. Remove all apps from the list
                // For event meetings, admins can share both apps and desktops. So, don't clear the application in that case.
                if(ControllerUtil.IsSharingDesktopDisabled && !IsEventMeeting())
                {
                    // With no player window open, desktop sharing disabled and an ordinary
                    // meeting, the list is emptied and the picker shows nothing to share.
                    newApplicationWindows.Clear();
                }
            }

            // are there any changes
            bool hasChange = true;
            // Compares handle sets in both directions; Except works on sets, so order and
            // duplicates do not count. Example: old {1, 2} and new {2, 1} give no change; old {1,
            // 2} and new {1, 2, 3} leave {3} in diff2, so the list is rebuilt. A cleared selection
            // always forces a rebuild.
            if (!clearPreviousSelection)
            {
                List<nint> handles1 = newApplicationWindows.Select(t => t.Handle).ToList();
                List<nint> handles2 = _appScreenSharingViewModel.ApplicationWindows
                    .Where(t => t.Window != null).Select(t => t.Window.Handle).ToList();

                var diff = handles2.Except(handles1);
                var diff2 = handles1.Except(handles2);
                hasChange = diff.Any() || diff2.Any();
            }
            if (hasChange)
            {
                //Dispose previous application window list
                CleanApplicationWindows();


                if (newApplicationWindows.Any())
                {
                    //Load windows
                    var loadTasks = new List<Task<Task>>();
                    // Read once and passed to every item's Load, so every item uses the same
                    // picker window id.
                    var windowId = _appScreenSharingViewModel.WindowId;
                    foreach (var window in newApplicationWindows)
                    {
                        var applicationWindowItemViewModel = _applicationWindowItemViewModelFunc();
                        // Items are added before they are loaded, so the list keeps the
                        // enumeration order whatever order the loads finish in.
                        _appScreenSharingViewModel.ApplicationWindows.Add(applicationWindowItemViewModel);

                        // The tasks are created cold and started together. Unwrap makes WhenAll
                        // wait for each inner async lambda, including its UI dispatch, and not
                        // just for the outer task that ends at its first await.
                        loadTasks.Add(new Task<Task>(async () =>
                        {
                            await DispatcherHelper.CheckBeginInvokeOnUiAsync(() =>
                            {
                                applicationWindowItemViewModel.Load(windowId, window);
                            });
                        }));
                    }

                    loadTasks.ForEach(task => task.Start());
                    await Task.WhenAll(loadTasks.Select(task => task.Unwrap()));
                    await Task.Delay(50);
                }

                // Checked again because the picker may have closed while the items were loading.
                if (_appScreenSharingViewModel == null)
                {
                    return;
                }

                _appScreenSharingViewModel.RefreshSelectedWindow(currentSelection);
            }

            // Null-conditional because the view model may be gone by now; the spinner shown at the
            // start is hidden on every path that reaches here.
            await DispatcherHelper
                .CheckBeginInvokeOnUiAsync(() => _appScreenSharingViewModel?.HideSpinnerProgress());

            // Only now can activations trigger a reload.
            _windowLoaded = true;
        }

        /// <summary>
        /// Event and webinar meetings bypass the desktop-sharing restriction when the list is
        /// filtered.
        /// </summary>
        private bool IsEventMeeting()
        {
            return _getMeetingType.IsEventType || _getMeetingType.IsWebinarType;
        }

        /// <summary>
        /// Runs when the picker reports it has closed. After this, BringToFront and the two setting
        /// getters return false and Close does nothing, until Show creates a new view model.
        /// </summary>
        private void DisposeApplicationWindows()
        {
            _logger.Info("Application window items are being disposed.");

            CleanApplicationWindows();

            _appScreenSharingViewModel = null;

            _isWindowOpen = false;

            _windowLoaded = false;
        }

        /// <summary>
        /// Disposes every item before clearing the collection; it needs a non-null view model, and
        /// both callers reach it only while the picker exists.
        /// </summary>
        private void CleanApplicationWindows()
        {
            foreach (var window in _appScreenSharingViewModel.ApplicationWindows)
            {
                window.Dispose();
            }
            _appScreenSharingViewModel.ApplicationWindows.Clear();
        }

        /// <summary>
        /// Reloads only when no share start is in progress, the list has finished loading, the
        /// picker exists, and the view resolved from the service locator is visible. The reload
        /// keeps the current selection and is started without waiting for it to finish.
        /// </summary>
        public void OnActivated()
        {
            
            if(!_isIgnoreActivation)
            {
                if (_windowLoaded)
                {
                    if (_appScreenSharingViewModel != null)
                    {
                        IAppScreenSharingView view = ServiceLocator.Current.GetInstance<IAppScreenSharingView>();
                        if (view != null)
                        {
                            if (view.GetVisible)
                            {
                                ReloadApplicationWindows(false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The three player event handlers ignore the window info they receive and reuse the
        /// activation check.
        /// </summary>
        private void OnClmPlayerClosed(ClmPlayerWindowInfo obj)
        {
            OnActivated();
        }

        private void OnClmPlayerOpened(ClmPlayerWindowInfo obj)
        {
            OnActivated();
        }

        private void OnClmPlayerPresentStateChanged(ClmPlayerWindowInfo obj)
        {
            OnActivated();
        }

        public bool GetIsShareSoundEnabled()
        {
            //For better safety, also check if _appScreenSharingViewModel is null.
            //Since GetIsShareSoundEnabled could be inovked when no share app on going.
            return _appScreenSharingViewModel?.IsShareSoundEnabled ?? false;
        }


        public bool GetIsOptimizeVideoEnabled()
        {
            //For better safety, also check if _appScreenSharingViewModel is null.
            //Since GetOptimizeVideoEnabled could be inovked when no share app on going.
            return _appScreenSharingViewModel?.IsOptimizeVideoEnabled ?? false;
        }

        /// <summary>
        /// Returns the handle recorded by the most recent StartNewShare or
        /// ExecuteStartScreenSharing call.
        /// </summary>
        public nint GetSharedWindowId()
        {
            return _sharedClmPlayerWindowInfo.WindowId;
        }
        #endregion Private Methods

        #region Private Fields

        private readonly ILogWrapper _logger;
        private readonly Func<IAppScreenSharingViewModel> _appScreenSharingViewModelFunc;
        private readonly Func<IApplicationWindowItemViewModel> _applicationWindowItemViewModelFunc;
        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IMessageService _messageService;
        private readonly SessionContextProvider _SessionContextProvider;
        /// <summary>
        /// Null before the first Show and again after the picker closes; most methods test for this
        /// before using it.
        /// </summary>
        private IAppScreenSharingViewModel _appScreenSharingViewModel;
        /// <summary>
        /// True from the end of a completed Show until the picker reports it has closed.
        /// </summary>
        private bool _isWindowOpen;
        /// <summary>
        /// True only between a finished load and the next reload, share start or close; it gates
        /// reloads driven by activation.
        /// </summary>
        private bool _windowLoaded;
        private IGetTortenexMeetingType _getMeetingType;
        private readonly IClmPlayerWindowManager _clmPlayerWindowManager;
        /// <summary>
        /// Set only while ExecuteStartScreenSharing publishes its events and hides the picker.
        /// </summary>
        private bool _isIgnoreActivation;
        /// <summary>
        /// Replaced on every share start, whether it comes from the picker or from StartNewShare.
        /// </summary>
        private ClmPlayerWindowInfo? _sharedClmPlayerWindowInfo;

        #endregion Private Fields
    }

    /// <summary>
    /// Holds a process-wide setting read on every list load; it starts as true, so desktop and
    /// other non-player windows are hidden in ordinary meetings until something sets it to false.
    /// </summary>
    public static class ControllerUtil
    {
        public static bool IsSharingDesktopDisabled { get; set; } = true;

    }

}
