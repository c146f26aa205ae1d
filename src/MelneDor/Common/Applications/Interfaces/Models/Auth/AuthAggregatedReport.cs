/*
 * Combines a session-renewal result and a vault-login result into one verdict. The report is OK
 * when either one succeeded, and Vault is exposed only then. ErrorMessage is empty when OK;
 * otherwise it gives the vault error code when a vault result exists, else the session error code.
 */
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace MelneDor.Common.Applications.Interfaces.Models.Auth
{
    /// <summary>
    /// AuthAggregatedReport Constructor
    /// </summary>
    /// <param name="authResult"></param>
    /// <param name="vaultAuthResult"></param>
    public class AuthAggregatedReport(AuthResult authResult, VaultAuthResult vaultAuthResult)
    {
        /// <summary>
        /// AuthResult
        /// </summary>
        public AuthResult AuthResult { get; } = authResult;
        /// <summary>
        /// VaultAuthResult
        /// </summary>
        public VaultAuthResult VaultAuthResult { get; } = vaultAuthResult;
        /// <summary>
        /// Vault
        /// </summary>
        public Vault? Vault
        {
            get
            {
                // Vault can still be null when IsOk is true, e.g. when session renewal succeeded
                // but there is no vault result.
                if (!IsOk())
                {
                    return null;
                }
                return VaultAuthResult?.Vault;
            }
        }
        /// <summary>
        /// IsOk
        /// </summary>
        /// <returns></returns>
        public bool IsOk()
        {
            // Either path is enough: a session error of None with a failed vault login still
            // counts as OK, and ErrorMessage is then empty.
            return IsSessionRenewalOk || IsVaultLoginOk;
        }
        /// <summary>
        /// IsSessionRenewalOk
        /// </summary>
        public bool IsSessionRenewalOk => this.AuthResult?.ErrorCode == AuthErrorCode.None || this.AuthResult?.ErrorCode == AuthErrorCode.IgnoreWithExistingValidSession;
        /// <summary>
        /// IsVaultLoginOk
        /// </summary>
        public bool IsVaultLoginOk => this.VaultAuthResult != null
            && VaultAuthResult.ErrorCode.IsOk()
            && this.VaultAuthResult.Vault != null;

        /// <summary>
        /// The vault result's error wins whenever that result exists, even when it is the session
        /// renewal that carries the more specific error.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (IsOk())
                {
                    return string.Empty;
                }
                else if (this.VaultAuthResult != null)
                {
                    return this.VaultAuthResult.ErrorCode.ToString();
                }
                else
                {
                    return this.AuthResult.ErrorCode.ToString();
                }
            }
        }
    }
}
