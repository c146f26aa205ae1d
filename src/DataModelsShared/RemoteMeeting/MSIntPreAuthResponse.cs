using Newtonsoft.Json;

namespace DataModelsShared.RemoteMeeting
{
    /// <summary>
    /// Represents the response model containing data returned from a Microsoft Team pre-authentication request.
    /// </summary>
    public class MSIntPreAuthResponse
    {
        /// <summary>
        /// Represents the status of the request.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Represents the message associated with the response, if any.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Represents the data object containing auth information if the request was successful.
        /// </summary>
        [JsonProperty("data")]
        public MSIntPreAuthResponseData Data { get; set; } = new();

        /// <summary>
        /// No OP response - intended for direct use
        /// </summary>
        public static MSIntPreAuthResponse NoOp { get; } = new MSIntPreAuthResponse() { Status = "NoOp"};
    }

    /// <summary>
    /// Represents the data object containing the nonce used for validating the request.
    /// </summary>
    public class MSIntPreAuthResponseData()
    {
        /// <summary>
        /// Contains the nonce to be used to validate the request.
        /// </summary>
        [JsonProperty("nonce")]
        public string Nonce { get; set; } = string.Empty;
    }
}
