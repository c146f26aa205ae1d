/*
 * Runs one remote presentation session over a STOMP websocket and publishes whether remote
 * presenting is available, open and active. Availability combines field-level security checks on
 * the call or activity objects with the current meeting type. It is recomputed when call mode or
 * the meeting context changes. The outer service holds at most one nested session object:
 * CreateSession builds or reuses it, CancelCreateSession drops a pending connect, and CloseSession
 * tears it down under a lock and republishes state. The nested session connects, subscribes for
 * session creation, then subscribes to participant, presenter-state and command topics, and sends
 * presentation metadata and slide commands. Behavior subjects replay each flag's latest pushed
 * value to new subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using System.Reactive.Linq;
using MelneDor.Common.Applications.Interfaces;
using Netina.Stomp.Client;
using Netina.Stomp.Client.Interfaces;
using Netina.Stomp.Client.Messages;
using Netina.Stomp.Client.Utils;
using System.Globalization;
using System.Web;
using MelneDor.Common.Applications.Exceptions;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Models.Events;
using Prism.Events;
using SeltaVo.Model;
using Websocket.Client;
using Websocket.Client.Models;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// State is not derived automatically: each subject only changes when one of the handlers below
    /// calls OnNext. A state change that skips that call leaves subscribers with a stale value.
    /// </summary>
    public class RemoteClmService : IRemoteClmService
    {
        private readonly IMetadataProvider _metadata;
        private readonly SessionContextProvider _sessionContext;
        private readonly IEventAggregator _eventAggregator;
        
        /// <summary>
        /// Ids reported as started by PresentationStarted. Because this is a set, starting the same
        /// id twice counts once, and one stop removes it.
        /// </summary>
        private readonly HashSet<string> _openPresentations = new HashSet<string>();
        /// <summary>
        /// Each subject caches the last value pushed into it, so a new subscriber immediately
        /// receives the current flag.
        /// </summary>
        private readonly BehaviorSubject<bool> _isRemoteClmAvailableSubject;
        private readonly BehaviorSubject<bool> _isRemoteClmSessionOpenSubject;
        private readonly BehaviorSubject<bool> _isRemoteClmSessionActiveSubject;
        private readonly BehaviorSubject<bool> _isRemoteClmSessionShareModalOpenSubject;

        /// <summary>
        /// Starts as the session context's meeting context and is replaced on every
        /// MeetingContextChangedEvent. CheckMeetingType reads it.
        /// </summary>
        private IMeetingContext _meetingContext;
        
        /// <summary>
        /// Null when no session has been created, after a cancelled connect, and after
        /// CloseSession.
        /// </summary>
        private RemoteClmSession _remoteClmSession;
        private readonly ICallReportService _callReportService;

        /// <summary>
        /// Serialises CloseSession so two callers cannot both close and null the same session at
        /// once.
        /// </summary>
        private readonly SemaphoreSlim _closeSessionLock = new(1, 1);

        /// <summary>
        /// Subscriptions owned by this service and disposed by CleanupRxDisposables during CleanUp.
        /// </summary>
        private readonly List<IDisposable> _rxDisposables = new();

        public RemoteClmService(IMetadataProvider metadata, SessionContextProvider sessionContext, IEventAggregator eventAggregator, ICallReportService callReportService)
        {
            _metadata = metadata;
            _sessionContext = sessionContext;
            _eventAggregator = eventAggregator;
            
            _callReportService = callReportService;

            // Assigned before the subjects below are built, because their initial
            // IsRemoteClmAvailable value reads the meeting context through CheckMeetingType.
            _meetingContext = _sessionContext.MeetingContext;
            _eventAggregator.GetEvent<MeetingContextChangedEvent>().Subscribe(OnMeetingContextChanged);
            _eventAggregator.GetEvent<PresentRemotelyShareModalEvent>().Subscribe(OnPresentRemotelyShareModalChanged);

            // Initial values are computed synchronously here. IsRemoteClmAvailable blocks on the
            // FLS check while the constructor runs.
            _isRemoteClmAvailableSubject = new BehaviorSubject<bool>(IsRemoteClmAvailable);
            _isRemoteClmSessionOpenSubject = new BehaviorSubject<bool>(IsRemoteClmSessionOpen);
            _isRemoteClmSessionActiveSubject = new BehaviorSubject<bool>(IsRemoteClmSessionActive);
            _isRemoteClmSessionShareModalOpenSubject = new BehaviorSubject<bool>(IsRemoteClmSessionShareModalOpen);

            // Call mode decides which objects CheckFLSAsync inspects, so availability is
            // recomputed on the main thread whenever IsCallModeEnabled changes. WhenAnyValue also
            // emits the current value when subscribed.
            AddRxDisposable(_callReportService.WhenAnyValue(x => x.IsCallModeEnabled)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => { OnCallModeChanged(); })
            );

            // Runs after all subjects and subscriptions exist, so the call report service receives
            // a fully constructed instance.
            callReportService.InitRemoteClmService(this);
        }

        /// <summary>
        /// True only when a session object exists and its SessionInfo carries a non-blank
        /// sessionUUID.
        /// </summary>
        public bool IsRemoteClmSessionOpen => _remoteClmSession?.IsOpen ?? false;

        public IObservable<bool> IsRemoteClmSessionOpenObservable => _isRemoteClmSessionOpenSubject.AsObservable();

        /// <summary>
        /// Mirrors the last value delivered by PresentRemotelyShareModalEvent; false until the
        /// first event arrives.
        /// </summary>
        public bool IsRemoteClmSessionShareModalOpen { get; private set;  } = false;

        public IObservable<bool> IsRemoteClmSessionShareModalOpenObservable => _isRemoteClmSessionShareModalOpenSubject.AsObservable();

        /// <summary>
        /// Blank ids are ignored. Removing an id that was never added is a no-op. The active flag
        /// is pushed after every accepted call, even when it did not change.
        /// </summary>
        public void PresentationStarted(string presId, bool isStarted)
        {
            if (string.IsNullOrWhiteSpace(presId))
            {
                return;
            }

            if (isStarted) _openPresentations.Add(presId);
            else _openPresentations.Remove(presId);

            _isRemoteClmSessionActiveSubject.OnNext(IsRemoteClmSessionActive); 
        }
        
        /// <summary>
        /// Example: one presentation started while the session is closed gives false; it becomes
        /// true once the session opens and IsRemoteClmSessionActive is pushed again.
        /// </summary>
        public bool IsRemoteClmSessionActive => _openPresentations.Count>0 && (_remoteClmSession?.IsOpen ?? false);

        public IObservable<bool> IsRemoteClmSessionActiveObservable => _isRemoteClmSessionActiveSubject.AsObservable();

        public async Task OnAppClose()
        {
            // Closes the session first, then disposes the subscriptions.
            await CleanUp();
        }

        private void OnCallModeChanged()
        {
            _isRemoteClmAvailableSubject.OnNext(IsRemoteClmAvailable);
        }

        private void OnMeetingContextChanged(IMeetingContext meetingContext)
        {
            _meetingContext = meetingContext;
            _isRemoteClmAvailableSubject.OnNext(IsRemoteClmAvailable);
        }

        /// <summary>
        /// Needs both parts. A null meeting context counts as allowed, and only an External
        /// operation type blocks.
        /// </summary>
        public bool IsRemoteClmAvailable => CheckFLS() && CheckMeetingType();

        public IObservable<bool> IsRemoteClmAvailableObservable => _isRemoteClmAvailableSubject.AsObservable();

        /// <summary>
        /// An already open session is returned as is, without reconnecting, and the new presId,
        /// presName and account are not applied. Otherwise a non-open instance is reused, or a new
        /// one is made, and Connect is awaited. Its bool result is discarded, so the returned
        /// session can still be closed after a failed or cancelled connect; callers must check
        /// IsOpen. Exceptions from Connect propagate before the open flag is pushed.
        /// </summary>
        public async Task<IRemoteClmSession> CreateSession(string presId, string presName, Account account)
        {
            if (_remoteClmSession is {IsOpen: true})
            {
                return _remoteClmSession;
            }

            // A session that is still connecting is reused here. Its Connect then returns the
            // pending task instead of starting a second connection.
            _remoteClmSession ??= new RemoteClmSession(_sessionContext);

            await _remoteClmSession.Connect(presId, presName, account);
            _isRemoteClmSessionOpenSubject.OnNext(IsRemoteClmSessionOpen);
            return _remoteClmSession;
        }

        /// <summary>
        /// Does nothing when a session exists but is not connecting. A connecting session is
        /// cancelled and the reference is dropped. A cancelled instance keeps its cancel flag, so
        /// its Connect would return false forever; the next CreateSession therefore needs a fresh
        /// object.
        /// </summary>
        public void CancelCreateSession()
        {
            if (_remoteClmSession is {IsConnecting: false})
            {
                return;
            }

            if (_remoteClmSession != null)
            {
                _remoteClmSession.CancelConnect();
                _remoteClmSession = null;
            }
        }

        public IRemoteClmSession GetSession()
        {
            // Only an open session is handed out; a connecting or closed one yields null.
            return _remoteClmSession is {IsOpen: true} ? _remoteClmSession : null;
        }

        /// <summary>
        /// The finally block also runs on the early return for a null session, so the open and
        /// active flags are republished on every call.
        /// </summary>
        public async Task CloseSession()
        {
            try
            {
                await _closeSessionLock.WaitAsync();

                if (_remoteClmSession == null)
                {
                    return;
                }
                
                await _remoteClmSession.Close();
            }
            finally
            {
                // Cleared after any close attempt, so a later CreateSession always starts a new
                // session object.
                _remoteClmSession = null;
                _closeSessionLock.Release();
                _isRemoteClmSessionOpenSubject.OnNext(IsRemoteClmSessionOpen);
                _isRemoteClmSessionActiveSubject.OnNext(IsRemoteClmSessionActive);
            }
        }

        /// <summary>
        /// Blocks on the async check, run on the thread pool. IsRemoteClmAvailable is read from the constructor and from
        /// main-thread subscriptions, so this runs synchronously on those threads.
        /// </summary>
        private bool CheckFLS() => Task.Run(() => CheckFLSAsync()).Result;

        /// <summary>
        /// Has three branches. A live call with a parent call describes call2__v and
        /// call2_key_message__v through the cached local describe. Call mode without a parent call
        /// uses the metadata provider for the same objects. Otherwise, meaning no call mode or a
        /// save-for-later call, it checks sent_message__v, multichannel_activity__v and its line.
        /// The first failing check returns false.
        /// </summary>
        private async Task<bool> CheckFLSAsync()
        {
            if (_callReportService.IsCallModeEnabled && !_callReportService.IsSave4LaterCallActive)
            {
                if (_callReportService.ParentCall != null)
                {
                    // Active Call (Live or MCM)
                    var localSFDCService = ServiceLocator.Current.GetInstance<LocalSfdcDataService>();

                    // A null describe result means the object could not be described, which makes
                    // remote presenting unavailable.
                    var callMetadata = await localSFDCService.DescribeAsyncCached("call2__v");
                    if (callMetadata == null)
                    {
                        return false;
                    }

                    var callKeyMessageMetadata = await localSFDCService.DescribeAsyncCached("call2_key_message__v");
                    if (callKeyMessageMetadata == null)
                    {
                        return false;
                    }
                    
                    // Each check uses the default checkUpdateable, so every field must be both
                    // editable and creatable.
                    if (!CheckFLS(callMetadata, "remote_clm_participant_url__v")
                        || !CheckFLS(callMetadata, "remote_clm_presenter_url__v")
                        || !CheckFLS(callMetadata, "remote_clm_id__v")
                        || !CheckFLS(callMetadata, "remote_clm_uuid__v")
                        || !CheckFLS(callKeyMessageMetadata, "share_channel__v"))
                    {
                        return false;
                    }
                }
                else
                {
                    // MCM while Call is active but MCM or MCM Line not yet created
                    var requiredCallFields = new List<string>
                    {
                        "remote_clm_participant_url__v",
                        "remote_clm_presenter_url__v",
                        "remote_clm_id__v",
                        "remote_clm_uuid__v"
                    };

                    if (!_metadata.HasFieldsFLS("call2__v", requiredCallFields))
                    {
                        return false;
                    }

                    if (!_metadata.CheckFLS("call2_key_message__v", "share_channel__v"))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // This branch also handles an active save-for-later call, not only call mode being
                // off. It requires three activity fields, with no uuid field.
                if (!_metadata.HasFieldsFLS("sent_message__v", ["multichannel_activity__v"]))
                {
                    return false;
                }
                var requiredFields = new List<string>
                {
                    "remote_clm_participant_url__v",
                    "remote_clm_presenter_url__v",
                    "remote_clm_id__v"
                };
                if (!_metadata.HasFieldsFLS("multichannel_activity__v", requiredFields))
                {
                    return false;
                }

                if (!_metadata.CheckFLS("multichannel_activity_line__v", "share_channel__v"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Field names are matched case-insensitively, and a null describe or a missing field gives
        /// false. Example: a field that is creatable but not editable fails by default, and passes
        /// with checkUpdateable false.
        /// </summary>
        private bool CheckFLS(global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult describeSObject, string fieldName, bool checkUpdateable = true)
        {
            var field = describeSObject?.Fields.FirstOrDefault(x => string.Equals(x.Name, fieldName, StringComparison.OrdinalIgnoreCase));
            return field != null && (!checkUpdateable || field.Editable) && field.Creatable;
        }

        private bool CheckMeetingType()
        {
            return _meetingContext == null || _meetingContext.OperationType != HostOperationType.External;
        }

        private async Task CleanUp()
        {
            // The session is closed before the subscriptions are disposed, so state pushes during
            // the close still reach any observers.
            await CloseSession();
            CleanupRxDisposables();
        }

        private void OnPresentRemotelyShareModalChanged(bool isShareModalOpen)
        {
            // The property is set before OnNext so subscribers that read it back see the new
            // value.
            IsRemoteClmSessionShareModalOpen = isShareModalOpen;
            _isRemoteClmSessionShareModalOpenSubject.OnNext(IsRemoteClmSessionShareModalOpen);
        }

        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x => x.Dispose());
            _rxDisposables.Clear();
        }

        /// <summary>
        /// The lifecycle runs Connect, then the socket's OnConnect, then a subscribe to create the
        /// session, then OnSessionCreate. That handler subscribes to the participants,
        /// presenter-state and command topics, sends extra session info and completes the connect
        /// promise. OpenPresentation, ConnectPresenter and GoToSlide work only after that, and
        /// Close ends it.
        /// </summary>
        private class RemoteClmSession : IRemoteClmSession
        {
            /// <summary>
            /// Keyed by participant id. A repeated join with the same id replaces the stored entry.
            /// </summary>
            private readonly Dictionary<string, IRemoteClmParticipant> _participants = new();

            private IStompClient _stompClient;
            private readonly ILogWrapper _logger;
            /// <summary>
            /// At most one of _callId and _lastSessionUUID is non-empty after
            /// UpdateLastSessionInfo. GetHeaders sends only the non-blank ones.
            /// </summary>
            private string _callId;
            private string _lastSessionUUID;
            private IRemoteClmPresentationInfo _presInfo;
            private readonly IMediaUtils _mediaUtils;
            private readonly IFileSystemService _fileService;
            private ICallReportService _callReportService;
            /// <summary>
            /// -1 means no slide yet. It is used to skip duplicate go-to-slide sends and to replay
            /// the current slide when participants join.
            /// </summary>
            private int _lastSlideIdx;
            private IUserInfoProvider _userInfoProvider;
            private ITortenexCommonProvider _tortenexCommonProvider;
            
            /// <summary>
            /// Completed with true by OnSessionCreate on success, and with false on a failed create
            /// or CancelConnect. IsConnecting is derived from the status of its task.
            /// </summary>
            private TaskCompletionSource<bool> _connectPromise;

            private const long InterlockedTrue = 1;
            private const long InterlockedFalse = 0;
            /// <summary>
            /// These flags are read and written only through Interlocked because socket callbacks
            /// touch them. Neither flag is ever reset, so a cancelled or closed instance stays that
            /// way.
            /// </summary>
            private long _isConnectCancelled = InterlockedFalse;
            private long _isSessionClosed = InterlockedFalse;

            /// <summary>
            /// Created in the constructor with initial values false, since the presenter starts
            /// Disconnected and the connection is not yet marked lost.
            /// </summary>
            private readonly BehaviorSubject<bool> _isConnectionLostSubject;
            private readonly BehaviorSubject<bool> _isPresenterConnectedSubject;

            private PresenterStates _presenterState = PresenterStates.Disconnected;
            private bool _isConnectionLost;
            
            private readonly SessionContextProvider _sessionContext;
            private string _presId;
            private string _presName;
            private Account _account;
            
            /// <summary>
            /// Lets concurrent Close calls, from socket callbacks through CheckIsCancelled and from
            /// the outer service, run one after another. A later call finds _stompClient null and
            /// returns.
            /// </summary>
            private readonly SemaphoreSlim _closeSessionLock = new(1, 1);


            /// <summary>
            /// Collaborators are resolved from the service locator, apart from the session context.
            /// </summary>
            public RemoteClmSession(SessionContextProvider sessionContext)
            {
                _sessionContext = sessionContext;
                _logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
                _mediaUtils = ServiceLocator.Current.GetInstance<IMediaUtils>();
                _fileService = ServiceLocator.Current.GetInstance<IFileSystemService>();
                _callReportService = ServiceLocator.Current.GetInstance<ICallReportService>();
                _isPresenterConnectedSubject = new BehaviorSubject<bool>(IsPresenterConnected);
                _isConnectionLostSubject = new BehaviorSubject<bool>(IsSocketConnectionLost);
                ResetLastSlideIndex();
            }

            /// <summary>
            /// Needs an open session, but not a connected presenter. Reopening the current
            /// presentation id returns true without resending. A different one resets the slide
            /// index and sends its metadata, and SendMetadata records it as the active
            /// presentation.
            /// </summary>
            public async Task<bool> OpenPresentation(IRemoteClmPresentationInfo presInfo)
            {
                if (!CheckSession(false)) return false;
                if (_presInfo?.Pres.Id == presInfo.Pres.Id) return true;
                ResetLastSlideIndex();
                await SendMetadata(presInfo);
                return true;
            }

            private void ResetLastSlideIndex()
            {
                _lastSlideIdx = -1;
            }

            /// <summary>
            /// Handlers are cleared first so nothing more reaches the UI. TrySetResult completes a
            /// pending connect with false, and does nothing if it has already completed. Setting
            /// the flag makes later socket callbacks close the session.
            /// </summary>
            public void CancelConnect()
            {
                DisconnectContainerNotifications();
                _connectPromise?.TrySetResult(false);
                Interlocked.Exchange(ref _isConnectCancelled, InterlockedTrue);
            }

            /// <summary>
            /// Called at the top of every socket callback, so a cancelled session closes itself on
            /// its next incoming event instead of processing it.
            /// </summary>
            private async Task<bool> CheckIsCancelled()
            {
                if (IsConnectCancelled)
                {
                    await Close();
                    return true;
                }

                return false;
            }

            private bool IsConnectCancelled => Interlocked.Read(ref _isConnectCancelled) == InterlockedTrue;

            private bool IsSessionClosed => Interlocked.Read(ref _isSessionClosed) == InterlockedTrue;

            /// <summary>
            /// If the user info or common settings are unavailable, it throws after the new promise
            /// has been created. The returned task completes later through OnSessionCreate or
            /// CancelConnect, not when this method returns.
            /// </summary>
            public Task<bool> Connect(string presId, string presName, Account account)
            {
                if (IsConnectCancelled)
                {
                    return Task.FromResult(false);
                }

                if (IsOpen)
                {
                    return Task.FromResult(true);
                }

                if (IsConnecting)
                {
                    _logger.Error("Connect() is in progress");
                    // A second caller shares the pending connect's result instead of opening
                    // another socket.
                    return _connectPromise.Task;
                }

                // A fresh promise for each new connect; a Connect while one is in progress
                // returns the pending task above instead.
                _connectPromise = new TaskCompletionSource<bool>();

                _presId = presId;
                _presName = presName;
                _account = account;

                // Captures which call or saved activity the session belongs to before any headers
                // are built.
                UpdateLastSessionInfo();

                _userInfoProvider = ServiceLocator.Current.GetInstance<IUserInfoProvider>();
                if (!_userInfoProvider.AreSettingsAvailable)
                {
                    throw new Exception("User Info is NOT available");
                }
                
                _tortenexCommonProvider = ServiceLocator.Current.GetInstance<ITortenexCommonProvider>();
                if (!_tortenexCommonProvider.AreSettingsAvailable)
                {
                    throw new Exception("Common Settings are NOT available");
                }

                // One client per open lifetime. Close unhooks and nulls it, so the next Connect
                // builds a new one with fresh handlers.
                if (_stompClient == null)
                {
                    // Only the DNS host of the configured server is kept. Its scheme, port and
                    // path are replaced by wss and the fixed presenter path.
                    var url = new Uri(_tortenexCommonProvider.Settings.HcpServer).DnsSafeHost;
                    _stompClient = new StompClient("wss://" + url + "/api/v4/engage/engage-remote/presenter");
                    _stompClient.OnConnect += StompClient_OnConnect;
                    _stompClient.OnReconnect += StompClient_OnReconnect;
                    _stompClient.OnError += StompClient_OnError;
                    _stompClient.OnClose += StompClient_OnClose;
                }

                // SessionInfo is cleared so that StompClient_OnConnect subscribes for a new
                // session once the socket opens.
                if (_stompClient.StompState != StompConnectionState.Open)
                {
                    SessionInfo = null;
                    // Not awaited. The outcome arrives through StompClient_OnConnect and
                    // OnSessionCreate.
                    _stompClient.ConnectAsync(GetHeaders());
                }

                return _connectPromise.Task;
            }

            /// <summary>
            /// A save-for-later call reuses the remote session uuid stored on its saved activity,
            /// when there is one. A live call supplies its call id, and outside call mode both stay
            /// empty.
            /// </summary>
            private void UpdateLastSessionInfo()
            {
                _lastSessionUUID = string.Empty;
                _callId = string.Empty;

                if (_callReportService.IsCallModeEnabled)
                {
                    if (_callReportService.IsSave4LaterCallActive)
                    {
                        if (_callReportService.Save4LaterMCA is {remote_clm_uuid__v: not null} mca)
                        {
                            _lastSessionUUID = mca.remote_clm_uuid__v;
                        }
                    }
                    else
                    {
                        _callId = _callReportService.CallId;
                    }
                }
            }

            private void StompClient_OnReconnect(object sender, ReconnectionInfo e)
            {
            }

            private void StompClient_OnClose(object sender, DisconnectionInfo e)
            {
                // Only a lost connection sets the flag; a normal close leaves it unchanged.
                if (e.Type == DisconnectionType.Lost)
                {
                    IsSocketConnectionLost = true;
                }
            }

            private void StompClient_OnError(object sender, StompMessage e)
            {
                _logger.Warn(e.Command + "\n" + e.Body);
            }

            /// <summary>
            /// After a reconnect the lost flag is cleared. A new session is requested only when
            /// none exists, so reconnecting with an open session keeps it.
            /// </summary>
            private async void StompClient_OnConnect(object sender, StompMessage e)
            {
                if (await CheckIsCancelled())
                {
                    return;
                }

                IsSocketConnectionLost = false;
                if (SessionInfo == null)
                {
                    await _stompClient.SubscribeAsync("/v4/create/session", GetHeaders(), OnSessionCreate);
                }
            }

            /// <summary>
            /// A TaskCompletionSource task stays WaitingForActivation until it is set. This is
            /// therefore true from Connect until the promise completes, and false when no connect
            /// has started.
            /// </summary>
            public bool IsConnecting =>
                _connectPromise?.Task is {Status: TaskStatus.Created or TaskStatus.WaitingForActivation or TaskStatus.WaitingToRun or TaskStatus.Running or TaskStatus.WaitingForChildrenToComplete};

            /// <summary>
            /// Handlers are cleared before anything else. If a session is open, it subscribes to
            /// the session's close destination, which triggers OnSessionClose, and then polls. The
            /// socket is disconnected, the client is unhooked and dropped, and any exception is
            /// only logged.
            /// </summary>
            public async Task Close()
            {
                try
                {
                    await _closeSessionLock.WaitAsync();

                    DisconnectContainerNotifications();

                    if (_stompClient == null)
                    {
                        return;
                    }

                    if (_stompClient.StompState == StompConnectionState.Open)
                    {
                        if (IsOpen)
                        {
                            // SessionInfo is still set here; it is cleared only after the wait
                            // below.
                            await _stompClient.SubscribeAsync($"/v4/update/session/{SessionInfo.sessionUUID}/close", GetHeaders(), OnSessionClose);

                            const int closeWaitMs = 2000;
                            const int checkWaitMs = 100;
                            var elapsedWait = 0;
                            // Polls every 100 ms for up to 2000 ms and stops early on close or a
                            // lost socket. Example: if the close reply lands at 350 ms, the checks
                            // at 0, 100, 200 and 300 ms fail, so the loop exits after four delays,
                            // about 400 ms.
                            while (!IsSessionClosed && elapsedWait < closeWaitMs && !IsSocketConnectionLost)
                            {
                                elapsedWait += checkWaitMs;
                                await Task.Delay(checkWaitMs);
                            }

                            SessionInfo = null;
                        }

                        // Runs whenever the socket is open, even when the session never opened,
                        // such as a cancel during connect.
                        await _stompClient.DisconnectAsync();
                    }

                    _stompClient.OnConnect -= StompClient_OnConnect;
                    _stompClient.OnReconnect -= StompClient_OnReconnect;
                    _stompClient.OnError -= StompClient_OnError;
                    _stompClient.OnClose -= StompClient_OnClose;
                    // Nulling the client makes later Close calls return early and lets a new
                    // Connect build a fresh client.
                    _stompClient = null;
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                finally
                {
                    _closeSessionLock.Release();
                }
            }

            /// <summary>
            /// The container's callbacks are single assigned delegates, so clearing them detaches
            /// every listener at once.
            /// </summary>
            private void DisconnectContainerNotifications()
            {
                PresenterStateHandler = null;
                SlideChangedHandler = null;
                ParticipantJoinedHandler = null;
                ParticipantLeftHandler = null;
            }

            /// <summary>
            /// Sends an empty body. The presenter's state comes back asynchronously through the
            /// presenter-state topic, not from this call.
            /// </summary>
            public async Task ConnectPresenter()
            {
                if (IsPresenterConnected)
                {
                    _logger.Error("Presenter is already Connected");
                    return;
                }

                if (!IsOpen)
                {
                    _logger.Error("RemoteClm Session is not Open");
                    return;
                }

                await _stompClient.SendAsync("", $"/v4/session/{SessionInfo.sessionUUID}/connection", GetHeaders());
            }

            /// <summary>
            /// Returns an empty string when the session is not open or has no presenter URL.
            /// Otherwise the vault endpoint, session token and session uuid are set as query
            /// parameters, overwriting any parameters of the same names.
            /// </summary>
            public string GetPresenterUrl()
            {
                if (!CheckSession(false) || string.IsNullOrWhiteSpace(SessionInfo.presenterUrl))
                {
                    return string.Empty;
                }

                var builder = new UriBuilder(SessionInfo.presenterUrl);

                var query = HttpUtility.ParseQueryString(builder.Query);

                query["vaultEndpoint"] = _sessionContext?.AuthContext?.RestApiParams?.XVaultEndPoint;
                query["vaultSession"] = _sessionContext?.AuthContext?.RestApiParams?.SecurityToken;
                query["sessionId"] = SessionInfo.sessionUUID;

                // The query string is rebuilt from the parsed collection, which URL-encodes the
                // values.
                builder.Query = query.ToString();
                return builder.ToString();
            }

            /// <summary>
            /// Needs a connected presenter. A negative index, including the -1 no-slide value, is
            /// logged and dropped.
            /// </summary>
            public async Task GoToSlide(int slideIdx, bool forceSelection = false)
            {
                if (!CheckSession())
                {
                    return;
                }

                if (slideIdx < 0)
                {
                    _logger.Error($"GoToSlide() - slideIdx {slideIdx} is invalid");
                    return;
                }

                // Example: after slide 2 has been sent, GoToSlide(2) sends nothing while
                // GoToSlide(2, true) resends it.
                if (forceSelection || _lastSlideIdx != slideIdx)
                {
                    // Recorded before sending, so a failed send still counts as the last slide.
                    _lastSlideIdx = slideIdx;
                    await SendCommand("go-to-slide", new JObject
                    {
                        ["index"] = slideIdx,
                        ["presentationId"] = _presInfo.Pres.Id
                    });
                }
            }

            /// <summary>
            /// The session's owner assigns these; DisconnectContainerNotifications clears all four.
            /// </summary>
            public EventHandler<PresenterStates> PresenterStateHandler { get; set; }
            public EventHandler<int> SlideChangedHandler { get; set; }
            public EventHandler<IRemoteClmParticipant> ParticipantJoinedHandler { get; set; }
            public EventHandler<IRemoteClmParticipant> ParticipantLeftHandler { get; set; }
            public IRemoteClmSessionInfo SessionInfo { get; private set; }

            public bool IsOpen => SessionInfo?.IsOpen ?? false;

            /// <summary>
            /// Every assignment pushes IsPresenterConnected, even when the state did not change.
            /// </summary>
            public PresenterStates PresenterState
            {
                get => _presenterState;
                private set
                {
                    _presenterState = value;
                    _isPresenterConnectedSubject.OnNext(IsPresenterConnected);
                }
            }

            /// <summary>
            /// Both conditions are needed: the server must report the presenter as connected and
            /// the socket must not be marked lost.
            /// </summary>
            public bool IsPresenterConnected => PresenterState == PresenterStates.Connected && !IsSocketConnectionLost;

            public IObservable<bool> IsPresenterConnectedObservable => _isPresenterConnectedSubject.AsObservable();

            /// <summary>
            /// Presenter connectivity depends on this flag, so both subjects are pushed on every
            /// assignment.
            /// </summary>
            public bool IsSocketConnectionLost
            {
                get => _isConnectionLost;
                private set
                {
                    _isConnectionLost = value;
                    _isConnectionLostSubject.OnNext(value);
                    _isPresenterConnectedSubject.OnNext(IsPresenterConnected);
                }
            }

            public IObservable<bool> IsSocketConnectionLostObservable => _isConnectionLostSubject.AsObservable();

            /// <summary>
            /// A live view over the dictionary; it changes as participants join and leave.
            /// </summary>
            public IEnumerable<IRemoteClmParticipant> Participants => _participants.Values;

            public IRemoteClmPresentationInfo ActivePresentationInfo => _presInfo;

            /// <summary>
            /// Wraps a command as a type and data envelope. Example: go-to-slide for index 3 sends
            /// type "go-to-slide" with data holding index 3 and the active presentation id.
            /// </summary>
            private async Task SendCommand(string commandType, JObject commandData)
            {
                var commandMsg = new JObject
                {
                    ["type"] = commandType,
                    ["data"] = commandData
                };

                await _stompClient.SendAsync(commandMsg, $"/v4/session/{SessionInfo.sessionUUID}/command", GetHeaders());
            }

            /// <summary>
            /// Built fresh for every send, so it always carries the current token and endpoint. The
            /// call-id and session-uuid headers are added only when non-blank.
            /// </summary>
            private Dictionary<string, string> GetHeaders()
            {
                var headers = new Dictionary<string, string>
                {
                    {"X-Vault-Session", _sessionContext?.AuthContext?.RestApiParams?.SecurityToken},
                    {"X-Vault-Endpoint", _sessionContext?.AuthContext?.RestApiParams?.XVaultEndPoint},
                    {"capabilityLevel", "3"},
                    {"pres-id", _presId},
                    {"pres-name", _presName},
                };

                if (!string.IsNullOrWhiteSpace(_callId))
                {
                    headers.Add("call-id", _callId);
                }

                if (!string.IsNullOrWhiteSpace(_lastSessionUUID))
                {
                    headers.Add("session-uuid", _lastSessionUUID);
                }

                return headers;
            }
            
            /// <summary>
            /// SessionInfo is set before the topic subscriptions because their paths use its uuid,
            /// and SendExtraSessionInfo returns early unless IsOpen. A reply without "data"
            /// completes the connect with false. An exception is only logged, because this is an
            /// async void handler.
            /// </summary>
            private async void OnSessionCreate(object sender, StompMessage session)
            {
                try
                {
                    if (await CheckIsCancelled())
                    {
                        return;
                    }

                    // The payload sits under "data". A body that is not a JSON object yields null
                    // and is treated as a failed create.
                    var data = (JsonConvert.DeserializeObject(session.Body) as JObject)?["data"];
                    if (data != null)
                    {
                        var sessionInfo = data.ToObject<RemoteClmSessionInfo>();

                        SessionInfo = sessionInfo;
                        ResetLastSlideIndex();

                        await _stompClient.SubscribeAsync($"/topic/v4/session/{SessionInfo.sessionUUID}/participants", GetHeaders(), OnParticipantsJoin);
                        await _stompClient.SubscribeAsync($"/topic/v4/session/{SessionInfo.sessionUUID}/presenter-state", GetHeaders(), OnSessionPresenterStateChange);
                        await _stompClient.SubscribeAsync($"/topic/v4/session/{SessionInfo.sessionUUID}/command", GetHeaders(), OnSessionCommand);
                        await SendExtraSessionInfo();
                        
                        // Completes the pending Connect only after the subscriptions and extra
                        // info are sent, so callers see a fully set-up session.
                        _connectPromise?.TrySetResult(true);
                    }
                    else
                    {
                        _logger.Warn("RemoteCLM Session creation failed - " + session.Body ?? string.Empty);
                        _connectPromise?.TrySetResult(false);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }

            /// <summary>
            /// Needs an open session, and by default a connected presenter too. Each failure is
            /// logged before returning false.
            /// </summary>
            private bool CheckSession(bool checkPresenterConnected =  true)
            {
                if (IsOpen)
                {
                    if (checkPresenterConnected && !IsPresenterConnected)
                    {
                        _logger.Error("Presenter is not Connected");
                        return false;
                    }

                    return true;
                }

                _logger.Error("RemoteClm Session is not Open");
                return false;
            }

            /// <summary>
            /// A slide is skipped when its key message is not among KeyMessages or when its media
            /// type cannot be resolved. The presentation is still sent, possibly with no assets.
            /// </summary>
            private async Task SendMetadata(IRemoteClmPresentationInfo presInfo)
            {
                if (!IsOpen)
                {
                    return;
                }

                _presInfo = presInfo;

                var slides = new JArray();
                foreach (var slide in _presInfo.Slides)
                {
                    // Key messages are matched by id, ignoring case; the first match wins.
                    var keyMsg = _presInfo.KeyMessages.FirstOrDefault(x => x.KeyMessageId.Equals(slide.KeyMessage.KeyMessageId, StringComparison.OrdinalIgnoreCase));
                    if (keyMsg == null) continue;

                    if (GetMediaInfo(keyMsg, out var mediaType, out var contentUrl))
                    {
                        var slideJObj = new JObject
                        {
                            ["name"] = slide.Name,
                            ["displayOrder"] = slide.DisplayOrder,
                            ["mediaType"] = mediaType,
                            ["url"] = contentUrl,
                            ["slideVersion"] = keyMsg.SlideVersion,
                            ["keyMessage"] = slide.KeyMessage.KeyMessageId,
                            ["mediaFileName"] = keyMsg.MediaFileName,
                            ["vaultExternalId"] = keyMsg.VaultExternalId,
                            ["subPresentation"] = slide.SubPresentationId,
                            ["detailGroup"] = keyMsg.DetailGroup,
                            ["product"] = keyMsg.GetProductIds()?.FirstOrDefault()
                        };

                        slides.Add(slideJObj);
                    }
                }

                var metadataJObject = new JObject
                {
                    ["presentationId"] = _presInfo.Pres.Id,
                    ["name"] = _presInfo.Pres.Name,
                    ["assets"] = slides
                };

                await _stompClient.SendAsync(metadataJObject, $"/v4/update/session/{SessionInfo.sessionUUID}/metadata", GetHeaders());
            }

            /// <summary>
            /// When the account has neither a first nor a last name, its Name is sent as the last
            /// name. The country code comes from the machine's current region, not from the
            /// account.
            /// </summary>
            private async Task SendExtraSessionInfo()
            {
                if (!IsOpen)
                {
                    return;
                }

                var firstName = _account?.FirstName;
                var lastName = _account?.LastName;
                if (string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(lastName))
                {
                    lastName = _account?.Name; // ACC only has Name
                }

                var extraSessionInfo = new JObject
                {
                    ["sessionId"] = SessionInfo.sessionUUID,

                    ["tenantId"] = _userInfoProvider.Settings.TenantId,
                    ["presenterId"] = _sessionContext.AuthContext.VaultUserId,
                    ["presenterEmail"] = _userInfoProvider.Settings.Email,
                    ["presenterFirstName"] = _userInfoProvider.Settings.FirstName,
                    ["presenterLastName"] = _userInfoProvider.Settings.LastName,
                    ["presenterCountryCode"] = RegionInfo.CurrentRegion.TwoLetterISORegionName,

                    ["accountId"] = _account?.Id,
                    ["accountFirstName"] = firstName,
                    ["accountLastName"] = lastName,
                };

                await _stompClient.SendAsync(extraSessionInfo, $"/v4/update/session/{SessionInfo.sessionUUID}/extra-session-info", GetHeaders());
            }

            /// <summary>
            /// Maps the resolved media type to the string sent as mediaType. Invalid or
            /// unrecognised types are logged and return false, so the slide is skipped.
            /// </summary>
            private bool GetMediaInfo(LogicalKeyMessage keyMessage, out string mediaType, out string cdnPathWithoutZip)
            {
                mediaType = string.Empty;
                cdnPathWithoutZip = string.Empty;

                switch (_mediaUtils.GetMediaType(keyMessage.KeyMessageId, keyMessage.CdnPath, keyMessage.MediaFileCrc, keyMessage.MediaFileName, keyMessage.IsWebsitePresentationSupported, _fileService, out cdnPathWithoutZip))
                {
                    case MediaType.Html:
                        mediaType = "html";
                        break;
                    case MediaType.Video:
                        mediaType = "video";
                        break;
                    case MediaType.Img:
                        mediaType = "image";
                        break;
                    case MediaType.Pdf:
                        mediaType = "pdf";
                        break;
                    case MediaType.Pptx:
                        mediaType = "pptx";
                        break;
                    case MediaType.WebsitePresentation:
                        mediaType = "website";
                        break;
                    case MediaType.Invalid:
                        _logger.Error($"Invalid mediaType for KeyMessage {keyMessage.KeyMessageId} '{keyMessage.MediaFileName}'");
                        return false;
                    default:
                        _logger.Error($"Unknown mediaType for KeyMessage {keyMessage.KeyMessageId} '{keyMessage.MediaFileName}'");
                        return false;
                }

                // The content path from GetMediaType is prefixed with the media folder name only
                // for key messages that use the standard naming convention.
                if (_mediaUtils.IsKeyMsgUsingStandardNamingConvention(keyMessage.KeyMessageId, keyMessage.CdnPath, keyMessage.MediaFileCrc, keyMessage.MediaFileName))
                {
                    cdnPathWithoutZip = _mediaUtils.GetKeyMsgMediaFolderName(keyMessage.MediaFileName) + "/" + cdnPathWithoutZip;
                }
                // Every occurrence of the media file name in CdnPath is replaced by the content
                // path. Example: CdnPath c/m with file m, content path p and folder f becomes
                // c/f/p.
                cdnPathWithoutZip = keyMessage.CdnPath.Replace(keyMessage.MediaFileName, cdnPathWithoutZip);

                return true;
            }

            /// <summary>
            /// Handles a slide change that comes from the server. Only go-to-slide commands are
            /// applied: the index is recorded and SlideChangedHandler is raised without sending
            /// anything back, and other types are ignored.
            /// </summary>
            private async void OnSessionCommand(object sender, StompMessage e)
            {
                if (await CheckIsCancelled())
                {
                    return;
                }

                if (JsonConvert.DeserializeObject(e.Body) is JObject jsonResp)
                {
                    var wrapper = jsonResp["data"];
                    if (wrapper != null && wrapper["type"]?.Value<string>() == "go-to-slide")
                    {
                        var goToSlide = wrapper["data"];
                        if (goToSlide != null)
                        {
                            var index = goToSlide["index"];
                            if (index != null)
                            {
                                // Keeping the index in step means a later GoToSlide for the same
                                // slide is skipped, and newly joined participants get this slide
                                // replayed.
                                _lastSlideIdx = index.Value<int>();
                                SlideChangedHandler?.Invoke(this, _lastSlideIdx);
                            }
                        }
                    }
                }
            }
            
            /// <summary>
            /// Only "connected" and "disconnected" change the state. Any other value keeps the
            /// previous state but still raises PresenterStateHandler.
            /// </summary>
            private async void OnSessionPresenterStateChange(object sender, StompMessage e)
            {
                if (await CheckIsCancelled())
                {
                    return;
                }

                if (JsonConvert.DeserializeObject(e.Body) is JObject jsonResp)
                {
                    var wrapper = jsonResp["data"];
                    if (wrapper != null)
                    {
                        var presState = wrapper["presenterState"];
                        if (presState != null)
                        {
                            switch (presState.Value<string>())
                            {
                                case "connected":
                                    PresenterState = PresenterStates.Connected;
                                    break;
                                case "disconnected":
                                    PresenterState = PresenterStates.Disconnected;
                                    break;
                            }

                            PresenterStateHandler?.Invoke(this, PresenterState);
                        }
                    }
                }
            }

            /// <summary>
            /// Each connected entry is added or replaced and raises ParticipantJoinedHandler. Each
            /// disconnected entry is removed and raises ParticipantLeftHandler. Entries without an
            /// id are skipped.
            /// </summary>
            private async void OnParticipantsJoin(object sender, StompMessage e)
            {
                if (await CheckIsCancelled())
                {
                    return;
                }

                if (JsonConvert.DeserializeObject(e.Body) is JObject jsonResp)
                {
                    var data = jsonResp["data"];
                    if (data != null)
                    {
                        bool isPresStateUpdated = false;
                        if (data["connected"] is JArray connected && connected.HasValues)
                        {
                            foreach (var pres in connected)
                            {
                                var participant = pres.ToObject<RemoteClmParticipant>();

                                if (!string.IsNullOrWhiteSpace(participant.id))
                                {
                                    _participants[participant.id] = participant;
                                    isPresStateUpdated = true;
                                    ParticipantJoinedHandler?.Invoke(this, participant);
                                }
                            }
                        }

                        if (data["disconnected"] is JArray disconnected && disconnected.HasValues)
                        {
                            foreach (var pres in disconnected)
                            {
                                var participant = pres.ToObject<RemoteClmParticipant>();
                                if (!string.IsNullOrWhiteSpace(participant.id))
                                {
                                    _participants.Remove(participant.id);
                                    ParticipantLeftHandler?.Invoke(this, participant);
                                }
                            }
                        }

                        // When someone joined, the current slide is resent with force so that
                        // newcomers see it. Exceptions are caught because this async void handler
                        // cannot pass them on.
                        if (isPresStateUpdated)
                        {
                            try
                            {
                                await GoToSlide(_lastSlideIdx, true);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The message body is ignored. Setting the flag ends the polling loop in Close.
            /// </summary>
            private void OnSessionClose(object sender, StompMessage e)
            {
                Interlocked.Exchange(ref _isSessionClosed, InterlockedTrue);
            }

            /// <summary>
            /// Deserialised from the "data" of the create-session reply. It counts as open only
            /// when sessionUUID is non-blank.
            /// </summary>
            private class RemoteClmSessionInfo : IRemoteClmSessionInfo
            {
                [JsonProperty("sessionUUID")]
                public string sessionUUID { get; set; }

                [JsonProperty("pin")]
                public string pin { get; set; }

                [JsonProperty("presenterUrl")]
                public string presenterUrl { get; set; }

                [JsonProperty("participantUrl")]
                public string participantUrl { get; set; }

                [JsonProperty("shortParticipantUrl")]
                public string shortParticipantUrl { get; set; }

                public bool IsOpen => !string.IsNullOrWhiteSpace(sessionUUID);
            }

            /// <summary>
            /// Deserialised from the entries of the connected and disconnected arrays in
            /// participant messages. Only id is used for tracking.
            /// </summary>
            private class RemoteClmParticipant : IRemoteClmParticipant
            {
                [JsonProperty("id")]
                public string id { get; set; }

                [JsonProperty("role")]
                public string role { get; set; }

                [JsonProperty("firstName")]
                public string firstName { get; set; }

                [JsonProperty("lastName")]
                public string lastName { get; set; }
            }
        }
    }
}
