using System.Collections.Generic;

namespace Tortenex.CrmDesktop.Common.Models.Auth
{
    /// <summary>
    /// AuthProfile BO
    /// </summary>
    public class AuthProfile
    {
        /// <summary>
        /// Session Endpoint
        /// </summary>
        public string SessionEndpoint { get; }
        /// <summary>
        /// Client ID
        /// </summary>
        public string IdamClientId { get; }
        /// <summary>
        /// Auth Endpoint
        /// </summary>
        public string AuthEndpoint { get; }
        /// <summary>
        /// Token Endpoint
        /// </summary>
        public string TokenEndpoint { get; }
        /// <summary>
        /// Whether S256 is used
        /// </summary>
        public bool IsS256 { get; }
        /// <summary>
        /// Scopes Supported
        /// </summary>
        public string ScopesSupported { get; }

        /// <summary>
        /// AuthProfile Constructor
        /// </summary>
        /// <param name="sessionEndpoint"></param>
        /// <param name="idamClientId"></param>
        /// <param name="authEndpoint"></param>
        /// <param name="tokenEndpoint"></param>
        /// <param name="isS256"></param>
        /// <param name="scopesSupported"></param>
        public AuthProfile(string sessionEndpoint,
            string idamClientId,
            string authEndpoint,
            string tokenEndpoint,
            bool isS256,            
            string scopesSupported)
        {
            // Values are stored exactly as passed, with no null or format checks, so an empty
            // endpoint or scope string is kept as it is.
            this.SessionEndpoint = sessionEndpoint;
            this.IdamClientId = idamClientId;
            this.AuthEndpoint = authEndpoint;
            this.TokenEndpoint = tokenEndpoint;
            this.IsS256 = isS256;            
            this.ScopesSupported = scopesSupported;
        }
    }

    /// <summary>
    /// AuthResult BO
    /// </summary>
    public class AuthResult
    {
        /// <summary>
        /// Auth Profile
        /// </summary>
        public AuthProfile AuthProfile { get; }
        /// <summary>
        /// Access Token
        /// </summary>
        public string AccessToken { get; }
        /// <summary>
        /// Refresh Token
        /// </summary>
        public string RefreshToken { get; }
        /// <summary>
        /// Session ID
        /// </summary>
        public string SessionId { get; }
        /// <summary>
        /// List of <see cref="Vault"/>
        /// </summary>
        public IReadOnlyList<Vault> Vaults { get; }
        /// <summary>
        /// Authentication error type
        /// </summary>
        public AuthErrorCode ErrorCode { get; }
        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; }
        /// <summary>
        /// User id
        /// </summary>
        public string UserId { get; }


        /// <summary>
        /// AuthResult constructor
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="userId"></param>
        /// <param name="accessToken"></param>
        /// <param name="refreshToken"></param>
        /// <param name="sessionId"></param>
        /// <param name="vaults"></param>
        /// <param name="authProfile"></param>
        public AuthResult(string userName,
            string userId,            
            string accessToken,
            string refreshToken, 
            string sessionId,
            IReadOnlyList<Vault> vaults, 
            AuthProfile authProfile)
        {
            // This constructor is for a successful sign-in, so the error code is always None and
            // every token, session and profile field comes from the arguments.
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            UserName = userName;
            UserId = userId;
            Vaults = vaults;
            SessionId = sessionId;
            AuthProfile = authProfile;
            ErrorCode = AuthErrorCode.None;
        }


        /// <summary>
        /// Alternative <see cref="AuthResult"/> constructor
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="userId"></param>
        /// <param name="vaults"></param>
        public AuthResult(string sessionId, string userId, List<Vault> vaults)
        {
            // The profile, tokens and user name stay null here; only the session, user id and
            // vault list are set.
            SessionId = sessionId;
            UserId = userId;
            Vaults = vaults;
            ErrorCode = AuthErrorCode.None;
        }


        /// <summary>
        /// AuthResult constructor
        /// </summary>
        /// <param name="errorCode"></param>
        public AuthResult(AuthErrorCode errorCode)
        {
            // On a failed sign-in only the code is set, so every other property, including Vaults,
            // is null and callers must check ErrorCode first.
            ErrorCode = errorCode;
        }


        /// <summary>
        /// AuthResult constructor
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="userId"></param>        
        /// <param name="vaults"></param>
        /// <param name="errorCode"></param>
        public AuthResult(string userName,
            string userId,            
            IReadOnlyList<Vault> vaults,
            AuthErrorCode errorCode)
        {
            // A non-None error code can still come with a user and vaults, so a failure result
            // here does not mean every field is empty.
            UserName = userName;
            UserId = userId;
            Vaults = vaults;
            ErrorCode = errorCode;
        }
    }
}
