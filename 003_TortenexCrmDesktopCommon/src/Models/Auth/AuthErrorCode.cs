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
    Others
}
