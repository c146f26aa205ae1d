namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Result object for the response for requesting a new signature on the remote client.
    /// </summary>
    public class RequestSignatureResult : RemoteSignatureRequestResult
    {
        /// <summary>
        /// The id for the new signin.
        /// </summary>
        public string SigninId { get; set; }
        /// <summary>
        /// The status code indicating if the request was successful.
        /// </summary>
        public string StatusCode { get; set; }
        /// <summary>
        /// The int value of the request status.
        /// </summary>
        public string StatusCodeInt { get; set; }
    }
}
