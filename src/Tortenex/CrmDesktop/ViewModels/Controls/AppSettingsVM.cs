/*
 * Backs a settings panel. It loads the slideshow window mode, presenter view and hardware
 * acceleration choices from the app settings provider and exposes them as bindable properties.
 * Whenever any of them changes, it writes all three back and persists them through
 * SaveSettingsAsync. Every display label is read from the message catalog or the localization
 * service by UpdateLabelText. That method runs only once InitializeMessages has been called, and
 * again each time the message service's MessageUpdateCount changes; until then the labels are
 * null. The upgrade banner flag follows the top bar's update availability and the call report
 * service's call mode.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Wrappers;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.ViewModels.Controls;

[SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Constants from a different project")]
public class AppSettingsVM : ViewModelBase,
    IAppSettingsVM
{
    private ICommand _modalClosedCommand;

    private readonly IMessageService _messageService;
    private readonly ILogWrapper _logger;
    private readonly IAppSettingsService _appSettingsService;
    private readonly ILocalizationService _localizationService;
    private readonly IMediaLibraryTopBarViewModel _topBarViewModel;
    private readonly ICallReportService _callReportService;
    private string _cancelLabel;
    private string _saveLabel;
    private string _settingsLabel;
    private string _playSlideShowLabel;
    private string _playSlideShowFullscreenLabel;
    private bool _isPlaySlideShowWindowedChecked;
    private string _playSlideShowWindowedLabel;
    private bool _useHardwareAccelerationWhenAvailable;
    private string _hardwareAccelerationLabel;
    private string _useHardwareAccelerationLabel;
    private string _presenterViewLabel;
    private string _alwaysStartPresenterViewLabel;
    private bool _alwaysStartPresenterView;

    private string _onLabel;
    private string _offLabel;
    private string _advancedLabel;
    private string _mediaLabel;
    private string _appVersionLabel;
    private string _syncLabel;
    private string _updgradeLabel;
    /// <summary>
    /// Set by the first InitializeMessages call, so later calls return early and the
    /// MessageUpdateCount subscription is made only once.
    /// </summary>
    private bool _areMessagesInitialized;
    private bool _isUpgradeBannerVisible;
    
    public AppSettingsVM(IMessageService messageService,
                         ILogWrapper logger,
                         IAppSettingsService appSettingsService, ILocalizationService localizationService,
                         IMediaLibraryTopBarViewModel topBarViewModel)
        : base()
    {
        _messageService      = messageService;
        _logger              = logger;
        _appSettingsService  = appSettingsService;
        _localizationService = localizationService;
        _topBarViewModel     = topBarViewModel;
        // Resolved from the service locator rather than from the constructor arguments, so
        // ICallReportService must be registered before this view model is built. It has to be
        // assigned before the banner subscription below, whose expression reads this field.
        _callReportService   = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();

        // The stored values are loaded before the subscriptions below, so the saves these trigger
        // write them back rather than the fields' defaults.
        IsPlaySlideShowWindowedChecked = _appSettingsService.AppSettingsProvider.IsStartSlideshowWindowed;

        AlwaysStartPresenterView = _appSettingsService.AppSettingsProvider.AlwaysStartPresenterView;

        InitHardwareAcceleration();

        // WhenAnyValue emits the current value on subscribe, so each of these three subscriptions
        // triggers a save once during construction, of the stored values loaded above.
        this.WhenAnyValue(x => x.IsPlaySlideShowWindowedChecked).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => PlaySlideChanged());
        
        // Each save writes all three settings, so a change to any one of these properties also
        // rewrites the other two with their current values.
        this.WhenAnyValue(x => x.UseHardwareAccelerationWhenAvailable).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => OnSave());
        
        this.WhenAnyValue(x => x.AlwaysStartPresenterView).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => OnSave());

        // The selector expressions reach through the private fields into the two services, so the
        // banner is recomputed from the latest pair whenever either value is reported as changed.
        this.WhenAnyValue(x => x._topBarViewModel.IsUpdateAvailable,
                          x => x._callReportService.IsCallModeEnabled).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(x =>
            {
                // The banner is visible only when an update is available and call mode is off:
                // (true, false) shows it, while (true, true) or any pair starting with false hides
                // it.
                IsUpgradeBannerVisible = x.Item1 && !x.Item2;
            });
    }
    
    /// <summary>
    /// Holds the windowed or full-screen slideshow choice; the constructor subscription reacts to
    /// each change by refreshing SelectSlideShowLabal and saving.
    /// </summary>
    public bool IsPlaySlideShowWindowedChecked
    {
        get => _isPlaySlideShowWindowedChecked;
        set => this.RaiseAndSetIfChangedTS(ref _isPlaySlideShowWindowedChecked, value);
    }

    /// <summary>
    /// The initial value comes from InitHardwareAcceleration; later changes are persisted by OnSave
    /// through the constructor subscription.
    /// </summary>
    public bool UseHardwareAccelerationWhenAvailable
    {
        get => _useHardwareAccelerationWhenAvailable;

        set => this.RaiseAndSetIfChangedTS(ref _useHardwareAccelerationWhenAvailable, value);
    }

    /// <summary>
    /// Loaded from the provider at construction; each later change is persisted by OnSave.
    /// </summary>
    public bool AlwaysStartPresenterView
    {
        get => _alwaysStartPresenterView;

        set => this.RaiseAndSetIfChangedTS(ref _alwaysStartPresenterView, value);
    }

    public IMediaLibraryTopBarViewModel MediaLibraryTopBarViewModel => _topBarViewModel;

    public string OnLabel
    {
        get => _onLabel;
        set => this.RaiseAndSetIfChangedTS(ref _onLabel, value);
    }

    public string OffLabel
    {
        get => _offLabel;
        set => this.RaiseAndSetIfChangedTS(ref _offLabel, value);
    }

    public string AdvancedLabel
    {
        get => _advancedLabel;
        set => this.RaiseAndSetIfChangedTS(ref _advancedLabel, value);
    }

    public string MediaLabel
    {
        get => _mediaLabel;
        set => this.RaiseAndSetIfChangedTS(ref _mediaLabel, value);
    }

    public string AppVersionLabel
    {
        get => _appVersionLabel;
        set => this.RaiseAndSetIfChangedTS(ref _appVersionLabel, value);
    }

    public string SyncLabel
    {
        get => _syncLabel;
        set => this.RaiseAndSetIfChangedTS(ref _syncLabel, value);
    }
    
    /// <summary>
    /// Backed by _updgradeLabel and filled from the common message category by UpdateLabelText.
    /// </summary>
    public string UpgradeLabel
    {
        get => _updgradeLabel;
        set => this.RaiseAndSetIfChangedTS(ref _updgradeLabel, value);
    }

    public string SettingsLabel
    {
        get => _settingsLabel;
        set => this.RaiseAndSetIfChangedTS(ref _settingsLabel, value);
    }

    /// <summary>
    /// Computed from the windowed flag and the two mode labels, with no change notification of its
    /// own, so PlaySlideChanged, UpdateLabelText and InitializeMessages raise it explicitly. With
    /// the flag true it returns PlaySlideShowWindowedLabel, otherwise PlaySlideShowFullscreenLabel.
    /// </summary>
    public string SelectSlideShowLabal => _isPlaySlideShowWindowedChecked ? _playSlideShowWindowedLabel : _playSlideShowFullscreenLabel;

    public string PlaySlideShowLabel
    {
        get => _playSlideShowLabel;
        set => this.RaiseAndSetIfChangedTS(ref _playSlideShowLabel, value);
    }

    public string PlaySlideShowFullscreenLabel
    {
        get => _playSlideShowFullscreenLabel;
        set => this.RaiseAndSetIfChangedTS(ref _playSlideShowFullscreenLabel, value);
    }

    public string PlaySlideShowWindowedLabel
    {
        get => _playSlideShowWindowedLabel;
        set => this.RaiseAndSetIfChangedTS(ref _playSlideShowWindowedLabel, value);
    }

    public string HardwareAccelerationLabel
    {
        get => _hardwareAccelerationLabel;
        set => this.RaiseAndSetIfChangedTS(ref _hardwareAccelerationLabel, value);
    }
    
    public string UseHardwareAccelerationLabel
    {
        get => _useHardwareAccelerationLabel;
        set => this.RaiseAndSetIfChangedTS(ref _useHardwareAccelerationLabel, value);
    }

    public string PresenterViewLabel
    {
        get => _presenterViewLabel;
        set => this.RaiseAndSetIfChangedTS(ref _presenterViewLabel, value);
    }

    public string AlwaysStartPresenterViewLabel
    {
        get => _alwaysStartPresenterViewLabel;
        set => this.RaiseAndSetIfChangedTS(ref _alwaysStartPresenterViewLabel, value);
    }

    /// <summary>
    /// Set in this class by the constructor's subscription that combines update availability and
    /// call mode.
    /// </summary>
    public bool IsUpgradeBannerVisible
    {
        get => _isUpgradeBannerVisible;
        set => this.RaiseAndSetIfChangedTS(ref _isUpgradeBannerVisible, value);
    }

    /// <summary>
    /// Raises the computed label change first, so the view shows the new mode text, and then saves
    /// all settings.
    /// </summary>
    private async Task PlaySlideChanged()
    {
        this.RaisePropertyChangedTS(nameof(SelectSlideShowLabal));
        await OnSave();
    }

    /// <summary>
    /// Sets each label from the message service by message id and category, passing an English
    /// default text as the last argument. The version and sync labels are the exception; they come
    /// from the localization service.
    /// </summary>
    private void UpdateLabelText()
    {
    	SettingsLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SETTINGS, 
            MessageCatalogConstants.MSG_CAT_CLM, "Settings");
       	
    	PlaySlideShowLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PLAY_SLIDE_SHOW, 
            MessageCatalogConstants.MSG_CAT_CLM, "Play Slide Show");
	   
	    PlaySlideShowFullscreenLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_IN_FULL_SCREEN, 
            MessageCatalogConstants.MSG_CAT_CLM, "In Full Screen");
       
        PlaySlideShowWindowedLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_IN_WINDOW, 
            MessageCatalogConstants.MSG_CAT_CLM, "In Window");

        HardwareAccelerationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_HARDWARE_ACCELERATION, 
            MessageCatalogConstants.MSG_CAT_CLM, "Hardware Acceleration");

        UseHardwareAccelerationLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_USE_HARDWARE_ACCELERATION, 
            MessageCatalogConstants.MSG_CAT_CLM, "Use hardware acceleration when available");

	    PresenterViewLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_PRESENTER_VIEW, 
            MessageCatalogConstants.MSG_CAT_CLM, "Presenter View");

        AlwaysStartPresenterViewLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ALWAYS_START_PRESENTER_VIEW, 
            MessageCatalogConstants.MSG_CAT_CLM, "Always Start Presenter View");

        // Joins the localized version word and RunTimeInfo.FormattedVersion with a single space.
        AppVersionLabel = _localizationService.GetLocalizedText(LocalizedMessageType.Version) + " " + RunTimeInfo.FormattedVersion;

        SyncLabel = _localizationService.GetLocalizedText(LocalizedMessageType.Sync);

        MediaLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_IPAD_MEDIA, 
            MessageCatalogConstants.MSG_CAT_IPAD, "Media");

        AdvancedLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ADVANCED_SETTINGS,
            MessageCatalogConstants.MSG_CAT_COMMON, "Advanced Settings");

        OffLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OFF,
            MessageCatalogConstants.MSG_CAT_COMMON, "Off");

        OnLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ON,
            MessageCatalogConstants.MSG_CAT_COMMON, "On");

        UpgradeLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_UPGRADE,
            MessageCatalogConstants.MSG_CAT_COMMON, "Upgrade");

        // Raised last because either of the two mode labels that SelectSlideShowLabal reads may
        // just have changed.
        this.RaisePropertyChangedTS(nameof(SelectSlideShowLabal));
    }

    /// <summary>
    /// Copies all three current property values into the provider, replacing HardwareAcceleration
    /// with a new HardwareAccelerationInfo each time, and then awaits SaveSettingsAsync.
    /// </summary>
    private async Task OnSave()
    {
        _appSettingsService.AppSettingsProvider.IsStartSlideshowWindowed = IsPlaySlideShowWindowedChecked;
        _appSettingsService.AppSettingsProvider.AlwaysStartPresenterView = AlwaysStartPresenterView;
        _appSettingsService.AppSettingsProvider.HardwareAcceleration = new HardwareAccelerationInfo
        {
            UseHardwareAccelerationWhenAvailable = UseHardwareAccelerationWhenAvailable
        };

        await _appSettingsService.SaveSettingsAsync();
    }

    /// <summary>
    /// Uses the stored HardwareAcceleration setting when present. When it is null, the default is
    /// the inverse of ShouldDisableGPU, so a true result from that check starts with acceleration
    /// off.
    /// </summary>
    private void InitHardwareAcceleration()
    {
        if (_appSettingsService.AppSettingsProvider.HardwareAcceleration == null)
        {
            UseHardwareAccelerationWhenAvailable = !_appSettingsService.ShouldDisableGPU();
            return;
        }

        UseHardwareAccelerationWhenAvailable = _appSettingsService.AppSettingsProvider.HardwareAcceleration.UseHardwareAccelerationWhenAvailable;
    }

    /// <summary>
    /// Can be called repeatedly, but only the first call does anything. That call fills the labels
    /// and then subscribes to MessageUpdateCount. WhenAnyValue emits the current count at once, so
    /// UpdateLabelText runs once more on the main thread scheduler, and again after each catalog
    /// update.
    /// </summary>
    public void InitializeMessages()
    {
        if (_areMessagesInitialized)
            return;
        
        UpdateLabelText();
        this.RaisePropertyChangedTS(nameof(SelectSlideShowLabal));
        
        _messageService.WhenAnyValue(x => x.MessageUpdateCount)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateLabelText());
        
        _areMessagesInitialized = true;
    }
}
