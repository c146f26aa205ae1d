/*
 * Drives a floating call banner window that is shown while call mode is active. The constructor
 * subscribes to event aggregator events for call mode starting, call mode ending and changes to
 * the player's present state. Each of these events updates the shared state and then calls
 * UpdateVisibility. Whether the banner may appear depends on IsDisplayable: the app state must be
 * one of three allowed states and the player must not be presenting on the banner's own display. A
 * user-triggered hide blocks automatic showing until the flag is cleared. Label text comes from
 * the message service and is rebuilt when its update count or InCall changes.
 */
using MelneDor.HostApp.Applications.ViewModels.Interfaces;
using MelneDor.HostApp.Applications.Views;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.Views.Features;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Services;
using MelneDor.HostApp.Presentation.Views;
using CommonServiceLocator;
using MelneDor.HostApp.Applications.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.WinUI;
using CommunityToolkit.WinUI.UI.Controls;
using ReactiveUI;
using Splat;
using System.Linq;
using Windows.UI;
using Microsoft.UI;
using Windows.Graphics;
using Prism.Events;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using Tortenex.CrmDesktop.ValroNor.Interfaces;
using DisplayFunctions;
namespace MelneDor.HostApp.Applications.ViewModels
{
    public class CallModeVM : ViewModelBase, ICallModeVM
    {
        private bool _isShowing;
        private bool _inCall = false;
        private string _startLabel = string.Empty;
        private string _accountName = string.Empty;
        private string _endLabel = string.Empty;
        private string _buttonLabel = string.Empty;
        private string _windowLabel = string.Empty;
        private IMessageService _messageService;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Records where the player is presenting relative to the banner's display. Write it
        /// through ClmPlayerState so that each change re-checks visibility; the constructor writes
        /// the field directly to avoid that check.
        /// </summary>
        private CLM_PLAYER_STATE _clmPlayerState;

        /// <summary>
        /// USER_TRIGGERED_HIDE makes UpdateVisibility skip automatic showing. It is reset to
        /// NOT_USER_TRIGGERED on call end, StartCallModeWindow and PrepForSave4Later, and a
        /// user-triggered show replaces it.
        /// </summary>
        private VISIBILITY_USER_STATE _visibilityUserState;
        public bool IsShowing { get { return _isShowing; } set { this.RaiseAndSetIfChanged(ref _isShowing, value); } }
        public bool InCall { get { return _inCall; } set { this.RaiseAndSetIfChanged(ref _inCall, value); } }
        public string StartLabel { get { return _startLabel; } set { this.RaiseAndSetIfChanged(ref _startLabel, value); } }
        public string AccountName { get { return _accountName; } set { this.RaiseAndSetIfChanged(ref _accountName, value); } }
        public string EndLabel { get { return _endLabel; } set { this.RaiseAndSetIfChanged(ref _endLabel, value); } }
        public string ButtonLabel { get { return _buttonLabel; } set { this.RaiseAndSetIfChanged(ref _buttonLabel, value); } }
        public string WindowLabel { get { return _windowLabel; } set { this.RaiseAndSetIfChanged(ref _windowLabel, value); } }
        public ReactiveCommand<Unit, ExecResult> EndCallCommand { get; }

