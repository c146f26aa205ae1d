using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Represents the request model used to authorize a Microsoft Graph API request.
    /// This class contains the required information to initiate an OAuth flow with Sales Cloud to request authorization.
    /// </summary>
    public class MSGraphAuthRequest
    {
        /// <summary>
        /// A unique identifier used to validate the Sales Cloud connection.
        /// </summary>
        [JsonProperty("nonce")]
        public string Nonce { get; set; }

        /// <summary>
        /// The message shown to the user upon successful authorization.
        /// </summary>
        [JsonProperty("successMsg")]
        public string SuccessMsg { get; set; }

        /// <summary>
        /// The message displayed to the user if the authorization process fails.
        /// </summary>
        [JsonProperty("failureMsg")]
        public string FailureMsg { get; set; }

        /// <summary>
        /// The activation type used specifically to return MFA and federated users self-activation URLs in the user or self-activate endpoint responses.
        /// </summary>
        [JsonProperty("activationType")]
        public string ActivationType { get; set; }

        /// <summary>
        /// The message displayed to the user when the authorization is complete, guiding them to return to the application.
        /// </summary>
        [JsonProperty("returnToAppMsg")]
        public string ReturnToAppMsg { get; set; }

        /// <summary>
        /// Default constructor for serialization and deserialization purposes.
        /// </summary>
        public MSGraphAuthRequest() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSGraphAuthRequest"/> class with the specified parameters.
        /// </summary>
        /// <param name="nonce">The unique identifier used to validate the request.</param>
        /// <param name="successMsg">The message to be displayed upon successful authorization.</param>
        /// <param name="failureMsg">The message to be displayed if the authorization fails.</param>
        /// <param name="returnToAppMsg">The message to be displayed when the authorization is complete and the user can return to the application.</param>
        /// <param name="activationType">The activation type sent with the authorization request.</param>
        public MSGraphAuthRequest(string nonce, string successMsg, string failureMsg, string returnToAppMsg, string activationType)
        {
            // Assignments only, with no validation; null or empty arguments are stored as given
            // and sent as null or empty fields.
            Nonce = nonce;
            // The three message strings are passed through for display and are not interpreted
            // here.
            SuccessMsg = successMsg;
            FailureMsg = failureMsg;
            ReturnToAppMsg = returnToAppMsg;
            // Constructor parameter order differs from property order: returnToAppMsg comes before
            // activationType, so positional callers must follow the signature.
            ActivationType = activationType;
        }
    }
}
