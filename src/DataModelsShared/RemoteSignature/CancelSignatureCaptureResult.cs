namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Result object for the response for canceling a signature on the remote client.
    /// </summary>
    public class CancelSignatureCaptureResult : RemoteSignatureRequestResult
    {
        /// <summary>
        /// The id for the signin that was cancelled.
        /// </summary>
        public string SigninId { get; set; }
    }
}
