/*
 * Keeps the current user's credentials for auth managers and holds the comm and logger
 * dependencies that subclasses use. CurrentCredentials never returns null: reading it while unset,
 * or assigning null, both give a fresh empty AuthCredentials. The credential helpers only act on
 * the nested AuthCredentials type. So if some other IAuthCredentials is assigned from outside,
 * SetAuthCredentials and CleanUpCredentails leave it untouched, while ResetAuthCredentials
 * replaces it.
 */
using System;
using System.Threading.Tasks;

namespace SeltaVo.Auth
{
    /// <summary>
    /// Base class for auth manager.
    /// </summary>
    [Obsolete("No longer required with Vault. Delete as soon as references are replaced.")]
    public abstract class AuthenticationManagerBase : IAuthenticationManager
    {
        protected ICommFuncCaller CommFuncCaller;
        protected IAuthLogger AuthLogger;

        #region Credentials
        /// <summary>
        /// The constructor is private, so instances come only from Default(). A new one has a null
        /// Username and Password, so IsValid is false until SetCredential is called.
        /// </summary>
        class AuthCredentials : IAuthCredentials
        {
            public string Username { get; private set; }
            public ISecureString Password { get; private set; }
            private bool _isPasswordUpdated;

            private AuthCredentials()
            {
            }

            /// <summary>
            /// Clears the name and calls Cleanup on the password, but keeps the same password
            /// object in place. The updated flag drops back to false.
            /// </summary>
            public void CleanUp()
            {
                Username = string.Empty;
                Password?.Cleanup();
                _isPasswordUpdated = false;
            }

            public void SetCredential(string username, ISecureString password)
            {
                Username = username;
                Password = password;
                _isPasswordUpdated = false;
            }

            /// <summary>
            /// Needs a non-null, non-empty name and a password object that does not report empty
            /// content. A name made only of whitespace still passes.
            /// </summary>
            public bool IsValid()
            {
                if (string.IsNullOrEmpty(Username) || Password == null || Password.IsEmptyContent)
                {
                    return false;
                }
                return true;
            }

            public bool IsPasswordUpdated()
            {
                return _isPasswordUpdated;
            }

            /// <summary>
            /// SetCredential clears the flag and UpdatePassword sets it, so IsPasswordUpdated
            /// reports which of the two ran last.
            /// </summary>
            public void UpdatePassword(ISecureString password)
            {
                Password = password;
                _isPasswordUpdated = true;
            }

            public static AuthCredentials Default()
            {
                return new AuthCredentials();
            }
        }

        IAuthCredentials _currentCredentials;
        public IAuthCredentials CurrentCredentials
        {
            get
            {
                if (_currentCredentials == null)
                {
                    _currentCredentials = AuthCredentials.Default();
                }
                return _currentCredentials;
            }

            set
            {
                if(value != null)
                {
                    _currentCredentials = value;
                }
                else
                {
                    _currentCredentials = AuthCredentials.Default();
                }
            }
        }

        protected void SetAuthCredentials(string username, ISecureString password)
        {
            var currentCred = CurrentCredentials as AuthCredentials;
            currentCred?.SetCredential(username, password);
        }
        /// <summary>
        /// Unlike SetAuthCredentials, this first replaces any IAuthCredentials that is not an
        /// AuthCredentials with a new AuthCredentials, so the values are always stored.
        /// </summary>
        public void ResetAuthCredentials(string username, ISecureString password)
        {
            var currentCred = CurrentCredentials as AuthCredentials;
            if(currentCred == null)
            {
                currentCred = AuthCredentials.Default();
                CurrentCredentials = currentCred;
            }
            currentCred.SetCredential(username, password);
        }
        protected void CleanUpCredentails()
        {
            var currentCred = CurrentCredentials as AuthCredentials;
            currentCred?.CleanUp();
        }
        #endregion

        #region Public methods
        public abstract Task<bool> RefreshSessionForOnline();

        /// <summary>
        /// Does nothing in this base class; subclasses may override it.
        /// </summary>
        public virtual void LogOut()
        {

        }
        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// Both dependencies are required; a null for either throws before any field is set.
        /// </summary>
        protected AuthenticationManagerBase(ICommFuncCaller commFuncCaller, IAuthLogger authLogger)
        {
            if (commFuncCaller == null) { throw new ArgumentNullException("AuthFactory is missing. 'commFuncCaller'"); }
            if (authLogger == null) { throw new ArgumentNullException("AuthFactory is missing. 'authLogger'"); }
            this.CommFuncCaller = commFuncCaller;
            this.AuthLogger = authLogger;
        }
        #endregion
        private void SetLoginUsername()
        {
        }

    }
}
