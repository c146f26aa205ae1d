/*
 * Holds the view models behind a host application's remote-meeting screens and prompts. SortData
 * and NavigationModeOption are simple holders, and NavigationModeOption raises change
 * notifications for its Title and IsVisible. The two modal view models end by calling FinishModal
 * with a positive result; the sign-in modal first either records a "not now" choice or starts the
 * Outlook integration sign-in, getting its services from the global ServiceLocator.
 * RemoteMeetingViewModel turns meeting outcomes into spinner, error-banner and lost-network events
 * on the Prism event aggregator, or a dialog, and in some app states hands errors to the remote
 * meeting service instead. ScreenshotWindowCaptureViewModel takes one window bitmap on Load and
 * clears it on Dispose.
 */
using System;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.Views;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.ViewModels;

/// <summary>
/// Carries a sort key and a direction; both stay settable after construction.
/// </summary>
public class SortData
{
    public string SortBy { get; set; }

    public bool Descending { get; set; }

    public SortData(string sortBy, bool descending)
    {
        SortBy = sortBy;
        Descending = descending;
    }
}

/// <summary>
/// Pairs a display title with a NavigationPaneViewModes value; Mode is set only by the constructor.
/// </summary>
public class NavigationModeOption : BindableBaseThreadSafe
{
    private string _title;

    public string Title
    {
        get {
            return _title;
        }
        set {
            _title = value;
            // Raised on every assignment, even when the value is unchanged, unlike the
            // RaiseAndSetIfChanged setters further down.
            RaisePropertyChanged("Title");
        }
    }
    private bool _isVisible = true;

    public bool IsVisible
    {
        get {
            return _isVisible;
        }
        set {
            _isVisible = value;
            RaisePropertyChanged("IsVisible");
        }
    }

    public NavigationPaneViewModes Mode { get; private set; }

    /// <summary>
    /// Assigns through the property setters, so change notifications fire during construction;
    /// isVisible defaults to true, matching the field initializer.
    /// </summary>
    public NavigationModeOption(string title, NavigationPaneViewModes mode, bool isVisible = true)
    {
        Mode = mode;
        Title = title;
        IsVisible = isVisible;
    }
}

public class MSResponseModalVM : ModalVM
{
    [Reactive]
        public string Title
    {
        get {
            return field;
        }
        set {
            this.RaiseAndSetIfChanged(ref field, value);
        }
    }
    [Reactive]
        public string Body
    {
        get {
            return field;
        }
        set {
            this.RaiseAndSetIfChanged(ref field, value);
        }
    }

    public MSResponseModalVM()
    {
        OkCommand = new RelayCommand(CloseModal);
    }

    private void CloseModal()
    {
        // FinishModal returns a disposable, and the empty using block disposes it at once, which
        // completes the modal with a Positive result.
        using (FinishModal(ExecResult.Positive)) { }
    }

    public RelayCommand OkCommand { get; }
}

public class MSSignInModalVM : ModalVM
{
    [Reactive]
        public string Title
    {
        get {
            return field;
        }
        set {
            this.RaiseAndSetIfChanged(ref field, value);
        }
    }
    public string LaterLabel { get; set; }

    public string SignInLabel { get; set; }

    [Reactive]
        public string Body
    {
        get {
            return field;
        }
        set {
            this.RaiseAndSetIfChanged(ref field, value);
        }
    }
    public RelayCommand LaterCommand { get; }
    public RelayCommand SignInCommand { get; }

    public MSSignInModalVM()
    {
        LaterCommand = new RelayCommand(CloseModal);
        SignInCommand = new RelayCommand(SignIn);
        // Labels are read once here; LaterLabel and SignInLabel are plain auto-properties, so
        // later assignments raise no change notification.
        LoadLabelMessages();
    }

