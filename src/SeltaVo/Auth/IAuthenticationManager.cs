using System;
using System.Threading.Tasks;

namespace SeltaVo.Auth
{
    /// <summary>
    /// Holds a user name and secure password that can be validated and replaced.
    /// </summary>
    public interface IAuthCredentials
    {
        string Username { get; }
        ISecureString Password { get; }
        bool IsValid();

        /// <summary>
        /// If the password has ever been updated.
        /// </summary>
        bool IsPasswordUpdated();

        /// <summary>
        /// Update password
        /// </summary>
        /// <param name="password">new value</param>

        void UpdatePassword(ISecureString password);
    }

    /// <summary>
    /// Kept only for existing references; new code should not depend on it.
    /// </summary>
    [Obsolete("No longer required with Vault. Delete as soon as references are replaced.")]
    public interface IAuthenticationManager
    {
        /// <summary>
        /// Start session with our local username/password
        /// </summary>
        Task<bool> RefreshSessionForOnline();
        IAuthCredentials CurrentCredentials { get; }
        void LogOut();
        /// <summary>
        /// One of only two ways to set the username and password. The other is userlogin. Hence the
        /// long and semantically odd name.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>

        void ResetAuthCredentials(string username, ISecureString password);
    }
}
