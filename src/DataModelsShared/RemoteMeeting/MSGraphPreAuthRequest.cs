using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Represents the request model used to initiate a pre-authentication process for Microsoft Graph API.
    /// This class contains the required information to send a pre-authentication request to Sales Cloud.
    /// </summary>
    public class MSGraphPreAuthRequest
    {
        /// <summary>
        /// The session ID associated with the user's session to validate the pre-authentication process.
        /// </summary>
        [JsonProperty("SessionId")]
        public string SessionId { get; set; }

       	/// <summary>
        /// An String that determines whether the operation is for the Production environment.
        /// </summary>
        [JsonProperty("isProduction")]
        public string IsProduction { get; set; }

        /// <summary>
        /// Default constructor for serialization and deserialization purposes.
        /// </summary>
        public MSGraphPreAuthRequest() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSGraphPreAuthRequest"/> class with the specified parameters.
        /// </summary>
        /// <param name="sessionId">The session ID associated with the user's session.</param>
        /// <param name="isProduction">The String that determines whether the operation is for the Production environment.</param>
        public MSGraphPreAuthRequest(string sessionId, string isProduction)
        {
            // No check is made on either value; a null session ID serializes as null.
            SessionId = sessionId;
            // The production flag is a string here, unlike the bool in MSUserAuthorizedRequest, so
            // callers must pass its text form.
            IsProduction = isProduction;
        }
    }
}