        /// <summary>
        /// Each service is resolved only on first access to its wrapper property below, so none of
        /// them is needed while the constructor runs.
        /// </summary>
        private Lazy<IDialogService> _dialogService = CreateLazy<IDialogService>();
        private Lazy<ICrmWindowProvider> _crmWindowProvider = CreateLazy<ICrmWindowProvider>();
        private Lazy<ICallReportService> _callReportService = CreateLazy<ICallReportService>();
        private Lazy<IAppStateProvider> _appStateProvider = CreateLazy<IAppStateProvider>();
        private Lazy<IEngageService> _engageService = CreateLazy<IEngageService>();
        private IDialogService DialogService { get { return _dialogService.Value; } }
        private ICrmWindowProvider CrmWindowProvider { get { return _crmWindowProvider.Value; } }
        private ICallReportService CallReportService { get { return _callReportService.Value; } }
        private IAppStateProvider AppStateProvider { get { return _appStateProvider.Value; } }
        private IEngageService EngageService { get { return _engageService.Value; } }
        /// <summary>
        /// The subscriptions below fire once straight away with their current value, so the labels
        /// are filled in on the main thread soon after construction, not only after the first
        /// change.
        /// </summary>
        public CallModeVM(ICallModeView view, IMessageService messageService, IEventAggregator eventAggregator) : base(view)
        {
            _clmPlayerState = CLM_PLAYER_STATE.NOT_PRESENT_MODE;
            _visibilityUserState = VISIBILITY_USER_STATE.NOT_USER_TRIGGERED;
            _messageService = messageService;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<CallModeEndedEvent>().Subscribe(OnCallModeEnded);
            _eventAggregator.GetEvent<CallModeStartedEvent>().Subscribe(OnCallModeStarted);
            _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Subscribe(OnClmPlayerPresentStateChanged);

            // Passes true so that the button always prompts, even when the call report service
            // does not report call mode as enabled.
            EndCallCommand = ReactiveCommand.CreateFromTask(() => { return EndCall(true); });
            this._messageService.WhenAnyValue(x => x.MessageUpdateCount).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                UpdateLabelText();
            });
            this.WhenAnyValue(x => x.InCall).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                UpdateStatusText();
            });
        }

        /// <summary>
        /// Returns Failure when call mode is not enabled and the check is not overridden. It
        /// returns Cancelled when the user declines or EndCallMode returns false, and Success only
        /// after the local teardown. The prompt runs on the UI dispatcher queue, and retVal is
        /// captured by the closure and read after that work is awaited.
        /// </summary>
        public async Task<ExecResult> EndCall(bool overrideCallModeCheck = false)
        {
            ExecResult retVal = ExecResult.Failure;

            if (overrideCallModeCheck == true || CallReportService.IsCallModeEnabled == true)
            {
                await DispatcherHelper.DispatcherQueue.EnqueueAsync(() =>
                {
                    return DispatcherHelper.DispatcherUtils.TryActionAsync(async () =>
                         {
                             // Set before anything else, so any exit before the final assignment
                             // reports Cancelled, not Failure.
                             retVal = ExecResult.Cancelled;
                             CrmWindowProvider.BringRootToFront();
                             // Only a Primary dialog result counts as confirmation; any other
                             // result leaves AskUser false.
                             bool AskUser = await CrmWindowProvider.ShowUserPromptWindow(new UserPromptInfo(
                                 _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_END_CALL_MODE_TITLE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "End Call"),
                                 _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_END_CALL_DIALOG, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Any media previously presented has been captured. Do you want to end this call?"),
                                 _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CANCEL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                                 _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_END_CALL_BUTTON, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "End Call"),
                                 null,
                                 null)) == ContentDialogResult.Primary;

                             if (AskUser == true)
                             {
                                 // Reuses AskUser to hold the service's result, so a false from
                                 // EndCallMode skips the teardown and keeps Cancelled.
                                 AskUser = await CallReportService.EndCallMode();
                             }

                             if (AskUser == true)
                             {
                                 // Reads the app state before OnCallModeEnded switches it to
                                 // CALL_MODE_COMPLETE. The meeting is ended only while in
                                 // ENGAGE_LIST_ENGAGE_SELECT with a status other than None.
                                 if (AppStateProvider.AppState == AppState.ENGAGE_LIST_ENGAGE_SELECT && EngageService.Status != MeetingProgressStatus.None)
                                 {
                                     EngageService.EndMeeting();
                                 }

                                 // Calls the handler directly rather than publishing the event.
                                 // This clears the user flag, records CALL_MODE_COMPLETE, sets
                                 // InCall false and re-checks visibility.
                                 OnCallModeEnded(new CallModeStatus());
                                 retVal = ExecResult.Success;
                             }

                         });
                });
            }

            return retVal;
        }

        /// <summary>
        /// Performs the same local teardown as a confirmed EndCall, with no prompt and no call to
        /// EndCallMode.
        /// </summary>
        public void StopGettingCall()
        {
            OnCallModeEnded(new CallModeStatus());
        }

        /// <summary>
        /// Runs on each MessageUpdateCount change, so the button, status and window titles follow
        /// the current message catalog.
        /// </summary>
        private void UpdateLabelText()
        {
            ButtonLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_END_BUTTON, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "End");
            UpdateStatusText();
            WindowLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_CALL_BANNER_TITLE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Call Banner");
        }

        /// <summary>
        /// Splits the call template around "{0}" so that the view can show AccountName between
        /// StartLabel and EndLabel. Example: "Call Initiated: {0}" splits into ["Call Initiated: ",
        /// ""], which gives StartLabel "Call Initiated: " and EndLabel "". A template without "{0}"
        /// gives one piece, so EndLabel becomes empty. If "{0}" appears twice, only the first two
        /// pieces are used.
        /// </summary>
        private void UpdateStatusText()
        {
            if (InCall)
            {
                var temp = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_CALL_INITIATED, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Call Initiated: {0}");
                var msgArray = temp.Split(new string[] { "{0}" }, StringSplitOptions.None);
                if (msgArray.Length > 0)
                {
                    StartLabel = msgArray[0];
                }

                // AccountName is refreshed only when the template has a placeholder; otherwise it
                // keeps its earlier value. A null ParentCall sets it to null.
                if (temp.Contains("{0}") == true)
                {
                    var callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
                    AccountName = callReportService.ParentCall?.entity_display_name__v;
                }

                if (msgArray.Length > 1)
                {
                    EndLabel = msgArray[1];
                }
                else
                {
                    EndLabel = string.Empty;
                }
            }
            else
            {
                // Outside a call, the whole text goes into StartLabel and the other two parts are
                // cleared.
                AccountName = string.Empty;
                EndLabel = string.Empty;
                StartLabel = _messageService.GetMessageText(SeltaVo.Settings.MessageCatalogConstants.MSG_CLM_INITIATING_CALL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CLM, "Initiating Call...");
            }
        }

        /// <summary>
        /// Setting InCall also rebuilds the status text through the constructor's subscription.
        /// Recording CALL_MODE makes IsDisplayable true unless the player is presenting on the same
        /// screen. A pending user hide is not cleared here.
        /// </summary>
        private void OnCallModeStarted(CallModeStatus obj)
        {
            InCall = true;
            var appStateProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppStateProvider>();
            appStateProvider.UpdateState(AppZone.CALL_MODE, AppState.CALL_MODE);
            UpdateVisibility();
        }

        /// <summary>
        /// The user flag is cleared first so that a later call starts out visible.
        /// CALL_MODE_COMPLETE is not one of the displayable states, so the UpdateVisibility call
        /// hides the banner.
        /// </summary>
        private void OnCallModeEnded(CallModeStatus obj)
        {
            _visibilityUserState = VISIBILITY_USER_STATE.NOT_USER_TRIGGERED;

            var appStateProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppStateProvider>();
            appStateProvider.UpdateState(AppZone.CALL_MODE, AppState.CALL_MODE_COMPLETE);

            InCall = false;

            UpdateVisibility();
        }

        /// <summary>
        /// Every assignment re-checks visibility, even when the value is unchanged.
        /// </summary>
        private CLM_PLAYER_STATE ClmPlayerState
        {
            get { return _clmPlayerState; }
            set
            {
                _clmPlayerState = value;
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Displayable and hidden by the user: nothing happens. Displayable otherwise: the banner
        /// is shown. Not displayable: the banner is hidden, whatever the user flag says.
        /// </summary>
        private void UpdateVisibility()
        {
            if (IsDisplayable == true)
            {
                if (_visibilityUserState == VISIBILITY_USER_STATE.USER_TRIGGERED_HIDE)
                {
                    return;
                }

                ShowCallModeWindow(false);
            }
            else
            {
                HideCallModeWindow(false);
            }
        }

        /// <summary>
        /// Example: app state CALL_MODE with PRESENT_MODE_DIFFERENT_SCREEN gives true; CALL_MODE
        /// with PRESENT_MODE_SAME_SCREEN gives false; CALL_MODE_COMPLETE always gives false.
        /// </summary>
        private bool IsDisplayable
        {
            get
            {
                var appState = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppStateProvider>();
                return (appState.AppState == AppState.ENGAGE_LIST_ENGAGE_SELECT ||
                    appState.AppState == AppState.ENGAGE_LIST_ENGAGE_COMPLETE ||
                    appState.AppState == AppState.CALL_MODE) && (ClmPlayerState != CLM_PLAYER_STATE.PRESENT_MODE_SAME_SCREEN);
            }
        }

        /// <summary>
        /// A null event is ignored. A default PresentMode maps to NOT_PRESENT_MODE. Any other mode
        /// maps to DIFFERENT_SCREEN, unless it is PRESENT_MODE and both windows resolve to the same
        /// display device, which gives SAME_SCREEN. The finally block stores the result even if a
        /// display lookup throws.
        /// </summary>
        private void OnClmPlayerPresentStateChanged(ClmPlayerWindowInfo obj)
        {
            if (obj != null)
            {
                var tempClmPlayerState = CLM_PLAYER_STATE.NOT_PRESENT_MODE;
                try
                {
                    if (obj.PresentMode != default(CLM_PLAYER_WINDOW_STATE))
                    {
                        // Starting from DIFFERENT_SCREEN means that when the displays cannot be
                        // resolved, the banner stays displayable.
                        tempClmPlayerState = CLM_PLAYER_STATE.PRESENT_MODE_DIFFERENT_SCREEN;
                        if ((obj.PresentMode == CLM_PLAYER_WINDOW_STATE.PRESENT_MODE) && (View != null))
                        {
                            var callModeWindow = View as CallModeWindow;
                            if (callModeWindow != null)
                            {
                                if (obj.WindowId != nint.Zero)
                                {
                                    var crmDisplayInfo = Display.FindFromWindowHandle(callModeWindow.WindowHandle);
                                    var endUserDisplayInfo = Display.FindFromWindowHandle(obj.WindowId);

                                    if ((crmDisplayInfo != null) && (endUserDisplayInfo != null))
                                    {
                                        // Displays are matched by the device name of the display
                                        // that holds each window handle.
                                        tempClmPlayerState = (crmDisplayInfo.DeviceName.Equals(endUserDisplayInfo.DeviceName) == true) ? CLM_PLAYER_STATE.PRESENT_MODE_SAME_SCREEN : CLM_PLAYER_STATE.PRESENT_MODE_DIFFERENT_SCREEN;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    ClmPlayerState = tempClmPlayerState;
                }
            }
        }

        /// <summary>
        /// With a synchronization context, the work is posted, waits 500 ms on the thread pool and
        /// then returns to the UI thread. Without one, it goes straight to the UI thread. In both
        /// paths a user-triggered show sets USER_TRIGGERED_SHOW and shows even when the banner is
        /// not displayable. An automatic show re-checks IsDisplayable when it runs, because state
        /// may have changed in the meantime.
        /// </summary>
        public void ShowCallModeWindow(bool isUserTriggered = false)
        {
            if (SynchronizationContext.Current != null)
            {
                SynchronizationContext.Current.Post(new SendOrPostCallback(_ =>
                {
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(500);

                        DispatcherHelper.CheckBeginInvokeOnUi(() =>
                        {
                            if (isUserTriggered == true)
                            {
                                _visibilityUserState = VISIBILITY_USER_STATE.USER_TRIGGERED_SHOW;
                            }
                            else if (!this.IsDisplayable)
                            {
                                return;
                            }

                            IsShowing = true;

                            var window = View as CallModeWindow;
                            if (window != null)
                            {
                                // Captures the calling thread's active window and restores it in
                                // finally, so that showing the banner does not leave focus on it.
                                var activeWindow = GetActiveWindow();
                                try
                                {
                                    // DataContext and ViewModel are set again on every show,
                                    // before Show is called.
                                    window.DataContext = this;
                                    window.ViewModel = this;
                                    window.Show();
                                }

                                finally
                                {
                                    if (!activeWindow.IsNull)
                                        SetActiveWindow(activeWindow);
                                }
                            }
                        });
                    });
                }), null);
            }
            else
            {
                DispatcherHelper.CheckBeginInvokeOnUi(() =>
                {
                    if (isUserTriggered == true)
                    {
                        _visibilityUserState = VISIBILITY_USER_STATE.USER_TRIGGERED_SHOW;
                    }
                    else if (!this.IsDisplayable)
                    {
                        return;
                    }

                    IsShowing = true;

                    var window = View as CallModeWindow;
                    if (window != null)
                    {
                        var activeWindow = GetActiveWindow();
                        try
                        {
                            window.DataContext = this;
                            window.ViewModel = this;
                            window.Show();
                        }
                        finally
                        {
                            if (!activeWindow.IsNull)
                                SetActiveWindow(activeWindow);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Clears any user hide and asks the view to reset its coordinates before the automatic
        /// show, so an earlier hide cannot block the banner.
        /// </summary>
        public void StartCallModeWindow()
        {
            _visibilityUserState = VISIBILITY_USER_STATE.NOT_USER_TRIGGERED;

            if (View != null)
            {
                var callModeView = View as ICallModeView;
                callModeView?.ResetCoordinates();
            }

            ShowCallModeWindow(false);
        }

        /// <summary>
        /// Clears the user flag, refreshes the status text and resets the view coordinates, without
        /// showing or hiding the window.
        /// </summary>
        public void PrepForSave4Later()
        {
            _visibilityUserState = VISIBILITY_USER_STATE.NOT_USER_TRIGGERED;
            UpdateStatusText();

            if (View != null)
            {
                var callModeView = View as ICallModeView;
                callModeView?.ResetCoordinates();
            }
        }

        /// <summary>
        /// Always hides on the UI thread, with no displayability check. A user-triggered hide
        /// records USER_TRIGGERED_HIDE, which blocks automatic shows until the flag is reset; an
        /// automatic hide leaves the flag unchanged.
        /// </summary>
        public void HideCallModeWindow(bool isUserTriggered = false)
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                if (isUserTriggered == true)
                {
                    _visibilityUserState = VISIBILITY_USER_STATE.USER_TRIGGERED_HIDE;
                }

                IsShowing = false;
                var window = View as CallModeWindow;

                if (window != null)
                {
                    window.DataContext = this;
                    window.ViewModel = this;
                    window.Hide();
                }
            });
        }

        /// <summary>
        /// Of these values, only PRESENT_MODE_SAME_SCREEN makes IsDisplayable false.
        /// </summary>
        private enum CLM_PLAYER_STATE
        {
            NOT_PRESENT_MODE,
            PRESENT_MODE_SAME_SCREEN,
            PRESENT_MODE_DIFFERENT_SCREEN,
            PRESENT_MODE_WINDOWED
        }

        private enum VISIBILITY_USER_STATE
        {
            NOT_USER_TRIGGERED,
            USER_TRIGGERED_SHOW,
            USER_TRIGGERED_HIDE
        }
    }
}
