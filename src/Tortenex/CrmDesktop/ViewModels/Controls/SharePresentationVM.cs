/*
 * Builds the view model behind a share dialog that turns one or more selected items
 * (presentations, a remote CLM session, or a plain link) into shareable short links and offers
 * share buttons for them. Init drives the flow: it starts a 30-second timeout, fills the header
 * labels, generates the link or links, sets up message templates and ISI/PI footers, and then
 * builds the ordered button list. Each button runs through ShareToApp, which records a sent
 * message before the app action runs and closes the dialog through the container. Failures are
 * logged, shown as errors or prompts, and end in an OnModalClose call that tells the container
 * what to open next. State such as the current links, the closed flag and the dialog flags is
 * shared across the timer thread, background tasks and the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Wrappers.Interfaces;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Tortenex.CrmDesktop.ViewModels.Models;

namespace Tortenex.CrmDesktop.ViewModels.Controls;

/// <summary>
/// Implements IServerError so the constructor can register this instance as the data service's
/// error handler.
/// </summary>
public class SharePresentationVM : BindableBaseThreadSafe, ISharePresentationVM, IServerError
{
    private ISendPresentationContainer _container;
    private IMessageService _messageService;
    private ILogWrapper _logger;
    private ISendPresentationDataService _sendPresDataService;
    private IUserObjectService _userObjectService;
    private IFileSystemService _fileService;
    private IClipboardWrapper _clipboardWrapper;

    /// <summary>
    /// Selected items in selection order. Multi-select results are matched to this list by index,
    /// and HandleErrors removes failed items from it, so it can shrink during Init.
    /// </summary>
    private List<IShareProperties> _presProps;
    private Account _account;
    private bool _isSpinnerVisible;
    /// <summary>
    /// Link used by every single-link share action. It is also set when a multi-select run ends
    /// with exactly one result.
    /// </summary>
    private ShortLinkResult _shortLinkInfo;
    /// <summary>
    /// Multi-select results in the same order as _presProps. It stays null for single-item shares.
    /// </summary>
    private List<ShortLinkResult> _shortLinkInfos;
    /// <summary>
    /// One-shot timeout timer that is created and torn down by StartTimeout.
    /// </summary>
    private System.Timers.Timer _timeoutTimer;
    /// <summary>
    /// Set by OnClose. Init, GenerateShortLink and the timeout handler check it after waiting, so
    /// work that finishes after the dialog has closed is dropped.
    /// </summary>
    private bool _isClosed;
    /// <summary>
    /// Reentrancy guard for ShareToApp. While a sent message is being created and uploaded, a
    /// second button press returns at once.
    /// </summary>
    private bool _isSentMessageGenerating;
    /// <summary>
    /// Called with true before link generation starts and with false once it finishes, whatever the
    /// result.
    /// </summary>
    private Action<bool> _onGenerateShortLink;
    private ObservableCollection<SharingAppInfo> _shareApps = new ObservableCollection<SharingAppInfo>();
    private ILineWorksLinkShare _lineWorksAppShare;

    private const string COPY_LINK_IMAGE_PATH = "ms-appx:///CRMDesktopResources/Images/copy_link.png";
    private const string COPIED_LINK_IMAGE_PATH = "ms-appx:///CRMDesktopResources/Images/copied_check.png";
    private const string QR_CODE_IMAGE_PATH = "ms-appx:///CRMDesktopResources/Images/SendPresentation/QR_Code.png";
    private const string WHATSAPP_IMAGE_PATH = "ms-appx:///CRMDesktopResources/Images/SendPresentation/WhatsApp.png";
    private const string LINE_WORKS_IMAGE_PATH = "ms-appx:///CRMDesktopResources/Images/SendPresentation/LINE_WORKS.png";
    private const string SHARE_LINK_HEADER_IMAGE_PATH = "ms-appx:///CRMDesktopResources/Logos/MicrosoftTeams.png";
    private const string AE_IMAGE_PATH = "ms-appx:///CRMDesktopResources/Logos/VaultLogo.ico";
    private const string WHATSAPP_LABEL = "WhatsApp";
    private const string LINE_WORKS_LABEL = "LINE WORKS";

    private string _presThumb;
    private string _shareLinkLogoPath;
    private string _presNameLabel;
    private string _mainLabel;
    private string _cancelLabel;
    private IWhatsAppLinkShare _whatsAppShare;
    private IApprovedEmailComposer _approvedEmailShare;
    private IMessageTemplatesDataService _messageTemplatesDataService;
    private bool _isShareLink;
    private IMessageTemplatesControlVM _messageTemplatesVM;
    private string _sendViaLabel;
    private bool _isMessageTemplatesEnabled;
    private bool _isRemoteClmJoinInfoEnabled;
    private string _remoteClmJoinInfoLabel;
    private string _remoteClmJoinUrlKeyLabel;
    private string _remoteClmJoinUrlValueLabel;
    private string _remoteClmJoinIdKeyLabel;
    private string _remoteClmJoinIdValueLabel;

    /// <summary>
    /// The dialog flags are stored as longs so Interlocked can read and write them atomically from
    /// the timer thread and the UI thread.
    /// </summary>
    private const long InterlockedTrue  = 1;
    private const long InterlockedFalse = 0;
    private long _isShowingError;
    private long _isShowingPrompt;

    private readonly IHpcrService _callAppCommunicationService;

    /// <summary>
    /// Only the container, message service, logger, file service and callback come from the caller;
    /// the constructor resolves every other dependency from the service locator.
    /// </summary>
    public SharePresentationVM(ISendPresentationContainer container, IMessageService messageService, ILogWrapper logger, IFileSystemService fileService, Action<bool> onGenerateShortLink)
    {
        _container = container;
        _messageService = messageService;
        _logger = logger;
        _fileService = fileService;
        _userObjectService = ServiceLocator.Current.GetInstance<IUserObjectService>();
        _onGenerateShortLink = onGenerateShortLink;
        _clipboardWrapper = ServiceLocator.Current.GetInstance<IClipboardWrapper>();
        _whatsAppShare = ServiceLocator.Current.GetInstance<IWhatsAppLinkShare>();
        _lineWorksAppShare = ServiceLocator.Current.GetInstance<ILineWorksLinkShare>();
        _approvedEmailShare = ServiceLocator.Current.GetInstance<IApprovedEmailComposer>();
        _callAppCommunicationService = ServiceLocator.Current.GetInstance<IHpcrService>();
        _sendPresDataService = ServiceLocator.Current.GetInstance<ISendPresentationDataService>();
        // Registers this instance so the data service can report server errors back to it.
        _sendPresDataService.SetErrorHandler(this);

        SendViaLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_SEND_VIA, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "Send via");

        CancelCommand = new RelayCommand(() => { OnCancel(); });
    }

    /// <summary>
    /// Drops the template view model, which notifies any binding, and lets the data service release
    /// its own state.
    /// </summary>
    public void CleanUp()
    {
        MessageTemplatesVM = null;
        _sendPresDataService?.CleanUp();
    }

    public ICommand CancelCommand { get; }

    public string PresThumb
    {
        get { return _presThumb; }
        set { SetProperty(ref _presThumb, value); }
    }

    public ShortLinkResult ShortLinkInfo
    {
        get { return _shortLinkInfo; }
    }


    public string ShareLinkLogoPath  
    {
        get { return _shareLinkLogoPath; }
        set { SetProperty(ref _shareLinkLogoPath, value); }
    }

    /// <summary>
    /// The thumbnail is always drawn at a fixed 54 by 40 size.
    /// </summary>
    public int PresThumbWidth => 54;

    public int PresThumbHeight => 40;

    public string PresNameLabel
    {
        get { return _presNameLabel; }
        set { SetProperty(ref _presNameLabel, value); }
    }

    public string MainLabel
    {
        get { return _mainLabel; }
        set { SetProperty(ref _mainLabel, value); }
    }

    public string CancelLabel
    {
        get { return _cancelLabel; }
        set { SetProperty(ref _cancelLabel, value); }
    }

    public bool IsSpinnerVisible
    {
        get { return _isSpinnerVisible; }
        private set { SetProperty(ref _isSpinnerVisible, value); }
    }

    public bool IsShareLink
    {
        get { return _isShareLink; }
        set { SetProperty(ref _isShareLink, value); }
    }

    /// <summary>
    /// Stays null until a short link result exists, so bindings show nothing before generation
    /// succeeds.
    /// </summary>
    public string ShareableLink => _shortLinkInfo?.ShareableLink;

    public ObservableCollection<SharingAppInfo> SharingApps
    {
        get { return _shareApps; }
    }

    public bool IsRemoteClmJoinInfoEnabled
    {
        get { return _isRemoteClmJoinInfoEnabled; }
        set { SetProperty(ref _isRemoteClmJoinInfoEnabled, value); }
    }

    public string RemoteClmJoinInfoLabel
    {
        get { return _remoteClmJoinInfoLabel; }
        set { SetProperty(ref _remoteClmJoinInfoLabel, value); }
    }

    public string RemoteClmJoinUrlKeyLabel
    {
        get { return _remoteClmJoinUrlKeyLabel; }
        set { SetProperty(ref _remoteClmJoinUrlKeyLabel, value); }
    }

    public string RemoteClmJoinUrlValueLabel
    {
        get { return _remoteClmJoinUrlValueLabel; }
        set { SetProperty(ref _remoteClmJoinUrlValueLabel, value); }
    }

    public string RemoteClmJoinIdKeyLabel
    {
        get { return _remoteClmJoinIdKeyLabel; }
        set { SetProperty(ref _remoteClmJoinIdKeyLabel, value); }
    }

    /// <summary>
    /// The flag is read by ShowServerTimeoutError on the timer thread to avoid stacking a timeout
    /// error on top of a dialog that is already open.
    /// </summary>
    private bool IsShowingError
    {
        get => (InterlockedFalse != Interlocked.Read(ref _isShowingError));
        set => Interlocked.Exchange(ref _isShowingError, value ? InterlockedTrue : InterlockedFalse);
    }

    private bool IsShowingPrompt
    {
        get => (InterlockedFalse != Interlocked.Read(ref _isShowingPrompt));
        set => Interlocked.Exchange(ref _isShowingPrompt, value ? InterlockedTrue : InterlockedFalse);
    }

    public string RemoteClmJoinIdValueLabel
    {
        get { return _remoteClmJoinIdValueLabel; }
        set { SetProperty(ref _remoteClmJoinIdValueLabel, value); }
    }

    /// <summary>
    /// This is null when the list is null or empty. Methods that read FirstPresProps.SendType
    /// directly need Init to have been called with at least one item.
    /// </summary>
    private IShareProperties FirstPresProps => _presProps?.FirstOrDefault();
    

    /// <summary>
    /// Init can run more than once on the same instance; the remote CLM Retry prompt calls it
    /// again. Exceptions are logged and not rethrown, so callers always get a completed task.
    /// </summary>
    public async Task Init(List<IShareProperties> presProps, Account account = null)
    {
        try
        {
            // All per-run state is reset first, so a retry does not reuse the links, the closed
            // flag or the template service from an earlier run.
            IsDelayedClosing = false;
            _shortLinkInfo = null;
            _shortLinkInfos = null;
            _isClosed = false;
            _messageTemplatesDataService = null;

            _presProps = presProps;
            _account = account;
            IsRemoteClmJoinInfoEnabled = false;

            IsCancelled=false;
            try
            {
                // If generation takes longer than 30000 ms (30 seconds), OnTimeoutTimer cancels
                // the pending work and closes the dialog with an error.
                StartTimeout(ref _timeoutTimer, true, OnTimeoutTimer, 30000);
                IsSpinnerVisible = true;
                if (FirstPresProps != null)
                {
                    CancelLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

                    // The header is filled before the slow link request, so labels show while the
                    // spinner runs.
                    UpdateShareHeader();
                  
                    await GenerateShortLink();

                    // The dialog may have been closed while the link request was running. In that
                    // case the templates and footers are skipped.
                    if (!_isClosed)
                    {
                        // Must run before the footer check below, because SetSelectedIsiPiFooter
                        // reads the chosen template through MessageTemplatesVM.
                        InitMessageTemplates();

                        if (!IsShareLink)
                        {
                            // Every link must resolve an ISI/PI footer, with the "any messages
                            // exist" allowance on. The first link that fails closes the dialog
                            // with Error and ends Init.
                            if (_shortLinkInfos != null && _shortLinkInfos.Count > 0)
                            {
                                foreach (var shortLinkInfo in _shortLinkInfos)
                                {
                                    if (!SetSelectedIsiPiFooter(shortLinkInfo, true))
                                    {
                                        await _container.OnModalClose(SendPresentationOpenNext.Error);
                                        return;
                                    }
                                }
                            }
                            else if (_shortLinkInfo != null)
                            {
                                if (!SetSelectedIsiPiFooter(_shortLinkInfo, true))
                                {
                                    await _container.OnModalClose(SendPresentationOpenNext.Error);
                                    return;
                                }
                            }
                        }
                    }

                    // The buttons are built even if link generation failed. Their actions check
                    // the link state again inside ShareToApp.
                    InitSharingApps();

                    // Remote CLM dialogs relabel Cancel as Close, because OnCancel then goes on to
                    // the join-info or session view and does not simply abort.
                    switch (FirstPresProps.SendType)
                    {
                        case SendPresentationType.RemoteClm:
                        case SendPresentationType.RemoteClmInviteOnly:
                            CancelLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");
                            break;
                    }
                }
            }
            finally
            {
                // The timer is always stopped here, even when Init returns early or throws.
                StartTimeout(ref _timeoutTimer, false, OnTimeoutTimer, 0);
                // The spinner is hidden only if some link result was stored. After a failure it
                // stays visible, which the remote CLM retry path relies on.
                if (ShortLinkInfo != null || _shortLinkInfos != null)
                {
                    IsSpinnerVisible = false;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Sets the title, name, thumbnail and remote CLM labels from the send type. HandleErrors calls
    /// it again after failed items are removed, so the name reflects the new count.
    /// </summary>
    private void UpdateShareHeader()
    {
        if (FirstPresProps == null)
        {
            return;
        }

        switch (FirstPresProps.SendType)
        {
            case SendPresentationType.Presentation:
                IsShareLink = false;
                MainLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SHARE, MessageCatalogConstants.MSG_CAT_COMMON, "Share");
                // With 3 items the label is the formatted "3 media items selected". With 1 item it
                // is the presentation name.
                PresNameLabel = _presProps.Count > 1 ? string.Format(_messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGE_MEDIA_ITEMS_SELECTED,MessageCatalogConstants.MSG_CAT_CLM, "{0} media items selected"), _presProps.Count) : FirstPresProps.Presentation.Name;
                PresThumb = FirstPresProps.ThumbnailPath;
                break;
            case SendPresentationType.RemoteClm:
            case SendPresentationType.RemoteClmInviteOnly:
                IsShareLink = false;
                MainLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_SHARE_MODAL_REMOTE_CLM_HEADER_TITLE, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "Invite Attendee");
                // Remote CLM shows the account name as the subtitle, or an empty string when Init
                // got no account.
                PresNameLabel = _account?.FormattedName ?? "";
                PresThumb = FirstPresProps.ThumbnailPath;
                IsRemoteClmJoinInfoEnabled = true;
                RemoteClmJoinInfoLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_SHARE_MODAL_REMOTE_CLM_SECTION_TITLE, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "Joining Info");
                RemoteClmJoinUrlKeyLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_URL, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "URL");
                RemoteClmJoinIdKeyLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_ID, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "ID");
                break;
            case SendPresentationType.Link:
                IsShareLink = true;

                MainLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_REMOTE_MEETING_MS_TEAMS_MEETING_INVITE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Microsoft Teams Meeting Invite");

                PresNameLabel = FirstPresProps.Link;

                ShareLinkLogoPath = SHARE_LINK_HEADER_IMAGE_PATH;
                break;
        }
    }

    /// <summary>
    /// Templates are offered only for a single item that has a link. The template service is built
    /// from that link's IsiPi data service, so it cannot exist before GenerateShortLink.
    /// </summary>
    private void InitMessageTemplates()
    {
        if(_presProps.Count==1 && ShortLinkInfo != null)
        {
            _messageTemplatesDataService = new MessageTemplatesDataService(
                FirstPresProps, 
                new MessageTemplatesDataBaseService(
                    ServiceLocator.Current.GetInstance<IDataBaseService>(),
                    ServiceLocator.Current.GetInstance<IMetadataProvider>(),
                    ServiceLocator.Current.GetInstance<SessionContextProvider>()), 
                ShortLinkInfo.IsiPiDataService, 
                ServiceLocator.Current.GetInstance<IMetadataProvider>()
            );

            // Remote CLM types never get templates, even when the template service is enabled.
            if (_messageTemplatesDataService.IsEnabled && FirstPresProps.SendType!=SendPresentationType.RemoteClm && FirstPresProps.SendType != SendPresentationType.RemoteClmInviteOnly && (!IsApprovedEmailShareEnabled || _presProps.Count <= 1))
            {
                IsMessageTemplatesEnabled = true;
                MessageTemplatesVM = new MessageTemplatesControlVM(_messageService);
                MessageTemplatesVM.Init(_messageTemplatesDataService);
            }
            else
            {
                IsMessageTemplatesEnabled = false;
            }
        }
        else
        {
            IsMessageTemplatesEnabled = false;
        }

        // Refreshes the Copy label, which depends on whether the template service is enabled. It
        // only affects a CopyURL entry that is already in SharingApps.
        UpdateCopyLinkButton(false);
    }

    /// <summary>
    /// True for a link share when the call service can send the invite email. Otherwise it is true
    /// only for Presentation shares that the data service accepts for all selected presentations.
    /// </summary>
    private bool IsApprovedEmailShareEnabled
    {
        get
        {
            var isTeamsAEShareAvailable = IsShareLink && _callAppCommunicationService.CanSendMSTeamInviteEmail();

            if (!isTeamsAEShareAvailable)
            {
                return FirstPresProps.SendType == SendPresentationType.Presentation && 
                       _sendPresDataService.IsApprovedEmailShareAvailable(_presProps.Select(x => x.Presentation));
            }

            return true;
        }
    }


    /// <summary>
    /// Orders the share buttons. The service list comes first, with Copy Link and then QR Code
    /// moved to the end. Approved email, when enabled, goes first. For example, [WhatsApp,
    /// CopyURL, LINEWORKS] becomes [WhatsApp, LINEWORKS, CopyURL, QRCode].
    /// </summary>
    private void InitSharingApps()
    {
        // The list is copied so it can be reordered without changing the data service's sequence.
        var apps = _sendPresDataService.GetSharingApps().ToList();

        // Moves the first match of an app to the end; an absent app is left alone.
        void MoveApp(EngageLinkApps app)
        {
            int appIndex = apps.FindIndex(x => x == app);
            if (appIndex >= 0)
            {
                apps.RemoveAt(appIndex);
                apps.Add(app);
            }
        }

        // QR Code is offered only together with Copy Link, because both rely on the same shareable
        // link.
        if (apps.Contains(EngageLinkApps.CopyURL) && !apps.Contains(EngageLinkApps.QRCode))
        {
            apps.Add(EngageLinkApps.QRCode);
        }

        MoveApp(EngageLinkApps.CopyURL);

        MoveApp(EngageLinkApps.QRCode);

        // With approved email enabled and two items, [WhatsApp, ApprovedEmail, CopyURL, QRCode]
        // becomes just [ApprovedEmail]. With one item the entry moves to the front, giving
        // [ApprovedEmail, WhatsApp, CopyURL, QRCode]. When it is not enabled, the entry is
        // dropped.
        int aeShareIndex = apps.FindIndex(x => x == EngageLinkApps.ApprovedEmail);
        if (aeShareIndex >= 0)
        {
            if (IsApprovedEmailShareEnabled)
            {
                if (_presProps.Count > 1)
                {
                    apps.Clear();
                }
                else
                {
                    apps.RemoveAt(aeShareIndex);
                }

                apps.Insert(0, EngageLinkApps.ApprovedEmail);
            }
            else
            {
                apps.RemoveAt(aeShareIndex);
            }
        }

        // SharingApps is bound to the view, so it is rebuilt on the UI thread. Clearing it first
        // stops a retry from adding duplicate buttons.
        DispatcherHelper.CheckBeginInvokeOnUi(() =>
        {
            SharingApps.Clear();

            foreach (EngageLinkApps app in apps)
            {
                // App types with no case in GetSharingAppsInfo return null and get no button.
                var sharingAppsInfo = GetSharingAppsInfo(app);
                if (sharingAppsInfo != null)
                {
                    SharingApps.Add(sharingAppsInfo);
                }
            }
        });
    }

    /// <summary>
    /// Maps an app type to its label, icon and spinner-wrapped command. Any other type yields null.
    /// </summary>
    private SharingAppInfo GetSharingAppsInfo(EngageLinkApps engageLinkApp)
    {
        SharingAppInfo sharingAppInfo = null;

        switch (engageLinkApp)
        {
            case EngageLinkApps.ApprovedEmail:
                sharingAppInfo = new SharingAppInfo 
                { 
                    DisplayLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_APPROVEDEMAIL_EMAIL, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Email"), 
                    ImagePath = AE_IMAGE_PATH, 
                    AppType = engageLinkApp 
                };
                // Email, Copy Link and QR Code hide their icon while the spinner runs; the chat
                // apps keep their icon visible beside the spinner.
                sharingAppInfo.Command = CreateCommandWithSpinner(OnSendEmail, sharingAppInfo, true);
                break;
            case EngageLinkApps.CopyURL:
                sharingAppInfo = new SharingAppInfo 
                { 
                    DisplayLabel = GetCopyLinkLabel(), 
                    ImagePath = COPY_LINK_IMAGE_PATH, 
                    AppType = EngageLinkApps.CopyURL 
                };
                sharingAppInfo.Command = CreateCommandWithSpinner(OnCopyLink, sharingAppInfo, true);
                break;
            case EngageLinkApps.QRCode:
                sharingAppInfo = new SharingAppInfo 
                { 
                    DisplayLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_REMOTE_MEETING_QR_CODE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "QR Code"), 
                    ImagePath = QR_CODE_IMAGE_PATH, 
                    AppType = EngageLinkApps.QRCode 
                };

                sharingAppInfo.Command = CreateCommandWithSpinner(OnQRCode, sharingAppInfo, true);
                break;
            case EngageLinkApps.WhatsApp:
                sharingAppInfo = new SharingAppInfo 
                { 
                    DisplayLabel = WHATSAPP_LABEL, 
                    ImagePath = WHATSAPP_IMAGE_PATH, 
                    AppType = engageLinkApp 
                };
                sharingAppInfo.Command = CreateCommandWithSpinner(OnWhatsApp, sharingAppInfo);
                break;
            case EngageLinkApps.LINEWORKS:
                sharingAppInfo = new SharingAppInfo 
                { 
                    DisplayLabel = LINE_WORKS_LABEL, 
                    ImagePath = LINE_WORKS_IMAGE_PATH, 
                    AppType = engageLinkApp 
                };
                sharingAppInfo.Command = CreateCommandWithSpinner(OnLineWorks, sharingAppInfo);
                break;
        }

        return sharingAppInfo;
    }

    /// <summary>
    /// Wraps an action so the button shows a spinner while it runs, and clears it again even if the
    /// action throws.
    /// </summary>
    private RelayCommand CreateCommandWithSpinner(Func<Task> execute, SharingAppInfo appInfo, bool isButtonIconHiddenDuringSpinner = false)
    {
        return new RelayCommand(async () =>
            {
                // The icon path is captured before it is blanked, so it can be restored
                // afterwards.
                var appImagePath = appInfo.ImagePath;
                if (isButtonIconHiddenDuringSpinner)
                {
                    appInfo.ImagePath = string.Empty;
                }
                appInfo.IsSpinnerVisible = true;
                try
                {
                    await execute();
                }
                finally
                {
                    appInfo.IsSpinnerVisible = false;
                    // The icon is restored only if it is still blank. An action that sets its own
                    // icon keeps it, as CopyToClipboard does when it sets the copied-check image.
                    if (string.IsNullOrWhiteSpace(appInfo.ImagePath))
                    {
                        appInfo.ImagePath = appImagePath;
                    }
                }
            }
        );
    }

    /// <summary>
    /// Switches the Copy Link button between its normal state and the "Copied!" state, and also
    /// clears its spinner.
    /// </summary>
    private void UpdateCopyLinkButton(bool isCopied)
    {
        SharingAppInfo sharingAppInfo = SharingApps.FirstOrDefault((SharingAppInfo x) => x.AppType == EngageLinkApps.CopyURL);
        if (sharingAppInfo != null)
        {
            sharingAppInfo.IsSpinnerVisible = false;
            sharingAppInfo.DisplayLabel = (isCopied ? _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LINK_COPIED, MessageCatalogConstants.MSG_CAT_CLM, "Copied!") : GetCopyLinkLabel());
            sharingAppInfo.ImagePath = (isCopied ? COPIED_LINK_IMAGE_PATH : COPY_LINK_IMAGE_PATH);
        }
    }

    /// <summary>
    /// The Copy label is used when message templates are enabled, and the Copy Link label
    /// otherwise.
    /// </summary>
    private string GetCopyLinkLabel()
    {
        if (_messageTemplatesDataService?.IsEnabled == true)
        {
            return _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_COPY, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "Copy");
        }

        return _messageService.GetMessageText(MessageCatalogConstants.MSG_REMOTE_MEETING_COPY_LINK_ENGAGE, MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Copy Link");
    }

    /// <summary>
    /// Set by OnCancel so that a remote CLM failure arriving afterwards does not open the Retry
    /// prompt.
    /// </summary>
    private bool IsCancelled { get; set; }

    /// <summary>
    /// Remote CLM moves on to join info if a link was made, or back to the session view if not.
    /// Other types close with Cancel. The close call is not awaited.
    /// </summary>
    private void OnCancel()
    {
        try
        {
            IsCancelled = true;
            CancelPendingOperation();

            switch (FirstPresProps.SendType)
            {
                case SendPresentationType.RemoteClm:
                case SendPresentationType.RemoteClmInviteOnly:
                    // Remote CLM moves on to join info if a link was made, or back to the session
                    // view if not. The close call is not awaited.
                    _container.OnModalClose(ShortLinkInfo != null ? SendPresentationOpenNext.RemoteClmJoinInfo : SendPresentationOpenNext.RemoteClm);
                    break;
                default:
                    _container.OnModalClose(SendPresentationOpenNext.Cancel);
                    break;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// Only session creation for RemoteClm is cancelled. Invite-only reuses an existing session and
    /// has nothing to cancel. Errors are logged, so cancel and timeout handling always go on.
    /// </summary>
    private void CancelPendingOperation()
    {
        try
        {
           if( FirstPresProps.SendType == SendPresentationType.RemoteClm)
           {
                ServiceLocator.Current.GetInstance<IRemoteClmService>()?.CancelCreateSession();
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }
    /// <summary>
    /// Marks the dialog closed so that late results and timeouts are ignored, and passes the close
    /// to the template view model.
    /// </summary>
    public void OnClose()
    {
        _isClosed = true;
        _messageTemplatesVM?.OnClose();
    }

    /// <summary>
    /// Produces one result for single shares or a list for multi-select. Results are stored only if
    /// the dialog is still open and HandleErrors accepts them.
    /// </summary>
    private async Task GenerateShortLink()
    {
        // The callback is told that generation started. The matching false call comes after the
        // switch for every send type.
        _onGenerateShortLink?.Invoke(true);

        ShortLinkResult result = null;
        List<ShortLinkResult> multiSelectResults = new List<ShortLinkResult>();
        switch (FirstPresProps.SendType)
        {
            case SendPresentationType.RemoteClm:
            case SendPresentationType.RemoteClmInviteOnly:
                result = await GetRemoteClmLink();
                break;
            case SendPresentationType.Link:
                // A plain link needs no server call. Its result is built locally and marked
                // Success with the link as LongLink.
                result = new ShortLinkResult
                {
                    ShareType = FirstPresProps.SendType,
                    SentMessageMobileId = SeltaVo.Model.SObject.GetNewMobileID(),
                    LongLink = FirstPresProps.Link,
                    Status = MelneDor.Common.Applications.Services.ShortLinkStatus.Success
                };
                break;
            case SendPresentationType.Presentation:
                if(_presProps.Count==1)
                {
                    result = await _sendPresDataService.GetShortLink(FirstPresProps.Presentation, FirstPresProps.Slides, FirstPresProps.AllKeyMessages, FirstPresProps.IsWebsitePresentation, _account);
                    if (result != null)
                    {
                        result.ShareType = FirstPresProps.SendType;
                        result.AllKeyMessages = FirstPresProps.AllKeyMessages;
                    }
                }
                else
                {
                    // Each presentation's link request runs on its own task so they proceed at the
                    // same time.
                    var tasks = _presProps.Select(presProp => Task.Run(async () =>
                    {
                        var result = await _sendPresDataService.GetShortLink(presProp.Presentation, presProp.Slides, presProp.AllKeyMessages, presProp.IsWebsitePresentation, _account);
                        if (result != null)
                        {
                            result.ShareType = presProp.SendType;
                            result.AllKeyMessages = presProp.AllKeyMessages;
                        }

                        return result;
                    }
                    )).ToList();
                    await Task.WhenAll(tasks);
                    // The results are read in task order, which matches _presProps order.
                    // HandleErrors relies on this order to name failed items and remove them by
                    // index.
                    tasks.ForEach(x => multiSelectResults.Add(x.Result));
                }
                
                break;
            default:
                _logger.Error($"Unknown Share type {FirstPresProps.SendType}");
                break;
        }

        _onGenerateShortLink?.Invoke(false);

        // Once the dialog is closed, the results are neither validated nor stored, so no error
        // dialog appears for a closed dialog.
        if (_isClosed)
        {
            return;
        }

        if (_presProps.Count > 1)
        {
            if (!await HandleErrors(multiSelectResults))
            {
                return;
            }

            _shortLinkInfos = multiSelectResults;
            // For example, 2 items are selected, 1 fails, and the user picks Share. The list
            // shrinks to 1, and that result also becomes _shortLinkInfo so single-link actions
            // work.
            if (multiSelectResults.Count == 1)
            {
                _shortLinkInfo = multiSelectResults[0];
            }
        }
        else
        {
            if (!HandleErrors(result))
            {
                return;
            }

            _shortLinkInfo = result;
        }
    }

    /// <summary>
    /// Returns a result holding the session and both links, a failure result if session creation
    /// fails, or null when no short participant URL could be obtained.
    /// </summary>
    private async Task<ShortLinkResult> GetRemoteClmLink()
    {
        if (FirstPresProps.SendType != SendPresentationType.RemoteClm && FirstPresProps.SendType != SendPresentationType.RemoteClmInviteOnly)
        {
            return null;
        }

        var remoteClmService = ServiceLocator.Current.GetInstance<IRemoteClmService>();
        IRemoteClmSession remoteClmSession = null;
        string shortParticipantUrl = String.Empty;

        switch (FirstPresProps.SendType)
        {
            case SendPresentationType.RemoteClm:
                var session = await remoteClmService.CreateSession(FirstPresProps.Presentation.Id, FirstPresProps.Presentation.Name, _account);
                if (session != null && session.IsOpen)
                {
                    remoteClmSession = session;
                    shortParticipantUrl = session.SessionInfo.shortParticipantUrl;
                }
                else
                {
                    // A non-null failure result is returned so that HandleErrors sees its specific
                    // status, which it would not see from a null.
                    return new ShortLinkResult { Status = MelneDor.Common.Applications.Services.ShortLinkStatus.RemoteClmCreateSessionError };
                }

                break;
            case SendPresentationType.RemoteClmInviteOnly:
                // Invite-only reuses the open session and asks the short-URL service to shorten
                // its participant URL. The shortened value is used only when the status is SUCCESS
                // (any letter case) and the data is not blank.
                var existingRemoteClmSession = remoteClmService.GetSession();
                if (existingRemoteClmSession != null && existingRemoteClmSession.IsOpen)
                {
                    remoteClmSession = existingRemoteClmSession;
                    var shortLinkResult = await ServiceLocator.Current.GetInstance<IHttpClientWrapper>().SendShortUrlsRequest(new LinkShortUrlRequest
                    {
                        FullURL = existingRemoteClmSession.SessionInfo.participantUrl,
                        OrgId = ServiceLocator.Current.GetInstance<SessionContextProvider>().AuthContext.VaultId,
                        TransactionType = "remote_clm_link__v"
                    });
                    if (shortLinkResult != null && shortLinkResult.Status.Equals("SUCCESS", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(shortLinkResult.Data))
                    {
                        shortParticipantUrl = shortLinkResult.Data;
                    }
                }
                break;
            default:
                _logger.Error($"Wrong SendType {FirstPresProps.SendType}", true);
                break;
        }

        // The join info is filled only when the session is open and a short URL exists. Without a
        // short URL the method returns null.
        if (remoteClmSession != null && remoteClmSession.IsOpen && !string.IsNullOrWhiteSpace(shortParticipantUrl))
        {
            // The join URL label keeps only the host followed by the path; the scheme, query and
            // fragment are dropped.
            var uri = new Uri(remoteClmSession.SessionInfo.participantUrl);
            RemoteClmJoinUrlValueLabel = uri.Host + uri.AbsolutePath;
                    
            RemoteClmJoinIdValueLabel = remoteClmSession.SessionInfo.pin;

            return new ShortLinkResult
            {
                ShareType = FirstPresProps.SendType,
                SentMessageMobileId = SeltaVo.Model.SObject.GetNewMobileID(),
                RemoteClmSession = remoteClmSession,
                LongLink = remoteClmSession.SessionInfo.participantUrl,
                ShortLink = shortParticipantUrl
            };
        }

        return null;
    }

    /// <summary>
    /// Returns true when the result is Success and has a non-blank shareable link. Otherwise it
    /// logs the failure, closes or prompts depending on the send type, and returns false.
    /// </summary>
    private bool HandleErrors(ShortLinkResult result)
    {
        if (result == null || result.Status != ShortLinkStatus.Success || string.IsNullOrWhiteSpace(result.ShareableLink))
        {
            LogErrors(result);

            switch (FirstPresProps.SendType)
            {
                case SendPresentationType.RemoteClm:
                    // The spinner stays on while the Retry prompt is shown. Retry starts Init
                    // again without awaiting it. Cancel closes the dialog with Error.
                    IsSpinnerVisible = true;
                    if (!IsCancelled)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUi(async () =>
                        {
                            if ((await ShowPrompt(
                                   _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SERVER_ERROR_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "Server Error"),
                                   _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_SERVER_ERROR_BODY, MessageCatalogConstants.MSG_CAT_CLM, "Failed to establish connection with the server."),
                                   _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_RETRY, MessageCatalogConstants.MSG_CAT_COMMON, "Retry"),
                                   _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), DialogSize.Standard
                               )
                               ))
                            {
                                _ = Init(_presProps, _account);
                            }
                            else
                            {
                                await _container.OnModalClose(SendPresentationOpenNext.Error);
                            }
                        });
                    }

                    break;
                default:
                {
                    var title = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_UNEXPECTED_ERROR_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "An Unexpected Error Occurred");
                    var errorMessage = _messageService.GetMessageText(MessageCatalogConstants.MSG_DEFAULT_ERROR_VAULT_CONTENT_ALERT, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "An unexpected error occurred. Please retry at a later time and if the issue persists, contact your admin.");
                    var dialogSize = DialogSize.Standard;

                    // Each known status replaces the generic text. The invalid-platform message
                    // has its platform_api token filled in before it is shown.
                    if (result?.Status == ShortLinkStatus.ErrorInvalidSentFromPlatform)
                    {
                        title = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_ERROR_INVALID, MessageCatalogConstants.MSG_CAT_COMMON, "Invalid Data");
                        errorMessage = MessageManager.ReplaceVaultTokensInMessage(_messageService.GetMessageText(MessageCatalogConstants.MSG_CORE2_INVALID_SENT_PLATFORM, MessageCatalogConstants.MSG_CAT_CORE2, "Invalid value ${platform_api} specified for the field sent_from_platform__v on sent_message__v object. Please contact your administrator."), new Dictionary<string, string>
                        {
                            { "platform_api", "winmodern__v" }
                        });
                    }

                    // The container is told to close with Error before the error dialog is queued
                    // on the UI thread.
                    _container.OnModalClose(SendPresentationOpenNext.Error);
                    if (result?.Status == ShortLinkStatus.ErrorISIPIDocumentExpired)
                    {
                        dialogSize = DialogSize.Large;
                        title = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LINK_ERROR_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "Link Error");
                        errorMessage = _messageService.GetMessageText(MessageCatalogConstants.MSG_ASSOCIATED_REFERENCE_DOCUMENT_EXPIRED, MessageCatalogConstants.MSG_CAT_CLM, "The link cannot be generated because the associated Important Safety Information (ISI) and/or Prescribing Information (PI) document is expired. Please contact your admin.");
                    }
                    else if (result?.Status == ShortLinkStatus.ErrorPresentationNotApproved)
                    {
                        title = string.Empty;
                        errorMessage = _messageService.GetMessageText(MessageCatalogConstants.MSG_EXPIRED_VAULT_CONTENT_ALERT, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "The presentation you are trying to send is no longer approved. Please sync your device for updated list of approved presentations.");
                    }
                    DispatcherHelper.CheckBeginInvokeOnUi(() =>
                    {
                        ShowError(title, errorMessage, _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"), dialogSize);
                    });
                    break;
                }
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true when every result is usable, or when some failed and the user chose to share
    /// the rest. When all fail, or the user cancels, it closes with Error and returns false.
    /// </summary>
    private async Task<bool> HandleErrors(List<ShortLinkResult> results)
    {
        // A null entry in results counts as a failed item. Callers pass only non-null lists, though
        // a request may still return a null result.
        var errorResults = results?.Where(result => result == null || result.Status != ShortLinkStatus.Success || string.IsNullOrWhiteSpace(result.ShareableLink)).ToList();
        if (errorResults?.Count > 0)
        {
            LogErrors(errorResults);

            // The all-failed check compares against the number of selected items, since there is
            // one result per item.
            if (errorResults.Count == _presProps.Count)
            {
                await _container.OnModalClose(SendPresentationOpenNext.Error);

                const string defaultCannotShareMessage = "The selected presentations cannot be shared due to an unexpected error.";
                var cannotShareError = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_ERROR, MessageCatalogConstants.MSG_CAT_CLM, defaultCannotShareMessage);
                DispatcherHelper.CheckBeginInvokeOnUi(() =>
                {
                    ShowError(
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "Cannot Share"),
                        cannotShareError,
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"),
                        DialogSize.ExtraLarge
                    );
                });
            }
            else
            {
                string defaultFormatString = "{0} of your selected presentations cannot be shared due to an unexpected error. You can still share the other presentations. The presentations that cannot be shared are: {1}";

                var formatString = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_PARTIAL_ERROR, MessageCatalogConstants.MSG_CAT_CLM, defaultFormatString);
                var errorMessage = formatString;
                // The catalog text is formatted only if it has both placeholders. Otherwise it is
                // shown as given, so a format exception cannot occur.
                if (formatString.Contains("{0}") && formatString.Contains("{1}"))
                {
                    // For example, 3 items are selected and only the second fails. The message
                    // reads "1 of your selected presentations…are: <second name>". The name comes
                    // from the failed result, or from _presProps at the same index when the result
                    // is null.
                    errorMessage = string.Format(formatString, errorResults.Count, string.Join(", ", results.Select((r, i) => (r, i)).Where(p => errorResults.Contains(p.r)).Select(p => p.r?.ClmPresentation?.Name ?? _presProps[p.i].Presentation.Name)));
                }

                if (await ShowPrompt(
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_CANNOT_SHARE_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "Cannot Share"), 
                        errorMessage, 
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SHARE, MessageCatalogConstants.MSG_CAT_COMMON, "Share"),
                        _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), DialogSize.ExtraLarge))
                {
                    errorResults.ForEach(e =>
                    {
                        // A null result has no id, so it is removed by its position, which matches
                        // the position of its item in _presProps.
                        if (e == null)
                        {
                            var nullIndex = results.IndexOf(null);
                            results.RemoveAt(nullIndex);
                            _presProps.RemoveAt(nullIndex);
                            return;
                        }

                        results.RemoveAt(results.FindIndex(r => r.ClmPresentation.Id == e.ClmPresentation.Id));
                        _presProps.RemoveAt(_presProps.FindIndex(r => r.Presentation.Id == e.ClmPresentation.Id));
                    });

                    // The header is refreshed after removal, so a count label or a single name
                    // reflects the items that remain.
                    UpdateShareHeader();

                    return true;
                }

                await _container.OnModalClose(SendPresentationOpenNext.Error);
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Null results are skipped by the single-result overload.
    /// </summary>
    private void LogErrors(List<ShortLinkResult> results)
    {
        results?.ForEach(LogErrors);
    }

    /// <summary>
    /// Sends a failure record to the log upload service. Its own exceptions are logged, so error
    /// handling is never interrupted.
    /// </summary>
    private void LogErrors(ShortLinkResult result)
    {
        try
        {
            if (result == null)
            {
                return;
            }

            var engageLogUploader = ServiceLocator.Current.GetInstance<IEngageLogUploadService>();

            EngageLogMessageType type;
            switch (FirstPresProps.SendType)
            {
                case SendPresentationType.RemoteClm:
                    type = EngageLogMessageType.RemoteClmFailed;
                    break;
                case SendPresentationType.RemoteClmInviteOnly:
                    type = EngageLogMessageType.RemoteClmInviteOnlyFailed;
                    break;
                default:
                    type = EngageLogMessageType.PresentationUrlsFailed;
                    break;
            }

            // Remote CLM records carry the call, the account and the session's participant URL and
            // id. Other types record HTTP request and response details, both in the local log and
            // in the upload.
            if (FirstPresProps.SendType == SendPresentationType.RemoteClm || FirstPresProps.SendType == SendPresentationType.RemoteClmInviteOnly)
            {
                engageLogUploader.UploadLog(type, result.SentMessageMobileId, FirstPresProps?.CallId, _account?.Id, result.RemoteClmSession?.SessionInfo?.participantUrl, result.RemoteClmSession?.SessionInfo?.sessionUUID);
            }
            else
            {
                _logger.Error($"EngageLog {type}: SentMessageId={result.SentMessageMobileId}, Status={result.Status}, Url={result.ShortUrlResult?.RequestInfo?.RequestUrl}, HttpStatus={result.ShortUrlResult?.HttpStatusCode}, Response={result.ShortUrlResult?.Response?.Message}");
                engageLogUploader.UploadLog(type, result.SentMessageMobileId, result.ShortUrlResult?.RequestInfo?.RequestUrl?.ToString(), result.ShortUrlResult?.RequestInfo?.Payload?.ToString(), result.ShortUrlResult?.HttpStatusCode.ToString(), result.ShortUrlResult?.Response?.Message);
            }
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// The button handlers wrap the public methods so that exceptions are logged and never escape
    /// the async command.
    /// </summary>
    private async Task OnSendEmail()
    {
        try
        {
            await SendEmailAsync();
        }
        catch(Exception ex) 
        { 
            _logger.Error(ex); 
        }
    }

    private async Task OnCopyLink()
    {
        try
        {
            await CopyLinkAsync();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    private async Task OnQRCode()
    {
        try
        {
            await OpenQRCode();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// QR Code records a sent message, but the template and footer steps in ShareToApp are skipped
    /// for it.
    /// </summary>
    public async Task OpenQRCode()
    {
        await ShareToApp("qr_code__v", async delegate
        {
            await _container.OnModalClose(SendPresentationOpenNext.QRCodeModal);
        });
    }

    /// <summary>
    /// Records a sent message for the current link, then runs the app action. The action runs only
    /// when a successful, not-yet-uploaded link exists and every step before it succeeded.
    /// </summary>
    private async Task ShareToApp(string sentViaPicklist, Func<Task> appAction)
    {
        // After Copy Link starts its delayed close, further button presses are ignored.
        if (IsDelayedClosing)
        {
            return;
        }

        // A link whose sent message was already uploaded is not shared again, so each link records
        // at most one sent message here.
        if(_shortLinkInfo != null && _shortLinkInfo.Status == ShortLinkStatus.Success && !_shortLinkInfo.IsSentMessageUploaded && ! string.IsNullOrWhiteSpace(_shortLinkInfo.ShareableLink))
        {
            // A press while an upload is in progress returns at once. The flag is reset in
            // finally, even on early returns.
            if(_isSentMessageGenerating)
            {
                return;
            }

            try
            {
                _isSentMessageGenerating = true;
                if (!string.IsNullOrEmpty(sentViaPicklist))
                {
                    // For every app except QR Code, the chosen template is attached and a footer
                    // is resolved before the message is created.
                    if (!"qr_code__v".Equals(sentViaPicklist, StringComparison.OrdinalIgnoreCase))
                    {
                        _shortLinkInfo.MessageTemplate = GetSelectedMessageTemplate();

                        if (!SetSelectedIsiPiFooter(_shortLinkInfo, false))
                        {
                            return;
                        }
                    }

                    var message = _sendPresDataService.CreateSentMessage(_account?.Id, FirstPresProps, _shortLinkInfo, sentViaPicklist);
                    await _sendPresDataService.UploadSentMessage(message, _shortLinkInfo);
                    // The same link is checked again after the upload, so an upload that changes
                    // its status stops the app action and shows the error.
                    if (!HandleErrors(_shortLinkInfo))
                    {
                        return;
                    }
                }
            }
            finally
            {
                _isSentMessageGenerating = false;
            }

            // The app action runs outside the guard, so it cannot block a later share while, for
            // example, the copy delay is waiting.
            await appAction();
        }
    }

    /// <summary>
    /// Picks the ISI/PI footer in this order: the template language, then the presentation
    /// language, then the user language, then the user language code. It returns true when footers
    /// are disabled, and shows an error and returns false when none of these applies.
    /// </summary>
    private bool SetSelectedIsiPiFooter(ShortLinkResult shortLinkInfo, bool allowWhenAnyIsiPiMessagesExists = false)
    {
        if (shortLinkInfo.IsiPiDataService is { IsIsiPiFooterEnabled: true })
        {
            message_template__v messageTemplate = GetSelectedMessageTemplate();
            // For example, if the template's language has no footer but the presentation's
            // language has one, the presentation's footer is used.
            if (messageTemplate != null && shortLinkInfo.IsiPiDataService.IsiPiMessages.TryGetValue(messageTemplate.language__v, out var footer))
            {
                shortLinkInfo.SelectedIsiPiFooter = footer;
                return true;
            }

            if (shortLinkInfo != null && shortLinkInfo.ClmPresentation?.Language_vod__c != null && shortLinkInfo.IsiPiDataService.IsiPiMessages.TryGetValue(shortLinkInfo.ClmPresentation.Language_vod__c, out footer))
            {
                shortLinkInfo.SelectedIsiPiFooter = footer;
                return true;
            }

            if (!string.IsNullOrWhiteSpace(_userObjectService.CurrentUserLanguage) && shortLinkInfo.IsiPiDataService.IsiPiMessages.TryGetValue(_userObjectService.CurrentUserLanguage, out footer))
            {
                shortLinkInfo.SelectedIsiPiFooter = footer;
                return true;
            }
            
            // When a user language code exists, the method returns true with whatever the lookup
            // by code gives back.
            if (!string.IsNullOrWhiteSpace(_userObjectService.CurrentUserLanguageCode))
            {
                shortLinkInfo.SelectedIsiPiFooter = shortLinkInfo.IsiPiDataService.TryGetIsiPiMessagesByUserLanguageCode(_userObjectService.CurrentUserLanguageCode);
                return true;
            }

            // When the caller allows it and the message map is null or not empty, the footer is
            // cleared and the check passes. Init calls with this allowance; the share actions call
            // without it.
            if (allowWhenAnyIsiPiMessagesExists && (shortLinkInfo.IsiPiDataService.IsiPiMessages == null || shortLinkInfo.IsiPiDataService.IsiPiMessages.Any()))
            {
                shortLinkInfo.SelectedIsiPiFooter = null;
                return true;
            }

            // The error is shown on the UI thread, and the caller decides whether to close the
            // dialog.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                var errorMessage = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_ISI_PI_IS_MISSING_ALERT, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "The message cannot be generated for the associated Important Safety Information (ISI) and/or Prescribing Information (PI). Please contact your admin.");

                _logger.Error(errorMessage);

                ShowError(
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LINK_ERROR_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "Link Error"), 
                    errorMessage, 
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"));
            });

            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null when templates are off, no template is selected, or the "no message" entry is
    /// selected.
    /// </summary>
    private message_template__v GetSelectedMessageTemplate()
    {
        if (_messageTemplatesDataService?.IsEnabled==true && MessageTemplatesVM?.SelectedMessageTemplate is { IsNoMessage: false })
        {
            return MessageTemplatesVM.SelectedMessageTemplate.MessageTemplate_vod;
        }

        return null;
    }

    /// <summary>
    /// Link shares open the approved-email flow through the call service. Presentation shares pass
    /// every valid link to the approved-email page. Unless a step returns early, the dialog closes
    /// with Nothing at the end.
    /// </summary>
    public async Task SendEmailAsync()
    {
        if (!IsApprovedEmailShareEnabled)
        {
            _logger.Error("SendEmailAsync() called while IsApprovedEmailShareEnabled==false");
            return;
        }

        switch (FirstPresProps.SendType)
        {
            case SendPresentationType.Link:
                var hpcrService = ServiceLocator.Current.GetInstance<IHpcrService>();
                hpcrService.OpenMSTeamsAE();
                hpcrService.BringToFront();
                break;

            case SendPresentationType.Presentation:
                // A HashSet keeps each presentation id once, even when two links share a
                // presentation.
                var presentationIds = new HashSet<string>();

                if (_shortLinkInfos?.Count > 0)
                {
                    foreach (var shortLinkInfo in _shortLinkInfos)
                    {
                        presentationIds.Add(shortLinkInfo.ShareablePresentationId);
                        // In multi-select, a missing footer closes the dialog with Error.
                        if (!SetSelectedIsiPiFooter(shortLinkInfo, false))
                        {
                            await _container.OnModalClose(SendPresentationOpenNext.Error);
                            return;
                        }
                    }
                }
                else if (_shortLinkInfo != null)
                {
                    presentationIds.Add(_shortLinkInfo.ShareablePresentationId);
                    // For a single link, a missing footer just returns and leaves the dialog open
                    // after the error is shown.
                    if (!SetSelectedIsiPiFooter(_shortLinkInfo, false))
                    {
                        return;
                    }
                }

                var hasMultipleLinks = _shortLinkInfos?.Count > 0;
                if (presentationIds.Any() && (hasMultipleLinks || _shortLinkInfo?.Status == ShortLinkStatus.Success))
                {
                    var callId = ServiceLocator.Current.GetInstance<ICallReportService>().CallId;
                    var approvedEmailService = ServiceLocator.Current.GetInstance<IApprovedEmailService>();
                    // The service always receives a list; a single link is wrapped in a one-item
                    // list.
                    var linksToShare = hasMultipleLinks ? _shortLinkInfos : new List<ShortLinkResult> { _shortLinkInfo };
                    approvedEmailService.OpenAESendClmPage(_account, linksToShare, callId);
                }
                else
                {
                    _logger.Error("Share CLM Content - no presentations to share");
                }

                break;
        }

        await _container.OnModalClose(SendPresentationOpenNext.Nothing);
    }

    /// <summary>
    /// Copies the link, shows the "Copied!" state for 1000 ms (one second), then closes.
    /// IsDelayedClosing blocks other buttons during that delay.
    /// </summary>
    public async Task CopyLinkAsync()
    {
        await ShareToApp("copy_url__v", async delegate
        {
            CopyToClipboard();
            IsDelayedClosing = true;
            await Task.Delay(1000);
            await _container.OnModalClose(SendPresentationOpenNext.Nothing);
        });
    }

    private async Task OnWhatsApp()
    {
        try
        {
            await OpenWhatsApp();
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }
    }

    /// <summary>
    /// The account's WhatsApp_vod__c field is queried and passed to the share call together with
    /// the link. A missing account passes a null id.
    /// </summary>
    public async Task OpenWhatsApp()
    {
        await ShareToApp("whatsapp__v", async delegate
        {
            _whatsAppShare.ShareLink(_shortLinkInfo.ShareableLink, await _sendPresDataService.QueryField("Account", "WhatsApp_vod__c", _account?.Id));
            await _container.OnModalClose(SendPresentationOpenNext.Nothing);
        });
    }

    /// <summary>
    /// Set only by Copy Link and cleared by Init, so it stays true until the dialog is initialised
    /// again.
    /// </summary>
    private bool IsDelayedClosing { get; set; }

    public IMessageTemplatesControlVM MessageTemplatesVM
    {
        get { return _messageTemplatesVM; }
        set { SetProperty(ref _messageTemplatesVM, value); }
    }

    public string SendViaLabel
    {
        get { return _sendViaLabel; }
        set { SetProperty(ref _sendViaLabel, value); }
    }

    public bool IsMessageTemplatesEnabled
    {
        get { return _isMessageTemplatesEnabled; }
        set { SetProperty(ref _isMessageTemplatesEnabled, value); }
    }

    /// <summary>
    /// Updates the button state after the text is set, so the command wrapper keeps the copied icon
    /// rather than restoring the old one.
    /// </summary>
    private void CopyToClipboard()
    {
        _clipboardWrapper.SetText(_shortLinkInfo.ShareableLink);
        UpdateCopyLinkButton(isCopied: true);
    }

    public void OnServerError()
    {
    }

    /// <summary>
    /// Does nothing when the dialog is closed or a dialog is already open. Otherwise it closes with
    /// Error. RemoteClm gets no error text here because its own retry prompt covers failures.
    /// </summary>
    private void ShowServerTimeoutError()
    {
        if (_isClosed || IsShowingError || IsShowingPrompt)
        {
            return;
        }

        if (FirstPresProps.SendType != SendPresentationType.RemoteClm)
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                ShowError(
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LINK_ERROR_TITLE, MessageCatalogConstants.MSG_CAT_CLM, "Link Error"),
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LINK_ERROR_MESSAGE, MessageCatalogConstants.MSG_CAT_CLM, "The link for this presentation could not be created"),
                    _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"));
            });
        }

        _container.OnModalClose(SendPresentationOpenNext.Error);
    }

    /// <summary>
    /// Runs on a thread-pool thread. It stops and disposes the timer that fired, cancels any
    /// pending session creation, and reports the timeout unless the dialog is closed.
    /// </summary>
    private void OnTimeoutTimer(object sender, ElapsedEventArgs e)
    {
        if (sender is System.Timers.Timer timer && !_isClosed)
        {
            StartTimeout(ref timer, false, OnTimeoutTimer, 0);
            CancelPendingOperation();
            ShowServerTimeoutError();
        }
    }

    /// <summary>
    /// With isStart true, a new one-shot timer is created and started. With isStart false, the
    /// timer is stopped, unhooked, disposed and the reference nulled; a null timer is ignored.
    /// </summary>
    private static void StartTimeout(ref System.Timers.Timer timer, bool isStart, ElapsedEventHandler OnTimeout, int timeout)
    {
        if (isStart)
        {
            // AutoReset is false, so the timer fires at most once per start.
            timer = new System.Timers.Timer(timeout) { AutoReset = false };
            timer.Elapsed += OnTimeout;
            timer.Start();
        }
        else
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= OnTimeout;
                timer.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>
    /// Show Error window with only OK button.
    /// </summary>
    private void ShowError(string title, string message, string okButton, DialogSize dialogSize = DialogSize.Standard)
    {
        // IsShowingError is true only while _container.ShowError runs. It is cleared even if the
        // call throws.
        try
        {
            IsShowingError = true;
            _container?.ShowError(title, message, okButton, dialogSize);
        }
        finally
        {
            IsShowingError = false;
        }
    }

    /// <summary>
    /// Shows a modal window with two buttons to the view.
    /// </summary>
    private async Task<bool> ShowPrompt(string title, string message, string okButton, string cancelButton, DialogSize dialogSize = DialogSize.Standard)
    {
        // IsShowingPrompt stays true until the awaited prompt completes, so the timeout error is
        // held back while the user is answering.
        try
        {
            IsShowingPrompt = true;
            return await _container?.ShowPrompt(title, message, okButton, cancelButton, dialogSize);
        }
        finally
        {
            IsShowingPrompt = false;
        }
    }
    private async Task OnLineWorks()
    {
        try
        {
            await OpenLineWorks();
        }
        catch(Exception ex)
        {
            _logger.Error(ex);
        }
    }
    /// <summary>
    /// The link is handed to the share service without a recipient, and the dialog then closes with
    /// Nothing.
    /// </summary>
    public async Task OpenLineWorks()
    {
        await ShareToApp("line_works__v", async delegate
        {
            _lineWorksAppShare.ShareLink(_shortLinkInfo.ShareableLink);
            await _container.OnModalClose(SendPresentationOpenNext.Nothing);
        });
    }
}