    private void LoadLabelMessages()
    {
        // The third argument is the fallback text supplied for each label.
        LaterLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_LATER, MessageCatalogConstants.MSG_CAT_COMMON, "Later");
        SignInLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SCHEDULER_SIGN_IN, MessageCatalogConstants.MSG_CAT_COMMON, "Sign In");
    }

    private void CloseModal()
    {
        var microsoftAuthProvider = ServiceLocator.Current.GetInstance<IMSAuthProvider>();
       	// Both buttons finish the modal with Positive, so the result alone does not tell a caller
       	// whether the user chose Later or Sign In; only this path sets the not-now flag.
       	microsoftAuthProvider.SetNotNow(true);
        using (FinishModal(ExecResult.Positive)) { }
    }

    private void SignIn()
    {
        var sessionContext = ServiceLocator.Current.GetInstance<SessionContextProvider>();
        var msIntegrationAuthService = ServiceLocator.Current.GetInstance<IMSIntegrationAuthService>();
        // The launch call's result is neither awaited nor checked, so the modal closes as soon as
        // the call returns, not when sign-in completes.
        msIntegrationAuthService.LaunchMSIntegrationServiceAuthAsync(sessionContext.AuthContext.MSAuthServerUrl, MSIntegrationProduct.OUTLOOK);
        using (FinishModal(ExecResult.Positive)) { }
    }
}

public class RemoteMeetingViewModel : ViewModelBase, IRemoteMeetingViewModel
{
    /// <summary>
    /// Chooses between the join-failure and start-failure text in ShowErrorMessage, so callers set
    /// it before reporting an error.
    /// </summary>
    public bool IsJoin { get; set; }
    private readonly ILocalizationService _localizationService;
    private readonly IEventAggregator _eventAggregator;
    private readonly IDialogService _dialogService;
    private readonly IHpcrService _hpcrService;
    private readonly ICrmDesktopRemoteSignatureService _crmDesktopApp;
    private readonly IAppStateProvider _appStateProvider;
    public RemoteMeetingViewModel(IRemoteMeetingView view, ILocalizationService localizationService, IEventAggregator eventAggregator, IDialogService dialogService, IHpcrService hpcrService, ICrmDesktopRemoteSignatureService crmDesktopApp, IAppStateProvider appStateProvider)
        : base(view)
    {
        // Only these two dependencies are null-checked; the other services are stored as given.
        if (localizationService == null)
        {
            throw new ArgumentNullException("localizationService");
        }

        if (eventAggregator == null)
        {
            throw new ArgumentNullException("eventAggregator");
        }

        _localizationService = localizationService;
        _eventAggregator = eventAggregator;
        _dialogService = dialogService;
        _hpcrService = hpcrService;
        _crmDesktopApp = crmDesktopApp;
        _appStateProvider = appStateProvider;
    }

    public void ShowConnectingSpinner()
    {
        // Show and hide are separate SpinnerEvent payloads, so every ShowConnectingSpinner call
        // needs a matching HideConnectingSpinner.
        _eventAggregator.GetEvent<SpinnerEvent>().Publish(SpinnerEventModel.CreateShow());
    }

    public void HideConnectingSpinner()
    {
        _eventAggregator.GetEvent<SpinnerEvent>().Publish(SpinnerEventModel.CreateHide());
    }

