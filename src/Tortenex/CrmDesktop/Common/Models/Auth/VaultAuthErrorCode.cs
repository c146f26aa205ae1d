namespace Tortenex.CrmDesktop.Common.Models.Auth;

/// <summary>
/// Errors for the vault sign-in step; None is the default.
/// </summary>
public enum VaultAuthErrorCode
{
    None,
    IgnoreWithExistingValidSession,
    NetworkNotAvailable,
    InvalidUserName,
    NoVaultId,
    NoSessionId,
    NoTortenexCommon,
    NoTortenexSyncCommon,
    NoUserInfo,
    ReceivedNoVSessionId,
    Others,
    // The codes the vault sign-in reports.
    OfflineSuccess,
    VaultAuthInProgress,
    AuthNoVaultId,
    RequestUserInfoFailed,
    ServerError,
    // A vault sign-in that worked: None, the code IsOk and the log-in view model read.
    Success = None,
    NoError = None
}
