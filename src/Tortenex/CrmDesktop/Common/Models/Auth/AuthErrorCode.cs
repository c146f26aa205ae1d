namespace Tortenex.CrmDesktop.Common.Models.Auth;

/// <summary>
/// None is the default value and means no error.
/// </summary>
public enum AuthErrorCode
{
    None,
    /// <summary>
    /// Not a failure: a valid session already exists, so sign-in was skipped.
    /// </summary>
    IgnoreWithExistingValidSession,
    NetworkNotAvailable,
    CannotConnectToVault,
    RequestAuthProfileError,
    ExchangeRefreshForAccessTokenError,
    AuthCodeNotReceived,
    RequestTokenError,
    RequestSessionIdError,
    InvalidUserName,
    OAuthWindowCancelled,
    UnableToRenewSession,
    UserCancelled,
    NoSessionToReauthenticate,
    Others,
    // The codes the sign-in services and view models report.
    AuthInProgress,
    AuthFailed,
    ClientRegistrationFailed,
    DiscoveryDataError,
    ManuallyLoggedOut,
    NoAuthCode,
    NoSessionId,
    NoToken,
    NullUserName,
    UnknownUserName,
    Offline,
    ReauthenticationCancelled,
    ServerError,
    // No network: the log-in shows it as a URL it cannot connect to, the silent log-in falls back to offline.
    UnableToConnect = NetworkNotAvailable,
    // AuthService reports a sign-in that worked as Success and AuthProvider takes NoError; both
    // are None (no error), the code that IsSessionRenewalOk and the log-in view model read.
    Success = None,
    NoError = None
}
