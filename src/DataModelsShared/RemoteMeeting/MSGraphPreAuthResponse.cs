using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Represents the response model containing data returned from a Microsoft Graph API pre-authentication request.
    /// </summary>
    public class MSGraphPreAuthResponse()
    {
		/// <summary>
        /// Represents the status of the request.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Represents the message associated with the response, if any.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Represents the data object containing auth information if the request was successful.
        /// </summary>
        [JsonProperty("data")]
        public MSGraphPreAuthResponseData Data { get; set; }
    }

    /// <summary>
    /// Represents the data object containing the nonce used for validating the pre-authentication process.
    /// </summary>
    public class MSGraphPreAuthResponseData()
    {
        /// <summary>
        /// Contains the nonce to be used to validate the pre-auth process.
        /// </summary>
        [JsonProperty("nonce")]
        public string Nonce { get; set; }
    }
}
