/*
 * Opens a presentation's website link in the system's default URI handler and records the session
 * through key message tracking, optionally starting a call mode. After construction and Init,
 * StartBrowsing takes the first non-empty slide URL and fills its tokens using resolvers built
 * from presentation, user and call data. It then adds https when no scheme is present and launches
 * the result. StartTrackings reports the first slide, records its viewing and publishes player
 * events. StartCallModeFromExternalApp enters call mode only when none is active and the current
 * app state allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClmPlayer.Utils;
using CommonServiceLocator;
using Prism.Events;
using MelneDor.Common.Applications.Util;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.Common.Applications.Models.Settings;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.WebsiteUrlToken;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;

namespace ClmPlayer.WebsitePresentation
{
    /// <summary>
    /// CLM Website player to support presenting CLm presentation website on web browser.
    /// </summary>
    public class WebsitePresentationPlayer
    {
        LogUtils _logger = new LogUtils();
        private LogicalPresentation _presentation;
        private bool _isPresenting;

        /// <summary>
        /// Invoked by StartTrackings with the presentation id, mobile id, first slide key message
        /// id, a fixed label, the present state and true.
        /// </summary>
        private Action<string, string, string, string, ClmPresentState, bool> _onSlideChanged;
        private string _sessionId;
        private string _serverUrl;

        /// <summary>
        /// Resolved from the service locator and marked as a website presentation tracker in the
        /// constructor; StartTrackings drives it and GetKeyMessageTracker exposes it.
        /// </summary>
        private IKeyMessageTracker _kmTracker;

        private readonly IEventAggregator _eventAggregator;

        #region CLM Presentation Player Methods

        /// <summary>
        /// The service locator must already be configured, because the key message tracker is
        /// fetched here.
        /// </summary>
        public WebsitePresentationPlayer(IEventAggregator eventAggregator, LogicalPresentation presentation,
            bool isPresenting, Action<string, string, string, string, ClmPresentState, bool> onSlideChanged,
            int startingIndex)
        {
            _eventAggregator = eventAggregator;

            _presentation = presentation;
            _isPresenting = isPresenting;
            _onSlideChanged = onSlideChanged;
            _kmTracker = ServiceLocator.Current.GetInstance<IKeyMessageTracker>();
            _kmTracker.PresentationType = PlayerType.WebsitePresentation;
            DispatcherHelper.Initialize();
        }

        /// <summary>
        /// Any exception is logged and swallowed, so a failure while loading messages leaves
        /// settings unloaded and the session and server fields unset.
        /// </summary>
        public void Init(System.Collections.Generic.Dictionary<string, string> msgCache, string sessionId = null, string serverUrl = null, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> settingsCache = null)
        {
            try
            {
                // Load all messages to message manager
                MessageManager.LoadMessages(msgCache);

                // Load settings
                SettingsManager.LoadSettings(settingsCache);

                _sessionId = sessionId;
                _serverUrl = serverUrl;

            }
            catch (Exception e)
            {
                _logger.WriteException(e);
            }
        }

        

        /// <summary>
        /// Returns false without opening anything when the presentation does not support website
        /// mode, has no slides, or no slide carries a URL.
        /// </summary>
        public bool StartBrowsing()
        {
            _logger.Info("Starting CLM Website Player");

            if (!_presentation.IsWebsitePresentationSupported || _presentation.PresentationSlides.Count == 0)
            {
                _logger.Error("Website Player: Try to launch an invalid website presentation");
                return false;
            }

            // Slides are scanned in order, so URLs null, "" and "site/page" yield "site/page".
            var link = _presentation.PresentationSlides
                .Select(x => x.KeyMessage?.Url)
                .FirstOrDefault(u => !string.IsNullOrEmpty(u));
            
            
            if (link.IsNothing())
            {
                _logger.Error("Website Player: Empty URL found in presentation slides");
                return false;
            }
            
            // Prepare token resolver
            var tokenResolvers = PrepareTokenResolver();

            // Start resolving url
            var visitor = new ResolveTokensInUrl(
                link,
                tokenResolvers,
                ServiceLocator.Current.GetInstance<ILogWrapper>(),
                redactLinkTrackerUrl: true);

            // The link-tracker value is kept out of the logged URL, as requested through the
            // constructor argument above.
            var resolvedLink = visitor.Resolve();

            // The resolved link is normalized and launched inside OpenLink, which converts any
            // exception into a false result.
            bool isSuccessful = OpenLink(resolvedLink);

            if (!isSuccessful)
            {
                _logger.Error("Website Player: Failed to launch the website presentation link.");
            }

            return isSuccessful;
        }
        
        /// <summary>
        /// Expects at least one slide, since First() throws on an empty list; StartBrowsing checks
        /// the same condition before this is normally reached.
        /// </summary>
        public async Task StartTrackings()
        {
            _onSlideChanged?.Invoke(_presentation.Id, _presentation.MobileId, _presentation.PresentationSlides.First().KeyMessage?.KeyMessageId, "WebSite Presentation", ClmPresentState.Present, true);

            if (_presentation.IsTraining)
            {
                var trainingService = ServiceLocator.Current.GetInstance<ICallReportService>();
                if (trainingService != null)
                {
                    // Training presentations enter preview mode before the first slide view is
                    // recorded, and they never start a call mode below.
                    await trainingService.StartPreviewMode();                    
                }
            }

            // The present state is assigned before the first slide view begins.
            _kmTracker.PresentMode = ClmPresentState.Present;
            await _kmTracker.StartViewingNewSlide(_presentation.PresentationSlides[0].KeyMessage, _presentation);

            // Outside training, start a call mode
            if (!_presentation.IsTraining)
            {
                // Publish that the player started presenting
                var publishMsg = new ClmPlayerWindowInfo(IntPtr.Zero, CLM_PLAYER_WINDOW_STATE.START)
                { PresentationId = _presentation.Id };
                _eventAggregator.GetEvent<ClmPlayerPresentStateChangedEvent>().Publish(publishMsg);

                // This only starts a call mode when the helper's own checks on call state and app
                // state pass.
                var startCallHelper = new StartCallModeFromExternalApp();
                await startCallHelper.StartCallModeAsync();
            }
            
            // Published for every presentation, training or not, with false as the second
            // argument.
            _eventAggregator.GetEvent<ClmPlayerCloseAndSaveEvent>().Publish(new ClmPlayerCloseAndSaveParams(_presentation.Id, false));

        }

        public void Close()
        {
        }

        public IKeyMessageTracker GetKeyMessageTracker()
        {
            return _kmTracker;
        }

        public LogicalPresentation Presentation => _presentation;

        

        /// <summary>
        /// Builds the token resolvers that ResolveTokensInUrl applies to the raw slide URL.
        /// </summary>
        private List<IUrlTokenResolver> PrepareTokenResolver()
        {
            var userInfoSettings = ServiceLocator.Current.GetInstance<IUserInfoProvider>()?.Settings;
            var metadataInfo = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var addtlData = new Dictionary<string, string>();
            // For presentation "P1" whose first slide "S1" has key message "K1", the dictionary
            // starts as those three entries; user, call and account entries are added only when
            // present and non-empty.
            addtlData["clm_presentation__v"] = _presentation.Id;
            addtlData["clm_presentation_slide__v"] = _presentation.PresentationSlides[0].Id;
            addtlData["key_message__v"] = _presentation.PresentationSlides[0].KeyMessage?.KeyMessageId;

            if (userInfoSettings != null && userInfoSettings.Id.IsSomething())
            {
                addtlData["user__sys"] = userInfoSettings.Id;
            }

            var callService = ServiceLocator.Current.GetInstance<ICallReportService>();
            if (callService != null && callService.CallId.IsSomething())
            {
                addtlData["call2__v"] = callService.CallId;
                // The account is taken from the parent call and is added only when a call id
                // already exists.
                if (callService.ParentCall?.account__v.IsSomething() ?? false)
                {
                    addtlData["account__v"] = callService.ParentCall.account__v;
                }
            }

            // Resolvers are passed in this order; the field resolver receives the dictionary built
            // above.
            return new List<IUrlTokenResolver>
            {
                new UrlTokenLinkTrackerResolver(),
                new UrlTokenDefinedTemplateResolver(null, userInfoSettings, metadataInfo),
                new UrlTokenObjectFieldResolver(addtlData, metadataInfo,
                    ServiceLocator.Current.GetInstance<ICcmTranslator>()),
                new UrlTokenSentMessageMobileIdResolver(string.Empty)
            };
        }

        private string NormalizeToHttpsIfNeeded(string input)
        {
            if (input.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                input.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return input; // Already valid
            }

            if (input.StartsWith("//", StringComparison.Ordinal))
            {
                return "https:" + input;
            }

            return "https://" + input;
        }

        /// <summary>
        /// Returns true once the launch call starts without a synchronous exception; the
        /// asynchronous launch is not awaited, so its own outcome does not affect the result. A
        /// null link or a malformed URI throws inside the try and yields false.
        /// </summary>
        private bool OpenLink(string link)
        {
            try
            {
                var normalizeUrl = NormalizeToHttpsIfNeeded(link);
                Windows.System.Launcher.LaunchUriAsync(new Uri(normalizeUrl));
                return true;
            }
            catch (Exception e)
            {
                _logger.WriteException(e);
                return false;
            }
        }

        
        #endregion
    }
    /// <summary>
    /// Starts call mode on request from outside the call screens, skipping it when call mode is
    /// already active or the app is busy elsewhere.
    /// </summary>
    public class StartCallModeFromExternalApp 
    {
        /// <summary>
        /// Calls the async method without awaiting it; failures are still caught and logged inside
        /// that method.
        /// </summary>
        public void StartingCallMode() {
            StartCallModeAsync();
        }

        /// <summary>
        /// Returns without action when no call report service is registered, call mode is already
        /// enabled, or the app is sending a message, opening a sent email or viewing presentations
        /// outside call mode.
        /// </summary>
        public async Task StartCallModeAsync() {
            try
            {
                var callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
                if (callReportService == null || callReportService.IsCallModeEnabled)
                {
                    return;
                }

                IAppStateProvider appStateProvider = ServiceLocator.Current.GetInstance<IAppStateProvider>();
        
                if (appStateProvider.AppState == AppState.SendMessageInProgress ||
                    appStateProvider.AppState == AppState.OpenSentEmailInProgress ||
                    appStateProvider.AppState == AppState.PresentationsViewerOutsideCallMode)
                {
                    return;
                }
                
                await callReportService.StartCallMode(null);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers awaiting this method never see an exception.
                new LogUtils().Error($"StartCallModeFromExternalApp: Exception when starting call mode. {ex}");
            }
        }
    }

}
