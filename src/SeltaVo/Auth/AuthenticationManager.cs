using CommonServiceLocator;
using System;
using System.Threading.Tasks;


namespace SeltaVo.Auth
{
    /// <summary>
    /// This class is responsible for common authentication-related logic, and will call CommFunc to handle authentication-type callouts.
    /// </summary>

    [Obsolete("No longer required with Vault. Delete as soon as references are replaced.")]
    public class AuthenticationManager : AuthenticationManagerBase
    {
        /// <summary>
        /// Instance is whatever the service locator returns on first access. It is resolved once
        /// and then reused, so the locator must be configured by then.
        /// </summary>
        private static readonly Lazy<IAuthenticationManager> lazy =
            new(() => ServiceLocator.Current.GetInstance<IAuthenticationManager>());

        public AuthenticationManager(ICommFuncCaller commFuncCaller, IAuthLogger authLogger)
            : base(commFuncCaller, authLogger)
        {
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static IAuthenticationManager Instance => lazy.Value;

        #region Public methods
        /// <summary>
        /// Always completes with false and never calls CommFuncCaller.
        /// </summary>
        public override async Task<bool> RefreshSessionForOnline()
        {
            // Do nothing
            return false;
        }
        #endregion
    }
}
