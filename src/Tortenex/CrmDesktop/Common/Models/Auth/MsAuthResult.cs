namespace Tortenex.CrmDesktop.Common.Models.Auth
{
    /// <summary>
    /// Model for Microsoft authentication results
    /// </summary>
    public class MSAuthResult
    {
        /// <summary>
        /// Indicator if the Result from authenticating returned successfully or not
        /// </summary>
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Indicates if the access token for the current session has expired
        /// </summary>
        public bool IsTokenExpired { get; set; }

        /// <summary>
        /// Indicates if a this is a new sign in request
        /// </summary>
        public bool IsInitialSignInRequest { get; set; }
    }
}
