/*
 * Signs a user in and keeps the resulting server session alive. Interactive sign-in runs
 * discovery, tries a stored refresh token and otherwise falls back to a browser authorization-code
 * flow with PKCE, then trades the access token for a session. Vault sign-in posts that session id
 * to a chosen vault, loads its common settings, sync settings and user info, and registers the
 * device. A non-interactive path renews the session from a stored device id and session renewal
 * token, and EnsureAuthenticated funnels concurrent callers onto one shared reconnect task.
 * Results are mapped through SetStatus into an observable status stream, and a repeating timer
 * sends keep-alive calls and renews the session daily after a successful sign-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces.Core.Auth;
using MelneDor.Common.Applications.Interfaces.Core.Settings;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using MelneDor.Common.Wrappers;
using SeltaVo.Service;
using Vanara.PInvoke;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Auth;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core.Settings;
using Tortenex.CrmDesktop.Services.Interfaces;
using HttpClient = System.Net.Http.HttpClient;
using Vault = Tortenex.CrmDesktop.Common.Models.Auth.Vault;
using Timer = System.Timers.Timer;

namespace Tortenex.CrmDesktop.Services.Core.Auth;

public sealed class AuthService
    : IAuthService, IService, IDisposable
{
    /// <summary>
    /// Publishes true while one of the three public sign-in methods is running. It starts at false,
    /// and because a BehaviorSubject replays its latest value, a new subscriber sees the idle state
    /// at once.
    /// </summary>
    private readonly BehaviorSubject<bool> _isAuthenticatingSubject = new(false);
    /// <summary>
    /// Read and written only while _isAuthenticatingSemaphore is held. A caller that finds it true
    /// gets an in-progress result immediately instead of waiting for the running sign-in.
    /// </summary>
    private bool _isAuthenticating;
    /// <summary>
    /// Count of one, held only for the check-and-set of _isAuthenticating and for its reset, never
    /// for the whole sign-in.
    /// </summary>
    private readonly SemaphoreSlim _isAuthenticatingSemaphore = new(1, 1);
    private readonly IAuthTokenService _tokenService;
    /// <summary>
    /// One generator per service instance. The code challenge sent in RequestAuthCodeThroughBrowser
    /// and the verifier sent in RequestTokensAsync both come from this same instance, so they form
    /// a matching pair.
    /// </summary>
    private readonly PkceGenerator _pkceGenerator = new();

    private readonly IDialogService _dialogService;
    private readonly IAppArgumentService _appArgumentService;
    private readonly IAuthProvider _authProvider;
    private readonly INetworkWrapper _networkWrapper;
    private readonly IMessageService _messageService;
    private readonly AuthSettings _authSettings;
    private readonly ITortenexCommonProvider _tortenexCommonProvider;

    private readonly TortenexSyncCommonProvider _tortenexSyncCommonProvider;

    private readonly DeviceRegistrationService _deviceRegistrationService;
    private readonly ILogWrapper _logger;
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IAppSettingsService _appSettingsService;
    /// <summary>
    /// Reports NoInternetConnection until the first SetStatus call replaces it.
    /// </summary>
    private readonly BehaviorSubject<AuthStatusType> _authStatusSubject = new(AuthStatusType.NoInternetConnection);

    /// <summary>
    /// Shared client instance; CallSessionKeepAlive changes its
    /// DefaultRequestHeaders.ConnectionClose, which affects every request sent through it while
    /// set.
    /// </summary>
    private readonly HttpClientWithProxyCredentials _httpClient = HttpClientInstanceAuth.Instance;


    public IObservable<bool> IsAuthenticatingObservable => _isAuthenticatingSubject.AsObservable();
    public IObservable<AuthStatusType> AuthStatusObservable => _authStatusSubject.AsObservable();
    public AuthStatusType CurrentAuthStatus => _authStatusSubject.Value;

    /// <summary>
    /// Created stopped; Start is called only after a successful sign-in, and ClearSession and
    /// DeleteSessionAndSessionRenewalToken stop it.
    /// </summary>
    private readonly Timer _keepAliveTimer;

    /// <summary>
    /// Set by RenewSession before it sends its request. MinValue makes the first timer tick trigger
    /// an automatic renewal.
    /// </summary>
    private DateTime _lastSessionRenew = DateTime.MinValue;
    private const int ReauthenticationCancelSeconds = 120;
    /// <summary>
    /// Set to the current time whenever the session-expired dialog closes without the primary
    /// button.
    /// </summary>
    private DateTime _lastReauthenticationCancel = DateTime.MinValue;
    /// <summary>
    /// Nine minutes, which the constructor converts to 540,000 milliseconds for the timer interval.
    /// </summary>
    private const int KeepAliveIntervalMinutes = 9;
    /// <summary>
    /// A timer tick triggers AutoRenewSession only when more than this many days have passed since
    /// _lastSessionRenew.
    /// </summary>
    private const int AutoSessionRenewDays = 1;

    /// <summary>
    /// The reconnect started by EnsureAuthenticated. Callers that arrive while it is still running
    /// await this same task, so concurrent failures lead to one reconnect, not one per caller.
    /// </summary>
    private Task<AuthAggregatedReport> _reconnectOn401or403Task;
    /// <summary>
    /// Guards the read-and-replace of _reconnectOn401or403Task so two callers cannot both see it
    /// finished and start two reconnects.
    /// </summary>
    private SemaphoreSlim _reconnectTaskSemaphore = new SemaphoreSlim(1, 1);

    public AuthService(AuthSettings authSettings,
        ITortenexCommonProvider tortenexCommonProvider,
        IUserInfoProvider userInfoProvider,
        TortenexSyncCommonProvider tortenexSyncCommonProvider,
        DeviceRegistrationService deviceRegistrationService,
        IAuthTokenService tokenService, IDialogService dialogService, IAppArgumentService appArgumentService,
        IAuthProvider authProvider,
        INetworkWrapper networkWrapper, IMessageService messageService, ILogWrapper logger,
        IAppSettingsService appSettingsService)

    {
        _tokenService = tokenService;
        _dialogService = dialogService;
        _appArgumentService = appArgumentService;
        _authProvider = authProvider;
        _networkWrapper = networkWrapper;
        _messageService = messageService;
        _authSettings = authSettings;
        _tortenexCommonProvider = tortenexCommonProvider;
        _userInfoProvider = userInfoProvider;
        _tortenexSyncCommonProvider = tortenexSyncCommonProvider;
        _deviceRegistrationService = deviceRegistrationService;
        _logger = logger;
        _appSettingsService = appSettingsService;

        // AutoReset keeps the timer firing every interval until it is stopped, rather than once.
        _keepAliveTimer = new Timer
        {
            AutoReset = true,
            Interval = TimeSpan.FromMinutes(KeepAliveIntervalMinutes).TotalMilliseconds
        };
        // Detached again in Dispose before the timer is disposed.
        _keepAliveTimer.Elapsed += OnKeepAliveTimerElapsed;
    }

    /// <summary>
    /// Drops the local session state only and sends nothing to the server, unlike
    /// DeleteSessionAndSessionRenewalToken, which also ends the session there and revokes the
    /// device id.
    /// </summary>
    public async Task ClearSession()
    {
        // Stopped first so no further ticks send keep-alive calls for the session being cleared.
        _keepAliveTimer.Stop();
        _authProvider.SetVaultAuthResult(null);
        _authProvider.SetAuthResult(null);
        _logger.Info($"{nameof(AuthService)}.{nameof(ClearSession)}() completed.");
    }

    /// <summary>
    /// Wraps a bare error code in a result. As a side effect, SetStatus publishes the matching
    /// status.
    /// </summary>
    private AuthResult? GetAuthResult(AuthErrorCode errorCode)
    {
        return new AuthResult(SetStatus(errorCode));
    }

    private VaultAuthResult? GetVaultAuthResult(VaultAuthErrorCode errorCode)
    {
        return new VaultAuthResult(SetStatus(errorCode));
    }

    /// <summary>
    /// Maps an auth error code onto the published status and returns the code unchanged, so callers
    /// can wrap it in one expression. Success and AuthInProgress both count as Authorized. Every
    /// code not listed, such as ExchangeRefreshForAccessTokenError, falls to the default and
    /// reports Unauthorized, the same as NoToken or UserCancelled.
    /// </summary>
    private AuthErrorCode SetStatus(AuthErrorCode errorCode)
    {
        switch (errorCode)
        {
            case AuthErrorCode.Success:
            case AuthErrorCode.AuthInProgress:
                _authStatusSubject.OnNext(AuthStatusType.Authorized);
                break;
            case AuthErrorCode.NetworkNotAvailable:
                _authStatusSubject.OnNext(AuthStatusType.NoInternetConnection);
                break;
            case AuthErrorCode.ServerError:
                _authStatusSubject.OnNext(AuthStatusType.ServerError);
                break;
            case AuthErrorCode.DiscoveryDataError:
            case AuthErrorCode.NoAuthCode:
            case AuthErrorCode.NoToken:
            case AuthErrorCode.NoSessionId:
            case AuthErrorCode.NullUserName:
            case AuthErrorCode.UserCancelled:
            case AuthErrorCode.UnableToRenewSession:
            case AuthErrorCode.ReauthenticationCancelled:
            case AuthErrorCode.ManuallyLoggedOut:
            case AuthErrorCode.AuthFailed:
            default:
                _authStatusSubject.OnNext(AuthStatusType.Unauthorized);
                break;
        }

        return errorCode;
    }

    /// <summary>
    /// Vault variant of the mapping. Every code other than success, in-progress and network loss
    /// becomes ServerError, so, for example, InvalidUserName or NoSessionId from
    /// DoVaultAuthenticate show as ServerError, not Unauthorized.
    /// </summary>
    private VaultAuthErrorCode SetStatus(VaultAuthErrorCode errorCode)
    {
        switch (errorCode)
        {
            case VaultAuthErrorCode.Success:
            case VaultAuthErrorCode.VaultAuthInProgress:
                _authStatusSubject.OnNext(AuthStatusType.Authorized);
                break;
            case VaultAuthErrorCode.NetworkNotAvailable:
                _authStatusSubject.OnNext(AuthStatusType.NoInternetConnection);
                break;
            case VaultAuthErrorCode.ServerError:
            default:
                _authStatusSubject.OnNext(AuthStatusType.ServerError);
                break;
        }

        return errorCode;
    }

    /// <summary>
    /// Ends the session on the server, clears both results locally and revokes the stored device
    /// id. DeleteSession must run before SetAuthResult(null) because it reads
    /// _authProvider.SessionId. Its failures are logged and return false, which is ignored here, so
    /// local state is cleared either way.
    /// </summary>
    public async Task DeleteSessionAndSessionRenewalToken()
    {
        _keepAliveTimer.Stop();
        await DeleteSession(_authProvider.SessionId, _appSettingsService.AppSettingsProvider.VaultDns);
        _authProvider.SetVaultAuthResult(null);
        _authProvider.SetAuthResult(null);
        // Without a stored device id, DoAuthenticateNonInteractive returns UnableToRenewSession.
        // The next vault sign-in generates a fresh GUID for registration.
        await _tokenService.DeleteAndRevokeForCurrentUser(new[] { CredentialType.DeviceId });
        _logger.Info($"{nameof(AuthService)}.{nameof(DeleteSessionAndSessionRenewalToken)}() completed.");
    }

    /// <summary>
    /// Interactive sign-in guarded by the shared in-progress flag. If any of the three guarded
    /// sign-ins is already running, this returns AuthInProgress at once, which SetStatus reports as
    /// Authorized.
    /// </summary>
    public async Task<AuthResult?> Authenticate(string userName)
    {
        try
        {
            await _isAuthenticatingSemaphore.WaitAsync();
            if (_isAuthenticating)
            {
                return GetAuthResult(AuthErrorCode.AuthInProgress);
            }

            // Set before the semaphore is released, so a concurrent caller acquiring it next sees
            // true.
            _isAuthenticating = true;
        }
        finally
        {
            _isAuthenticatingSemaphore.Release();
        }

        // The sign-in itself runs outside the semaphore, so callers that hit the in-progress check
        // are not blocked for the length of a browser sign-in.
        try
        {
            _isAuthenticatingSubject.OnNext(true);
            var result = await DoAuthenticate(userName);
            // The result is handed to the provider even when it only carries a failure code.
            _authProvider.SetAuthResult(result);
            if (result?.ErrorCode == AuthErrorCode.Success)
            {
                // Keep-alive ticks start only after a successful sign-in.
                _keepAliveTimer.Start();
            }

            return result;
        }
        finally
        {
            // Reset in finally and under the semaphore, so an exception in DoAuthenticate cannot
            // leave the flag stuck at true. Observers receive false only after the flag is
            // cleared.
            await _isAuthenticatingSemaphore.WaitAsync();
            _isAuthenticating = false;
            _isAuthenticatingSemaphore.Release();
            _isAuthenticatingSubject.OnNext(false);
        }
    }


    /// <summary>
    /// Returns true when the current session is confirmed by the server; otherwise it reconnects.
    /// It first checks the network and sends a keep-alive. Under _reconnectTaskSemaphore it then
    /// repeats that check, checks that the vault is reachable and starts a reconnect. Callers
    /// arriving while a reconnect is running skip the block and await the same task.
    /// </summary>
    public async Task<bool> EnsureAuthenticated(bool showConfirmationDialog)
    {
        var networkWrapper = CommonServiceLocator.ServiceLocator.Current.GetInstance<INetworkWrapper>();
        if (!networkWrapper.IsNetworkAvailable())
        {
            SetStatus(AuthErrorCode.NetworkNotAvailable);
            _logger.Error("Can't authenticate, no internet connection.");
            return false;
        }

        var authenticated = _authProvider.IsAuthenticated;
        if (authenticated)
        {
            // The provider's flag alone is not enough; the server must also accept a keep-alive on
            // the session.
            authenticated = await CallSessionKeepAlive();
        }

        if (authenticated)
        {
            SetStatus(AuthErrorCode.Success);
            return true;
        }

        try
        {
            await _reconnectTaskSemaphore.WaitAsync();
            // A new reconnect starts only when none exists or the previous one has completed; a
            // running one is reused by every caller.
            if (_reconnectOn401or403Task == null || _reconnectOn401or403Task.IsCompleted)
            {
                // Checked again because a reconnect by another caller may have finished between
                // the first check and acquiring the semaphore.
                authenticated = _authProvider.IsAuthenticated;
                if (authenticated)
                {
                    authenticated = await CallSessionKeepAlive();
                }

                if (authenticated)
                {
                    SetStatus(AuthErrorCode.Success);
                    return true;
                }

                // When no vault URL is known yet, HasInternetConnectionToVault returns false, so
                // this path reports NoInternetConnection.
                if (!await HasInternetConnectionToVault())
                {
                    SetStatus(AuthErrorCode.NetworkNotAvailable);
                    _logger.Error("Can't authenticate, no internet connection.");
                    return false;
                }


                // Started but not awaited inside the lock, so the semaphore is released quickly
                // and other callers can join the same task.
                _reconnectOn401or403Task = ReconnectOn401or403(showConfirmationDialog);
            }
        }
        finally
        {
            _reconnectTaskSemaphore.Release();
        }

        // Awaited after release; every waiting caller observes the same aggregated report.
        return (await _reconnectOn401or403Task).IsOk();
    }

    /// <summary>
    /// Renews a session from stored credentials without a browser, under the same in-progress guard
    /// as Authenticate. Unlike Authenticate, an exception is caught here and reported as
    /// NoSessionId, which maps to Unauthorized.
    /// </summary>
    public async Task<AuthResult?> AuthenticateNonInteractive(string userName, string vaultDns, string vaultId,
        string userId)
    {
        try
        {
            await _isAuthenticatingSemaphore.WaitAsync();
            if (_isAuthenticating)
            {
                return GetAuthResult(AuthErrorCode.AuthInProgress);
            }

            _isAuthenticating = true;
        }
        finally
        {
            _isAuthenticatingSemaphore.Release();
        }

        try
        {
            _isAuthenticatingSubject.OnNext(true);
            var result = await DoAuthenticateNonInteractive(userName, vaultDns, vaultId, userId);
            _authProvider.SetAuthResult(result);
            if (result?.ErrorCode == AuthErrorCode.Success)
            {
                _keepAliveTimer.Start();
            }

            _logger.Error("AuthenticateNonInteractive result: " + result?.ErrorCode + ".");
            return result;
        }
        catch (Exception e)
        {
            _logger.Error($"AuthenticateNonInteractive failed due to exception: {e}.");
            return GetAuthResult(AuthErrorCode.NoSessionId);
        }
        finally
        {
            await _isAuthenticatingSemaphore.WaitAsync();
            _isAuthenticating = false;
            _isAuthenticatingSemaphore.Release();
            _isAuthenticatingSubject.OnNext(false);
        }
    }

    /// <summary>
    /// Signs in to one vault using the user name and session id already held by the provider. It
    /// shares the in-progress flag with the other sign-ins, so it cannot overlap them. It does not
    /// start the keep-alive timer.
    /// </summary>
    public async Task<VaultAuthResult?> VaultAuthenticate(Vault vault)
    {
        try
        {
            await _isAuthenticatingSemaphore.WaitAsync();
            if (_isAuthenticating)
            {
                return GetVaultAuthResult(VaultAuthErrorCode.VaultAuthInProgress);
            }

            _isAuthenticating = true;
        }
        finally
        {
            _isAuthenticatingSemaphore.Release();
        }

        try
        {
            _isAuthenticatingSubject.OnNext(true);
            // Missing values become empty strings, which DoVaultAuthenticate rejects as
            // InvalidUserName or NoSessionId.
            string userName = _authProvider.UserName ?? string.Empty;
            string sessionId = _authProvider.SessionId ?? string.Empty;
            var result = await DoVaultAuthenticate(userName, sessionId, vault);
            _authProvider.SetVaultAuthResult(result);
            return result;
        }
        finally
        {
            await _isAuthenticatingSemaphore.WaitAsync();
            _isAuthenticating = false;
            _isAuthenticatingSemaphore.Release();
            _isAuthenticatingSubject.OnNext(false);
        }
    }

    /// <summary>
    /// The order of the checks decides which error is reported: network, then user name, then
    /// vault, then session id. The user name is posted with the auth session id as the password.
    /// Only the session id the vault returns is used for the later steps. Any exception, including
    /// a non-2xx reply, becomes ServerError.
    /// </summary>
    public async Task<VaultAuthResult?> DoVaultAuthenticate(string userName, string sessionId, Vault vault)
    {
        try
        {
            if (!_networkWrapper.IsNetworkAvailable())
            {
                _logger.Error($"{nameof(DoVaultAuthenticate)}() Error: NetworkNotAvailable.");
                return GetVaultAuthResult(VaultAuthErrorCode.NetworkNotAvailable);
            }

            if (string.IsNullOrEmpty(userName))
            {
                _logger.Error($"{nameof(DoVaultAuthenticate)}() Error: InvalidUserName.");
                return GetVaultAuthResult(VaultAuthErrorCode.InvalidUserName);
            }

            if (vault == null)
            {
                _logger.Error($"{nameof(DoVaultAuthenticate)}() Error: NoVaultId.");
                return GetVaultAuthResult(VaultAuthErrorCode.AuthNoVaultId);
            }

            if (string.IsNullOrEmpty(sessionId))
            {
                _logger.Error($"{nameof(DoVaultAuthenticate)}() Error: NoSessionId.");
                return GetVaultAuthResult(VaultAuthErrorCode.NoSessionId);
            }

            // For a vault URL U and ApiVersion v24 this gives U/v24/auth.
            var url = $"{vault.Url}/{_authSettings.ApiVersion}/auth";


            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Headers = { { "Accept", "application/json" } },
                Content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("username", userName),
                    new KeyValuePair<string, string>("password", sessionId)
                })
            };

            var response = await _httpClient.SendAsync(request);
            // A non-2xx status throws here and reaches the catch, producing ServerError.
            response.EnsureSuccessStatusCode();
            var responseBody = await response.Content.ReadAsStringAsync();
            var jObject = JObject.Parse(responseBody);
            var newSessionId = jObject?.Value<string>("sessionId");
            if (string.IsNullOrEmpty(newSessionId))
            {
                _logger.Error($"{nameof(DoVaultAuthenticate)}() Error: ReceivedNoVSessionId.");
                return GetVaultAuthResult(VaultAuthErrorCode.ReceivedNoVSessionId);
            }

            // Each follow-up call uses the new vault session id. The first failure stops the
            // chain, so a failed sync-settings request skips user info and device registration.
            var requestTortenexCommonResult = await RequestTortenexCommon(vault, newSessionId);
            if (!requestTortenexCommonResult)
            {
                _logger.Error($"{nameof(DoVaultAuthenticate)}() Error: NoTortenexCommon.");
                return GetVaultAuthResult(VaultAuthErrorCode.NoTortenexCommon);
            }

            if (!await RequestTortenexSyncCommon(vault, newSessionId))
            {
                return GetVaultAuthResult(VaultAuthErrorCode.NoTortenexSyncCommon);
            }

            if (!await RequestUserInfo(vault, newSessionId))
            {
                return GetVaultAuthResult(VaultAuthErrorCode.RequestUserInfoFailed);
            }

            if (!string.IsNullOrEmpty(vault.Url))
            {
                // Reuses the stored device id; when none is stored, a new GUID is generated for
                // this registration.
                string deviceId = await _tokenService.RetrieveCredentialAsync(CredentialType.DeviceId);
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString();
                }

                await _deviceRegistrationService.RegisterDevice(vault, deviceId, newSessionId);
            }

            SetStatus(AuthErrorCode.Success);
            // The success result carries the vault-level session id, not the sessionId argument.
            return new VaultAuthResult(newSessionId, vault, _userInfoProvider);
        }
        catch (Exception e)
        {
            _logger.Error($"VAuth failed: {e}");
            return GetVaultAuthResult(VaultAuthErrorCode.ServerError);
        }
    }

    /// <summary>
    /// Interactive flow. After discovery, it exchanges a refresh token from memory or storage for
    /// an access token. If that fails, it runs the browser authorization-code flow and redeems the
    /// code. Both tokens are then stored and a session is requested. Any exception becomes
    /// AuthFailed.
    /// </summary>
    private async Task<AuthResult?> DoAuthenticate(string userName)
    {
        try
        {
            _logger.Info("Auth started");
            if (!_networkWrapper.IsNetworkAvailable())
            {
                return GetAuthResult(AuthErrorCode.NetworkNotAvailable);
            }

            if (string.IsNullOrEmpty(userName))
            {
                return GetAuthResult(AuthErrorCode.NullUserName);
            }

            // Initialized with the user name before any credential is read, so the credential
            // calls below work against this user.
            _tokenService.Initialize(_authSettings.AuthUrl, userName);

            var (discoveryErrorCode, authProfile) = await Discovery(userName);
            // Stored before the result is checked, so a failed discovery passes null to the
            // provider.
            _authProvider.SetAuthProfile(authProfile);
            if (discoveryErrorCode != AuthErrorCode.Success || authProfile == null)
            {
                _logger.Info($"{nameof(DoVaultAuthenticate)}() Error: NoUserInfo.");
                return GetAuthResult(discoveryErrorCode);
            }

            // The provider's in-memory refresh token wins; the stored credential is read only when
            // the provider has none.
            string refreshToken = string.IsNullOrEmpty(_authProvider.RefreshToken)
                ? await _tokenService.RetrieveCredentialAsync(CredentialType.RefreshToken)
                : _authProvider.RefreshToken;
            var (exchangeErrorCode, accessToken, newRefreshToken) =
                await ExchangeRefreshForAccessToken(refreshToken, authProfile);

            if (exchangeErrorCode == AuthErrorCode.Success)
            {
                accessToken = accessToken!;
                if (!string.IsNullOrEmpty(newRefreshToken))
                {
                    refreshToken = newRefreshToken;
                }
            }
            else
            {
                // Any exchange failure, including having no refresh token at all, falls back to
                // the interactive browser sign-in.
                var (authCodeErrorCode, authCode) =
                    await RequestAuthCodeThroughBrowser(userName, authProfile);
                if (authCodeErrorCode != AuthErrorCode.Success)
                {
                    return GetAuthResult(authCodeErrorCode);
                }

                var (requestTokenErrorCode, requestedAccessToken, requestedRefreshToken) =
                    await RequestTokensAsync(authCode, authProfile);

                if (requestTokenErrorCode != AuthErrorCode.Success)
                {
                    return GetAuthResult(requestTokenErrorCode);
                }

                accessToken = requestedAccessToken!;
                // The redeemed refresh token may be null when the token response lacks one; it is
                // passed on as it is.
                refreshToken = requestedRefreshToken!;
            }

            // Thrown only so that the catch below turns a missing access token into AuthFailed.
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new NullReferenceException(nameof(accessToken));
            }

            // Stored again even on the refresh path, where ExchangeRefreshForAccessToken has
            // already stored the same values.
            await _tokenService.StoreCredentialAsync(CredentialType.AccessToken, accessToken);
            await _tokenService.StoreCredentialAsync(CredentialType.RefreshToken, refreshToken);

            // On success, RequestSession also stores any new session renewal token, which
            // DoAuthenticateNonInteractive needs later.
            var (sessionErrorCode, sessionId, userId, vaultIds) = await RequestSession(accessToken, authProfile);

            if (sessionErrorCode != AuthErrorCode.Success || string.IsNullOrEmpty(sessionId) ||
                string.IsNullOrEmpty(userId) || vaultIds == null)
            {
                return GetAuthResult(sessionErrorCode);
            }

            _logger.Info("Auth complete");
            SetStatus(AuthErrorCode.Success);
            return new AuthResult(userName, userId, accessToken, refreshToken, sessionId, vaultIds, authProfile);
        }
        catch (Exception e)
        {
            _logger.Error($"Auth failed: {e}");
            return GetAuthResult(AuthErrorCode.AuthFailed);
        }
    }

    /// <summary>
    /// Posts a keep-alive for the current vault session, with the raw session id as the
    /// Authorization header. Returns true only when the JSON responseStatus is success. Empty ids
    /// or a non-success status return false without changing the status; an exception also
    /// publishes ServerError.
    /// </summary>
    public async Task<bool> CallSessionKeepAlive()
    {
        try
        {
            var vaultUrl = _authProvider?.Vault?.Url;
            var sessionId = _authProvider?.SessionId;
            if (string.IsNullOrEmpty(vaultUrl) || string.IsNullOrEmpty(sessionId))
            {
                _logger.Error($"{nameof(CallSessionKeepAlive)}() failed due to empty sessionId/vaultUrl.");
                return false;
            }

            var vsessionUrl = vaultUrl + "/" + _authSettings.ApiVersion + "/keep-alive";

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(vsessionUrl),
                Headers = { { "Authorization", sessionId } }
            };

            var response = await _httpClient.SendAsync(request);

            // A request message cannot be sent twice, so a new one is built for the single retry
            // after 403.
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                // Makes the retry, and any other request on the shared client meanwhile, close its
                // connection after use.
                _httpClient.DefaultRequestHeaders.ConnectionClose = true;
                var reconnectOn403Request = new HttpRequestMessage
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(vsessionUrl),
                    Headers = { { "Authorization", sessionId } }
                };
                response = await _httpClient.SendAsync(reconnectOn403Request);
            }

            response.EnsureSuccessStatusCode();
            // Restores the client's default connection behaviour once a successful reply has
            // arrived.
            _httpClient.DefaultRequestHeaders.ConnectionClose = null;
            var responseBody = await response.Content.ReadAsStringAsync();
            var jObject = JObject.Parse(responseBody);

            var responseStatus = jObject?.Value<string>("responseStatus");
            // For example, a responseStatus of SUCCESS returns true, while FAILURE or a missing
            // field returns false.
            return string.Equals(responseStatus, "success", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception e)
        {
            SetStatus(AuthErrorCode.ServerError);
            _logger.Error($"{nameof(CallSessionKeepAlive)} failed due to exception: {e}.");
            return false;
        }
    }

    /// <summary>
    /// Counts any HTTP reply from the vault's base URL as reachable, whatever its status, because
    /// the status is never checked. Only transport failures (HttpRequestException) and other
    /// exceptions return false, as does an unknown vault URL.
    /// </summary>
    public async Task<bool> HasInternetConnectionToVault()
    {
        try
        {
            var vaultUrl = _authProvider?.Vault?.Url;
            if (string.IsNullOrEmpty(vaultUrl))
            {
                return false;
            }

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(vaultUrl),
            };

            var response = await _httpClient.SendAsync(request);
            return true;
        }
        catch (HttpRequestException _)
        {
            return false;
        }
        catch (Exception e)
        {
            _logger.Error($"Unexpected exception in {nameof(HasInternetConnectionToVault)}(): {e}");
            return false;
        }
    }

    /// <summary>
    /// Reloads the sync common settings with the current vault and session. When the provider is
    /// not authenticated, it returns false without sending a request.
    /// </summary>
    public async Task<bool> RefreshSyncTortenexCommon()
    {
        return _authProvider.IsAuthenticated &&
               await RequestTortenexSyncCommon(_authProvider.Vault, _authProvider.SessionId);
    }

    /// <summary>
    /// First tries a silent renewal using the vault and user values saved in app settings, if all
    /// four are present. If one is missing or the renewal fails, it falls back to DoReauthenticate,
    /// which may show the dialog and the browser. An exception publishes AuthFailed and returns an
    /// empty report.
    /// </summary>
    private async Task<AuthAggregatedReport?> ReconnectOn401or403(bool showConfirmationDialog)
    {
        try
        {
            string vaultDns = _appSettingsService.AppSettingsProvider.VaultDns;
            string vaultId = _appSettingsService.AppSettingsProvider.VaultId;
            string userId = _appSettingsService.AppSettingsProvider.UserId;
            string userName = _appSettingsService.AppSettingsProvider.UserName;

            if (!string.IsNullOrEmpty(vaultDns) && !string.IsNullOrEmpty(vaultId) && !string.IsNullOrEmpty(userId) &&
                !string.IsNullOrEmpty(userName))
            {
                var nonInteractiveSessionResult =
                    await DoAuthenticateNonInteractive(userName, vaultDns, vaultId, userId);
                // DoAuthenticateNonInteractive returns a new result object on every path, so the
                // null-forgiving access holds.
                SetStatus(nonInteractiveSessionResult!.ErrorCode);
                if (nonInteractiveSessionResult.ErrorCode == AuthErrorCode.Success)
                {
                    // Only a successful renewal is handed to the provider. This branch performs no
                    // vault sign-in, so the report's vault part is null.
                    _authProvider.SetAuthResult(nonInteractiveSessionResult);
                    if (nonInteractiveSessionResult?.ErrorCode == AuthErrorCode.Success)
                    {
                        _keepAliveTimer.Start();
                    }

                    return new AuthAggregatedReport(nonInteractiveSessionResult, null);
                }
            }

            // Forcing the refresh skips DoReauthenticate's early in-progress return, so a full
            // sign-in follows.
            return await DoReauthenticate(true, showConfirmationDialog);
        }
        catch (Exception e)
        {
            SetStatus(AuthErrorCode.AuthFailed);
            _logger.Error($"DoReconnectOn401or403 failed: {e}");
            return new AuthAggregatedReport(null, null);
        }
    }

    /// <summary>
    /// Chooses in order: an in-progress report when not forced and already signed in to a vault, a
    /// refusal after manual logout, then the optional confirmation dialog. Only then does it sign
    /// in interactively and to the provider's current vault. This runs without the
    /// _isAuthenticating guard; its only caller path goes through the single reconnect task in
    /// EnsureAuthenticated.
    /// </summary>
    private async Task<AuthAggregatedReport> DoReauthenticate(bool forceRefreshSession, bool showConfirmationDialog)
    {
        var vault = _authProvider.Vault;
        if (!forceRefreshSession && _authProvider.IsAuthenticated && vault != null)
        {
            return new AuthAggregatedReport(GetAuthResult(AuthErrorCode.AuthInProgress),
                new VaultAuthResult(VaultAuthErrorCode.VaultAuthInProgress, _authProvider.SessionId, vault));
        }

        if (_authProvider.IsManuallyLoggedOut)
        {
            _logger.Info("DoReauthenticate() skipped after manual log out.");
            return new AuthAggregatedReport(GetAuthResult(AuthErrorCode.ManuallyLoggedOut), null);
        }

        // The dialog appears only when requested. Dismissing it returns ReauthenticationCancelled
        // and records the cancel time.
        if (showConfirmationDialog && !await ShowReauthenticationConfirmationDialog())
        {
            _logger.Info("DoReauthenticate() user cancelled.");
            return new AuthAggregatedReport(GetAuthResult(AuthErrorCode.ReauthenticationCancelled), null);
        }

        // Uses the provider's refresh user name rather than one from app settings.
        string userName = _authProvider.UserNameForRefresh;
        var authResult = await DoAuthenticate(userName);
        _authProvider.SetAuthResult(authResult);
        if (authResult?.ErrorCode == AuthErrorCode.Success)
        {
            _keepAliveTimer.Start();
        }

        string sessionId = authResult?.SessionId ?? string.Empty;
        // Runs even when sign-in failed. It then receives an empty session id and is rejected by
        // DoVaultAuthenticate's checks.
        var vaultAuthResult = await DoVaultAuthenticate(userName, sessionId, _authProvider.Vault);
        _authProvider.SetVaultAuthResult(vaultAuthResult);
        return new AuthAggregatedReport(authResult, vaultAuthResult);
    }

    /// <summary>
    /// Uses the refresh_token grant at the profile's token endpoint. If the reply omits a new
    /// refresh token, the old one is kept. Both tokens are stored before returning. An empty input
    /// token fails without a request, and every failure returns ExchangeRefreshForAccessTokenError
    /// without publishing a status.
    /// </summary>
    public async Task<(AuthErrorCode errorCode, string? accessToken, string? refreshToken)>
        ExchangeRefreshForAccessToken(string refreshToken, AuthProfile authProfile)
    {
        if (string.IsNullOrEmpty(refreshToken))
        {
            _logger.Error($"{nameof(ExchangeRefreshForAccessToken)}() Error: ExchangeRefreshForAccessTokenError.");
            return (AuthErrorCode.ExchangeRefreshForAccessTokenError, null, null);
        }

        var requestContent = new Dictionary<string, string>
        {
            { "grant_type", "refresh_token" },
            { "refresh_token", refreshToken },
            { "client_id", authProfile.IdamClientId }
        };
        // Built outside the try, so an unparsable endpoint string throws to the caller; in
        // DoAuthenticate that becomes AuthFailed instead of the browser fallback.
        var requestMessage = new HttpRequestMessage(HttpMethod.Post, authProfile.TokenEndpoint)
        {
            Content = new FormUrlEncodedContent(requestContent)
        };
        try
        {
            var responseMessage = await _httpClient.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();
            var responseBody = await responseMessage.Content.ReadAsStringAsync();

            var jObject = JObject.Parse(responseBody);
            string? newAccessToken = jObject?.Value<string>("access_token");
            // The ?? keeps the caller's token when the server does not rotate it.
            string? newRefreshToken = jObject?.Value<string>("refresh_token") ?? refreshToken;
            if (string.IsNullOrEmpty(newAccessToken))
            {
                return (AuthErrorCode.ExchangeRefreshForAccessTokenError, null, null);
            }

            await _tokenService.StoreCredentialAsync(CredentialType.AccessToken, newAccessToken);
            await _tokenService.StoreCredentialAsync(CredentialType.RefreshToken, newRefreshToken);
            return (AuthErrorCode.Success, newAccessToken, newRefreshToken);
        }
        catch (Exception e)
        {
            _logger.Error($"ExchangeRefreshForAccessToken failed: {e}");
            return (AuthErrorCode.ExchangeRefreshForAccessTokenError, null, null);
        }
    }

    /// <summary>
    /// Needs both a stored device id and a session renewal token for this user. Without them it
    /// returns UnableToRenewSession before any request. Discovery still runs, so the provider
    /// receives a fresh auth profile. The result carries the session and vault list but no access
    /// or refresh token.
    /// </summary>
    private async Task<AuthResult?> DoAuthenticateNonInteractive(string userName, string vaultDns,
        string vaultId, string userId)
    {
        try
        {
            if (!_networkWrapper.IsNetworkAvailable())
            {
                return GetAuthResult(AuthErrorCode.NetworkNotAvailable);
            }

            if (string.IsNullOrEmpty(userName))
            {
                return GetAuthResult(AuthErrorCode.NullUserName);
            }

            _tokenService.Initialize(_authSettings.AuthUrl, userName);
            var deviceId = await _tokenService.RetrieveCredentialAsync(CredentialType.DeviceId);
            var sessionRenewalToken = await _tokenService.RetrieveCredentialAsync(CredentialType.SessionRenewalToken);
            if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(sessionRenewalToken))
            {
                _logger.Error($"{nameof(DoAuthenticateNonInteractive)}() Error: Unable To Renew Session.");
                return GetAuthResult(AuthErrorCode.UnableToRenewSession);
            }

            _logger.Info("Non-interactive Auth started");
            var (discoveryErrorCode, authProfile) = await Discovery(userName);
            _authProvider.SetAuthProfile(authProfile);
            if (discoveryErrorCode != AuthErrorCode.Success || authProfile == null)
            {
                _logger.Error($"{nameof(DoAuthenticateNonInteractive)}() Discovery Error: {discoveryErrorCode}.");
                return GetAuthResult(discoveryErrorCode);
            }

            var result = await RenewSession(deviceId, sessionRenewalToken, vaultDns, vaultId, userId);
            // userId is the caller's value, not one read from the renewal reply.
            if (result.ErrorCode != AuthErrorCode.Success || string.IsNullOrEmpty(result.SessionId) ||
                string.IsNullOrEmpty(userId) || result.Vaults == null)
            {
                _logger.Error($"{nameof(DoAuthenticateNonInteractive)}() Error: {result.ErrorCode}.");
                return GetAuthResult(result.ErrorCode);
            }

            _logger.Info("Non-interactive Auth complete");
            SetStatus(AuthErrorCode.Success);
            return new AuthResult(userName, userId, null, null, result.SessionId, result.Vaults, authProfile);
        }
        catch (Exception e)
        {
            _logger.Error($"Auth failed: {e}");
            return GetAuthResult(AuthErrorCode.AuthFailed);
        }
    }

    /// <summary>
    /// Posts the user name and client id as query parameters, plus the API version header. It reads
    /// the first entry of data.auth_profiles and its as_metadata. Missing endpoints become empty
    /// strings, and a missing client id falls back to the configured one. HttpRequestException,
    /// which includes non-2xx replies, becomes ServerError; a parse failure or any other exception
    /// becomes DiscoveryDataError.
    /// </summary>
    private async Task<(AuthErrorCode errorCode, AuthProfile? authProfile)> Discovery(string userName)
    {
        JToken? dataJtoken = null;
        try
        {
            // An empty parsed collection serves as a query-string builder: its ToString
            // URL-encodes the pairs, so a user name of a b@c becomes username=a+b%40c.
            var parameters = HttpUtility.ParseQueryString(string.Empty);
            parameters.Add("username", userName);
            parameters.Add("client_id", _authSettings.AuthClientId);
            var request =
                $"{_authSettings.AuthUrl}auth/discovery?{parameters}";
            var requestMessage = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(request),
                Headers = { { "X-VaultAPI-Version", _authSettings.ApiVersion } }
            };

            var responseMessage = await _httpClient.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            var responseBody = await responseMessage.Content.ReadAsStringAsync();
            // A reply without a data object, or with no auth profile in it, falls through to
            // DiscoveryDataError.
            if (JObject.Parse(responseBody)?.TryGetValue("data", out dataJtoken) ?? false)
            {
                var authProfileDataToken = dataJtoken["auth_profiles"]?.FirstOrDefault();
                if (authProfileDataToken != null)
                {
                    var authProfileSettings = authProfileDataToken["as_metadata"];

                    var sessionEndpoint = authProfileDataToken.Value<string>("vault_session_endpoint");
                    var idamClientId = authProfileDataToken.Value<string>("as_client_id") ?? _authSettings.AuthClientId;
                    var authEndpoint = authProfileSettings?.Value<string>("authorization_endpoint");
                    var tokenEndpoint = authProfileSettings?.Value<string>("token_endpoint");
                    var codeChallengeMethodsForJtoken = authProfileSettings?["code_challenge_methods_supported"];
                    var codeChallengeMethods =
                        codeChallengeMethodsForJtoken?.Values<string>().ToList() ?? new List<string>();

                    // True when the server's list contains the configured S256 name in any letter
                    // case.
                    bool isS256Supported = codeChallengeMethods.Contains(_authSettings.CodeChallengeMethodS256,
                        StringComparer.OrdinalIgnoreCase);
                    var scopesJtoken = authProfileSettings?["scopes_supported"];
                    var scopes = scopesJtoken?.Values<string>().ToList() ?? new List<string>();
                    // Scopes are joined with spaces, so ["openid","offline_access"] becomes
                    // "openid offline_access".
                    var scopesString = string.Join(" ", scopes);

                    AuthProfile currentAuthProfile = new AuthProfile(sessionEndpoint ?? string.Empty, idamClientId,
                        authEndpoint ?? string.Empty,
                        tokenEndpoint ?? string.Empty, isS256Supported, scopesString);
                    return (AuthErrorCode.Success, currentAuthProfile);
                }
            }

            _logger.Error("Discovery failed: could not parse response");
            return (AuthErrorCode.DiscoveryDataError, null);
        }
        catch (HttpRequestException e)
        {
            _logger.Error($"Discovery failed: {e}");
            return (AuthErrorCode.ServerError, null);
        }
        catch (Exception)
        {
            return (AuthErrorCode.DiscoveryDataError, null);
        }
    }

    /// <summary>
    /// Builds the authorization URL, with a PKCE challenge only when the profile supports S256. It
    /// shows the browser dialog on the UI thread and pulls the code out of the redirect URI the
    /// dialog returns. A dialog that is not handled returns UserCancelled; a redirect without a
    /// code returns NoAuthCode.
    /// </summary>
    public async Task<(AuthErrorCode errorCode, string? authCode)> RequestAuthCodeThroughBrowser(string userName,
        AuthProfile authProfile)
    {
        var parameters = HttpUtility.ParseQueryString(string.Empty);
        parameters.Add("response_type", "code");
        parameters.Add("client_id", authProfile.IdamClientId ?? "unknown");
        parameters.Add("state", "tortenex");
        if (authProfile.IsS256)
        {
            parameters.Add("code_challenge", _pkceGenerator.CodeChallenge);
            parameters.Add("code_challenge_method", _authSettings.CodeChallengeMethodS256);
        }

        parameters.Add("username", userName);
        parameters.Add("scope", authProfile.ScopesSupported ?? "unknown");
        parameters.Add("redirect_uri", "com.tortenex.vaultcrm://authorize");

        var authUri = new Uri($"{authProfile.AuthEndpoint}?{parameters}");

        (bool Handled, Uri? Uri) browserResult = (false, null);
        // The dialog must run on the UI thread. Its result is captured by the closure and read
        // after the await.
        await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
        {
            browserResult = await _dialogService.ShowAuthBrowserAsync(authUri);
        });
        if (!browserResult.Handled)
        {
            return (AuthErrorCode.UserCancelled, string.Empty);
        }

        // The redirect URI goes through the app argument parser; the code comes from the first
        // argument that carries it. A missing piece at any step yields null.
        var authCode = _appArgumentService.ProcessArguments(new[] { browserResult.Uri.AbsoluteUri })?
            .GetFirstOrDefaultArg(i => i?.ContainsQueryParameter(AppArgumentQueryParam.Code) ?? false)?
            .GetQueryParameter(AppArgumentQueryParam.Code, null);
        if (string.IsNullOrEmpty(authCode))
        {
            _logger.Error("AuthCode not received from Authorization Endpoint.");
            return (AuthErrorCode.NoAuthCode, string.Empty);
        }

        return (AuthErrorCode.Success, authCode);
    }

    /// <summary>
    /// Redeems the code with the authorization_code grant and the verifier from the same PKCE
    /// generator. Only the access token is required; a missing refresh token still counts as
    /// success. Failures return NoToken. The request is built outside the try, so an unparsable
    /// endpoint throws to the caller.
    /// </summary>
    public async Task<(AuthErrorCode errorCode, string? accessToken, string? refreshToken)> RequestTokensAsync(
        string authCode, AuthProfile authProfile)
    {
        // Taken from the token endpoint and sent as an explicit Host header.
        var host = new Uri(authProfile.TokenEndpoint).Host;
        var requestContent = new Dictionary<string, string>
        {
            { "grant_type", "authorization_code" },
            { "code_verifier", _pkceGenerator.CodeVerifier },
            { "code", authCode },
            { "redirect_uri", "com.tortenex.vaultcrm://authorize" },
            { "client_id", authProfile.IdamClientId }
        };
        var requestMessage = new HttpRequestMessage
        {
            Method = HttpMethod.Post,
            RequestUri = new Uri(authProfile.TokenEndpoint),
            Headers = { { "Accept", "*/*" }, { "connection", "keep-alive" }, { "host", host } },
            Content = new FormUrlEncodedContent(requestContent)
        };
        try
        {
            var responseMessage = await _httpClient.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();
            var responseBody = await responseMessage.Content.ReadAsStringAsync();
            var jObject = JObject.Parse(responseBody);
            string? accessToken = jObject?.Value<string>("access_token");
            string? refreshToken = jObject?.Value<string>("refresh_token");
            if (string.IsNullOrEmpty(accessToken))
            {
                _logger.Error("RequestToken failed: received null access token");
                return (AuthErrorCode.NoToken, null, null);
            }

            return (AuthErrorCode.Success, accessToken, refreshToken);
        }
        catch (Exception e)
        {
            _logger.Error($"RequestToken failed: {e}");
            return (AuthErrorCode.NoToken, null, null);
        }
    }

    /// <summary>
    /// Posts the device id, renewal token, vault id and user id as a form to the renew endpoint on
    /// the given vault DNS. Success requires both a session id and a rotated renewal token, which
    /// replaces the stored one. Vaults are filtered by IsValid and sorted with synced ones first,
    /// then by name. Every failure returns UnableToRenewSession.
    /// </summary>
    private async Task<AuthResult?> RenewSession(string?
        deviceId, string? sessionRenewalToken, string vaultDns, string vaultId, string userId)
    {
        string executionId = string.Empty;

        try
        {
            if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(sessionRenewalToken))
            {
                _logger.Error($"{nameof(RenewSession)}() Error: UnableToRenewSession.");
                return GetAuthResult(AuthErrorCode.UnableToRenewSession);
            }

            // Recorded before the request, so a failed renewal also counts as the last renewal,
            // and the timer does not try again until a day has passed.
            _lastSessionRenew = DateTime.Now;
            var request = new HttpRequestMessage(HttpMethod.Post,
                $"https://{vaultDns}/api/{_authSettings.ApiVersion}/renewsession");
            var requestContent = new Dictionary<string, string>
            {
                { "vaultId", vaultId },
                { "device_id", deviceId },
                { "session_renewal_token", sessionRenewalToken },
                { "userId", userId }
            };
            request.Content = new FormUrlEncodedContent(requestContent);
            request.Headers.Add("X-VaultAPI-ClientId", _authSettings.ApiClientId);
            var response = await _httpClient.SendAsync(request);

            // Read before EnsureSuccessStatusCode, so the failure logs below can include the
            // execution id even for an error status.
            if (response.Headers.TryGetValues("x-vaultapi-executionid", out var executionIds))
            {
                executionId = executionIds.FirstOrDefault();
            }

            response.EnsureSuccessStatusCode();
            var responseBody = await response.Content.ReadAsStringAsync();
            var jObject = JObject.Parse(responseBody);
            string? sessionId = jObject?.Value<string>("sessionId");
            string? newSessionRenewalToken = jObject?.Value<string>("session_renewal_token");

            List<Vault>? vaultIds = null;
            if (jObject?["vaultIds"] is JArray { } vaultIdsArray)
            {
                vaultIds = vaultIdsArray
                    .Select(vaultToken => new Vault
                    {
                        Name = vaultToken?.Value<string>("name") ?? string.Empty,
                        Id = vaultToken?.Value<string>("id") ?? string.Empty,
                        Url = vaultToken?.Value<string>("url") ?? string.Empty
                    })
                    .Where(vault => vault.IsValid)
                    .OrderByDescending(vault => vault.IsSynced)
                    .ThenBy(vault => vault.Name)
                    .ToList();
            }

            if (!string.IsNullOrEmpty(sessionId) && !string.IsNullOrEmpty(newSessionRenewalToken))
            {
                await _tokenService.StoreCredentialAsync(CredentialType.SessionRenewalToken, newSessionRenewalToken);
                _logger.Info($"{nameof(RenewSession)}() Success.");
                SetStatus(AuthErrorCode.Success);
                return new AuthResult(sessionId, userId, vaultIds ?? new List<Vault>());
            }

            _logger.Error(
                $"RenewSession failed, x-vaultapi-executionid: {executionId}.");
            return GetAuthResult(AuthErrorCode.UnableToRenewSession);
        }
        catch (Exception e)
        {
            _logger.Error(
                $"RenewSession failed, x-vaultapi-executionid: {executionId}, exception: {e}");
            return GetAuthResult(AuthErrorCode.UnableToRenewSession);
        }
    }

    /// <summary>
    /// Timer-triggered renewal from stored credentials and saved settings. Only RenewSession's side
    /// effects remain: the rotated renewal token, _lastSessionRenew and the published status.
    /// </summary>
    private async Task AutoRenewSession()
    {
        var deviceId = await _tokenService.RetrieveCredentialAsync(CredentialType.DeviceId);
        var sessionRenewalToken = await _tokenService.RetrieveCredentialAsync(CredentialType.SessionRenewalToken);
        var vaultDns = _appSettingsService.AppSettingsProvider.VaultDns;
        var vaultId = _appSettingsService.AppSettingsProvider.VaultId;
        var userId = _appSettingsService.AppSettingsProvider.UserId;
        await RenewSession(deviceId, sessionRenewalToken, vaultDns, vaultId, userId);
    }

    /// <summary>
    /// Trades a bearer access token for a session at the profile's session endpoint, with the
    /// client id in the query. A new session renewal token is stored as soon as it is read, even if
    /// the later checks fail. A missing session id or user id, or any exception, returns
    /// NoSessionId.
    /// </summary>
    public async Task<(AuthErrorCode errorCode, string? sessionId, string? userId, List<Vault>? vaults)>
        RequestSession(string accessToken,
            AuthProfile authProfile, string? deviceId = null, string? vaultDns = null)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post,
                authProfile.SessionEndpoint +
                "?client_id=" + authProfile.IdamClientId);
            var requestContent = new Dictionary<string, string>();
            // Extra form fields are sent only when both a device id and a vault DNS are given;
            // DoAuthenticate passes neither, so its form body is empty.
            if (!string.IsNullOrEmpty(deviceId) && !string.IsNullOrEmpty(vaultDns))
            {
                requestContent.Add("device_id", deviceId);
                requestContent.Add("vaultDNS", vaultDns);
                requestContent.Add("client_id", _authSettings.AuthClientId);
            }

            request.Content = new FormUrlEncodedContent(requestContent);
            request.Headers.Add("Authorization", "Bearer " + accessToken);
            request.Headers.Add("Accept", "application/json");
            request.Headers.Add("X-VaultAPI-Version", _authSettings.ApiVersion);
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            string responseMessage = await response.Content.ReadAsStringAsync();
            var jObject = JObject.Parse(responseMessage);
            string? sessionId = jObject?.Value<string>("sessionId");
            string? newSessionRenewalToken = jObject?.Value<string>("session_renewal_token");
            string? userId = jObject?.Value<string>("userId");


            List<Vault>? vaults = null;
            if (jObject?["vaultIds"] is JArray { } vaultIdsArray)
            {
                vaults = vaultIdsArray
                    .Select(vaultToken => new Vault
                    {
                        Name = vaultToken?.Value<string>("name") ?? string.Empty,
                        Id = vaultToken?.Value<string>("id") ?? string.Empty,
                        Url = vaultToken?.Value<string>("url") ?? string.Empty,
                        AppFamily = vaultToken?.Value<string>("appFamily") ?? string.Empty
                    })
                    .Where(vault => vault.IsValid)
                    .OrderByDescending(vaultId => vaultId.IsSynced)
                    .ThenBy(vaultId => vaultId.Name)
                    .ToList();

                // When any vault passes AppFamily.IsSomething(), only vaults whose
                // IsVaultCrmAppFamily holds are kept. When none passes, the full list is kept.
                if (vaults.Any(v => v.AppFamily.IsSomething()))
                {
                    vaults = vaults.Where(v => v.IsVaultCrmAppFamily).ToList();
                }
            }

            if (!string.IsNullOrEmpty(newSessionRenewalToken))
            {
                await _tokenService.StoreCredentialAsync(CredentialType.SessionRenewalToken, newSessionRenewalToken);
            }

            if (string.IsNullOrEmpty(sessionId))
            {
                _logger.Error("RequestSessionId failed with no session.");
                return (AuthErrorCode.NoSessionId, null, null, null);
            }

            if (string.IsNullOrEmpty(userId))
            {
                _logger.Error("RequestSessionId failed with no userId.");
                return (AuthErrorCode.NoSessionId, null, null, null);
            }

            return (AuthErrorCode.Success, sessionId, userId, vaults ?? new List<Vault>());
        }
        catch (Exception e)
        {
            _logger.Error($"RequestSession failed: {e}");
            return (AuthErrorCode.NoSessionId, null, null, null);
        }
    }

    /// <summary>
    /// Ends a session with a DELETE to the vault DNS, using the raw session id as Authorization.
    /// Returns true only when responseStatus is success. Empty input returns false without a
    /// request, and every error is logged and returns false.
    /// </summary>
    private async Task<bool> DeleteSession(string sessionId, string vaultDns)
    {
        try
        {
            if (string.IsNullOrEmpty(vaultDns) || string.IsNullOrEmpty(sessionId))
            {
                return false;
            }

            var request = new HttpRequestMessage(HttpMethod.Delete, $"https://{vaultDns}/api/{_authSettings.ApiVersion}/session");
            request.Headers.Add("Authorization", sessionId);

            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            var jObject = JObject.Parse(responseBody);

            var responseStatus = jObject?.Value<string>("responseStatus");
            if (string.Equals(responseStatus, "success", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            _logger.Error("DeleteSession failed: " + responseBody);
            return false;
        }
        catch (HttpRequestException httpEx)
        {
            _logger.Error("DeleteSession HTTP request failed: " + httpEx.Message);
        }
        catch (JsonException jsonEx)
        {
            _logger.Error("Failed to parse JSON DeleteSession response: " + jsonEx.Message);
        }
        catch (Exception e)
        {
            _logger.Error($"DeleteSession failed: {e}");
        }

        return false;
    }


    /// <summary>
    /// Shows the session-expired prompt on the UI thread. Only the primary button counts as
    /// confirmation; any other result, including closing the dialog, records
    /// _lastReauthenticationCancel and returns false.
    /// </summary>
    public async Task<bool> ShowReauthenticationConfirmationDialog()
    {
        var userPromptInfo = new UserPromptInfo
        {
            Title = "Information",
            Message = "Your session has expired.",
        };

        ContentDialogResult result = ContentDialogResult.None;
        await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
        {
            result = await _dialogService.ShowDialogAsync(userPromptInfo, false);
        });
        if (result != ContentDialogResult.Primary)
        {
            _lastReauthenticationCancel = DateTime.Now;
        }

        return result == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Loads the common settings with a GET using the raw session id, and returns whatever the
    /// provider's parser reports. Any exception, including a non-2xx reply, returns false.
    /// </summary>
    private async Task<bool> RequestTortenexCommon(Vault vault, string sessionId)
    {
        try
        {
            var url = vault.Url + "/" + _authSettings.ApiVersion + "/app/vaultcrm/settings/common";
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url),
                Headers = { { "Authorization", sessionId } }
            };

            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            string responseMessage = await response.Content.ReadAsStringAsync();
            return _tortenexCommonProvider.ParseSettings(responseMessage);
        }
        catch (Exception e)
        {
            _logger.Error($"Failed to retrieve Tortenex Common Settings: {e}");
        }

        return false;
    }

    /// <summary>
    /// Loads the sync common settings with a POST. A null vault or empty session id returns false
    /// before any request.
    /// </summary>
    private async Task<bool> RequestTortenexSyncCommon(Vault? vault, string sessionId)
    {
        if (vault == null || string.IsNullOrEmpty(sessionId))
        {
            return false;
        }

        try
        {
            var url = vault.Url + "/" + _authSettings.ApiVersion + "/app/vaultcrm/sync/settings/common";
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Headers = { { "Authorization", sessionId } }
            };

            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            string responseMessage = await response.Content.ReadAsStringAsync();
            return _tortenexSyncCommonProvider.ParseSettings(responseMessage);
        }
        catch (Exception e)
        {
            _logger.Error($"Failed to retrieve Tortenex Sync Common Settings: {e}");
        }

        return false;
    }

    /// <summary>
    /// Loads the current user's info into _userInfoProvider, which DoVaultAuthenticate later passes
    /// into its success result.
    /// </summary>
    private async Task<bool> RequestUserInfo(Vault? vault, string sessionId)
    {
        if (vault == null || string.IsNullOrEmpty(sessionId))
        {
            return false;
        }

        try
        {
            var url = vault.Url + "/" + _authSettings.ApiVersion + "/app/vaultcrm/users/me";
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url),
                Headers = { { "Authorization", sessionId } }
            };

            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            string responseMessage = await response.Content.ReadAsStringAsync();
            return _userInfoProvider.ParseSettings(responseMessage);
        }
        catch (Exception e)
        {
            _logger.Error($"Failed to retrieve User Info Settings: {e}");
        }

        return false;
    }

    /// <summary>
    /// Runs on a thread-pool thread, because the timer has no synchronizing object. Both calls are
    /// started without awaiting, so the handler returns at once. With nine-minute ticks, a renewal
    /// happens at the first tick and then at the first tick after each full day, up to nine minutes
    /// late.
    /// </summary>
    private void OnKeepAliveTimerElapsed(object arg, ElapsedEventArgs e)
    {
        CallSessionKeepAlive();
        if ((DateTime.Now - _lastSessionRenew) > TimeSpan.FromDays(AutoSessionRenewDays))
        {
            AutoRenewSession();
        }
    }

    /// <summary>
    /// Gets the domain object for a session and returns the deserialized domain__v value only when
    /// responseStatus is success and that field exists. Otherwise it returns null, and errors are
    /// logged.
    /// </summary>
    public async Task<Domain?> RetrieveDomain(string sessionId, string vaultUrl)
    {
        if (string.IsNullOrEmpty(vaultUrl) || string.IsNullOrEmpty(sessionId))
        {
            return null;
        }

        try
        {
            var url = vaultUrl + "/" + _authSettings.ApiVersion + "/objects/domain";
            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri(url),
                Headers = { { "Authorization", sessionId } }
            };

            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            string responseBody = await response.Content.ReadAsStringAsync();
            var jObject = JObject.Parse(responseBody);
            if (string.Equals(jObject?.Value<string>("responseStatus"), "success", StringComparison.OrdinalIgnoreCase) &&
                jObject?.TryGetValue("domain__v", out var objectDataToken) == true)
            {
                return objectDataToken.ToObject<Domain>();
            }
        }
        catch (Exception e)
        {
            _logger.Error($"Failed to retrieve Domain: {e}");
        }

        return null;
    }

    /// <summary>
    /// Disables the timer and detaches its handler before disposing it, so no further ticks reach
    /// this instance, then disposes the sign-in semaphore.
    /// </summary>
    public void Dispose()
    {
        if (_keepAliveTimer != null)
        {
            _keepAliveTimer.Enabled = false;
            _keepAliveTimer.Elapsed -= OnKeepAliveTimerElapsed;
            _keepAliveTimer.Dispose();
        }

        _isAuthenticatingSemaphore?.Dispose();
    }
}
