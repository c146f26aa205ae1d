using System;

namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Object containing the result of a Remote Signature service request.
    /// </summary>
    public class RemoteSignatureRequestResult
    {
        /// <summary>
        /// A true or false value indicating if the remote signature request was successful.
        /// </summary>
        public bool IsSuccess { get; set; }
    }
}
