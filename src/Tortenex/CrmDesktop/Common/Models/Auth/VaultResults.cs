using Tortenex.CrmDesktop.Common.Interfaces.Auth;

namespace Tortenex.CrmDesktop.Common.Models.Auth
{
    /// <summary>
    /// Result of VaultAuth IsOk check
    /// </summary>
    public static class ValutAuthErrorCodeExt
    {
        /// <summary>
        /// Method to check if there was an error with vault authentication.
        /// Treat code != 0 or 1 as an error.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public static bool IsOk(this VaultAuthErrorCode errorCode)
        {
            // Both None and IgnoreWithExistingValidSession count as success, so an id that already
            // exists does not stop vault authentication.
            return errorCode == VaultAuthErrorCode.None ||
                   errorCode == VaultAuthErrorCode.IgnoreWithExistingValidSession;
        }
    }

    /// <summary>
    /// Vault Auth BO
    /// </summary>
    public class VaultAuthResult
    {
        /// <summary>
        /// Auth Error Code
        /// </summary>
        public VaultAuthErrorCode ErrorCode { get; }
        /// <summary>
        /// Session ID
        /// </summary>
        public string SessionId { get; }
        /// <summary>
        /// Vault
        /// </summary>
        public Vault Vault { get; }
        /// <summary>
        /// User Info Provider
        /// </summary>
        public IUserInfoProvider UserInfoProvider { get; }

        /// <summary>
        /// VaultAuthResult constructor
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="sessionId"></param>
        /// <param name="vault"></param>
        public VaultAuthResult(VaultAuthErrorCode errorCode, string sessionId, Vault vault)
        {
            // The user info provider is never set by this constructor and stays null, even when
            // the error code is None.
            SessionId = sessionId;
            Vault = vault;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Alt constructor for VaultAuthResult
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="vault"></param>
        /// <param name="userInfoProvider"></param>
        public VaultAuthResult(string sessionId, Vault vault, IUserInfoProvider userInfoProvider)
        {
            // This success path always sets the error code to None; it is the only constructor
            // that fills UserInfoProvider.
            SessionId = sessionId;
            Vault = vault;
            UserInfoProvider = userInfoProvider;
            ErrorCode = VaultAuthErrorCode.None;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VaultAuthResult" /> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public VaultAuthResult(VaultAuthErrorCode errorCode)
        {
            // Session, vault and user info all stay null, so only ErrorCode can be read safely.
            ErrorCode = errorCode;
        }
    }
}