    public void ShowErrorMessage(string MeetingStartFailText)
    {
        var message = IsJoin ? _localizationService.GetLocalizedText(LocalizedMessageType.JoinRemoteMeetingFail)
                             : _localizationService.GetLocalizedText(LocalizedMessageType.StartRemoteMeetingFail);

        // Example: with IsJoin true and the text "Room not found", the message becomes the
        // localized join-failure text followed by " - Room not found"; null or empty text leaves
        // the base message alone.
        if (!string.IsNullOrEmpty(MeetingStartFailText))
        {
            message += " - " + MeetingStartFailText;
        }

        // Outside the email popout window and the SeltaVo module, the error is always shown
        // as an in-app banner. Inside those two states, it is shown only for a multiple-meeting or
        // "not found" failure; any other failure goes to the remote meeting service as a
        // MEETING_ERROR status.
        if ((_appStateProvider.AppState != AppState.EmailPopoutWindow && _appStateProvider.AppState != AppState.SeltaVoModule) || ShoudShowErrorMessage(MeetingStartFailText))
        {
            _eventAggregator.GetEvent<ErrorMessageEvent>().Publish(ErrorMessageEventModel.CreateShow(message));
            return;
        }

        // The service is resolved from the global locator at call time; the status carries both
        // the combined message and the raw failure text, with an empty fourth argument.
        var remoteMeetingServiceAPI = ServiceLocator.Current.GetInstance<SeltaVo.Service.RemoteMeeing.IRemoteMeetingServiceAPI>();    
        remoteMeetingServiceAPI.OnMeetingStatusChangedEvent(DataModelsShared.RemoteMeeting.MeetingStatus.MEETING_ERROR, message, MeetingStartFailText, string.Empty);
    }

    private bool ShoudShowErrorMessage(string meetingStartFailText)
    {
        // True when the text equals the localized MultipleMeetingOpened text exactly, or contains
        // "not found" in any letter case; a null text returns false unless the localized text is
        // also null.
        if(_localizationService.GetLocalizedText(LocalizedMessageType.MultipleMeetingOpened) == meetingStartFailText || (meetingStartFailText != null && meetingStartFailText.Contains("not found", StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        return false;
    }

    public void ShowLostNetworkMessage()
    {
        // The event carries no payload; subscribers decide how to present the lost connection.
        _eventAggregator.GetEvent<LostNetworkEvent>().Publish();
    }

    public void ShowSharingDisabledMessage()
    {
        // The prompt is built from three localized texts for the sharing-disabled message, its
        // title and the OK label.
        _dialogService.ShowDialogAsync(new UserPromptInfo(_localizationService.GetLocalizedText(LocalizedMessageType.SharingIsDisabled), _localizationService.GetLocalizedText(LocalizedMessageType.SharingIsDisabledDialogTitle), _localizationService.GetLocalizedText(LocalizedMessageType.OK)));
    }

    public void CleanErrorMessage()
    {
        // Clears only the banner published through ErrorMessageEvent; errors sent to the remote
        // meeting service are not affected.
        _eventAggregator.GetEvent<ErrorMessageEvent>().Publish(ErrorMessageEventModel.CreateHide());
    }
}

/// <summary>
/// Presents a single still image of a window rather than a live capture, which is why Pause and
/// Resume have nothing to do.
/// </summary>
public class ScreenshotWindowCaptureViewModel : ViewModelBase, IWindowCaptureViewModel
{
    private Microsoft.UI.Xaml.Media.Imaging.BitmapSource _screenShotImage;

    public Microsoft.UI.Xaml.Media.Imaging.BitmapSource ScreenShotImage
    {
        get
        {
            return _screenShotImage;
        }

        set
        {
            // Notifies only when the reference changes, with the property name passed explicitly.
            this.RaiseAndSetIfChangedTS(ref _screenShotImage, value, "ScreenShotImage");
        }
    }

    private readonly IWin32Wrapper _win32Wrapper;

    public ScreenshotWindowCaptureViewModel(IScreenshotWindowCaptureView view, IWin32Wrapper win32Wrapper)
        : base(view)
    {
        if (win32Wrapper == null)
        {
            throw new ArgumentNullException("win32Wrapper");
        }

        _win32Wrapper = win32Wrapper;
    }

    public void Load(IntPtr containerWindowId, IntPtr windowId)
    {
        // Only windowId is captured; containerWindowId is not used.
        ScreenShotImage = _win32Wrapper.PrintWindow(windowId);
    }

    public void Dispose()
    {
        // Dropping the bitmap reference raises a change notification, so a bound view clears its
        // image as well.
        ScreenShotImage = null;
    }

    public void Pause()
    {
    }

    public void Resume()
    {
    }
}
