namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Result object for the response for updating the status of a signature.
    /// </summary>
    public class UpdateSignatureResult : RemoteSignatureRequestResult
    {
        /// <summary>
        /// The status code of the update response.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// The status of the signature itself.
        /// </summary>
        public string SignatureStatus { get; set; }
    }
}
