/*
 * Defines the shared sign-in state for the CRM and Vault sessions. Callers pass in online or
 * offline auth results through the setters, then read the flags, user details, tokens, the Vault
 * and the profile back from properties. The two authenticated flags also have observables, so
 * listeners can follow changes without polling.
 */
using System;
using Tortenex.CrmDesktop.Common.Models.Auth;

namespace Tortenex.CrmDesktop.Common.Interfaces.Auth
{
    public interface IAuthProvider : IProvider
    {
        IObservable<bool> IsVaultAuthenticatedObservable { get; }
        IObservable<bool> IsAuthenticatedObservable { get; }

        bool IsAuthenticated { get; }
        bool IsVaultAuthenticated { get; }
        bool IsManuallyLoggedOut { get; set; }

        string UserName { get; }
        string UserNameForRefresh { get; }
        string UserId { get; }

        string AccessToken { get; }
        string RefreshToken { get; }
        Vault Vault { get; }
        string SessionId { get; }
        string SubFolder { get; }
        AuthProfile AuthProfile { get; }

        void SetAuthResult(AuthResult result, bool setEvenUponError = false);
        /// <summary>
        /// setEvenUponError is optional and false unless a caller passes it.
        /// </summary>
        void SetVaultAuthResult(VaultAuthResult result, bool setEvenUponError = false);
        void SetAuthProfile(AuthProfile authProfile);
        void SetOfflineAuthResult(AuthResult result);
        void SetOfflineVaultAuthResult(VaultAuthResult result);
        void ClearVaultInfo();
    }
}
