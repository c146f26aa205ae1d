using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace MelneDor.Common.Applications.Interfaces.Core.Auth;

/// <summary>
/// Sign-in and session state, offered as current values and as observables.
/// </summary>
public interface IAuthService : IService
{
    IObservable<bool> IsAuthenticatingObservable { get; }
    IObservable<AuthStatusType> AuthStatusObservable { get; }
    AuthStatusType CurrentAuthStatus { get; }
    Task<AuthResult> Authenticate(string userName);
    Task<VaultAuthResult> VaultAuthenticate(Vault vaultId);
    /// <summary>
    /// Keeps the server session alive; false means it could not.
    /// </summary>
    Task<bool> CallSessionKeepAlive();
    /// <summary>
    /// Returns an error code with the session id, user id and vaults. Read the other values only
    /// when the code shows success.
    /// </summary>
    Task<(AuthErrorCode errorCode, string sessionId, string userId, List<Vault> vaults)> RequestSession(string accessToken,
        AuthProfile authProfile, string deviceId = null, string vaultDns = null);
    /// <summary>
    /// Signs in with known vault details and shows no UI.
    /// </summary>
    Task<AuthResult> AuthenticateNonInteractive(string userName, string vaultDns, string vaultId, string userId);
    /// <summary>
    /// showConfirmationDialog decides whether the user is asked before signing in again.
    /// </summary>
    Task<bool> EnsureAuthenticated(bool showConfirmationDialog);
    Task<bool> HasInternetConnectionToVault();
    Task<MelneDor.Common.Applications.Interfaces.Models.Auth.Domain> RetrieveDomain(string sessionId, string vaultUrl);
    Task ClearSession();
    /// <summary>
    /// Removes the session and its renewal token, so the next sign-in is interactive.
    /// </summary>
    Task DeleteSessionAndSessionRenewalToken();
    Task<bool> RefreshSyncTortenexCommon();
}

/// <summary>
/// Connection outcome reported through AuthStatusObservable.
/// </summary>
public enum AuthStatusType
{
    Connected,
    NoNetwork,
    CannotConnectToVault,
    LoginFailed,
    // The statuses AuthService reports (SetStatus) and the session states the sync status reads.
    Authorized,
    NoInternetConnection,
    ServerError,
    Unauthorized,
    Offline,
    OfflineSameUser,
    OnlineSameUser,
    DevNetworkNotAvailable = OnlineSameUser + 2,
    // No session problem known: the sync status's starting state and the one UpdateSessionStatus reports by default.
    None = Connected,
    // The session App reports when the connection returns: no session problem, as Connected.
    ValidSession = Connected
}
