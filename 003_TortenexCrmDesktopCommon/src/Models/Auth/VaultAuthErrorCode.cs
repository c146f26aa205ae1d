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
    Success,
    NoError,
    OfflineSuccess,
    VaultAuthInProgress,
    AuthNoVaultId,
    RequestUserInfoFailed,
    ServerError
}
