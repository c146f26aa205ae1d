using System.Linq;

namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Result object for the response for checking on the status of an ongoing signature.
    /// </summary>
    public class CheckForSignatureCaptureResult : RemoteSignatureRequestResult
    {
        /// <summary>
        /// Possible states for a signature: Retrieved from the Signature Service
        /// </summary>
        public enum SignatureStatus
        {
            /// <summary>
            /// Default Value returned if the service fails to receive a recognizable state.
            /// </summary>
            None = 0,
            /// <summary>
            /// Something was received, which may include a signature, status change, or in-app character streams.
            /// </summary>
            Received = 1,
            /// <summary>
            /// The signature was actively declined by the user.
            /// </summary>
            Declined = 2,
            /// <summary>
            /// The signature request has been sent but no signature has been received yet.
            /// </summary>
            Requested = 3,
            /// <summary>
            /// A signature has been successfully captured.
            /// </summary>
            Captured = 4,
            /// <summary>
            /// Similar to Captured, this denotes the attendee has actively accepted the signature.
            /// </summary>
            Accepted = 5,
            /// <summary>
            /// The signature request has expired without a response.
            /// </summary>
            Expired = 6,
            /// <summary>
            /// The signature has been cancelled by the host. This will also happen when signature requests are cancelled Host-Side.
            /// </summary>
            Cancelled = 7,
            /// <summary>
            /// Specific state sent to the Meeting Host when a signature captured has marked as required, but not yet complete.
            /// Specifically, when attendee declines to provide a signature.
            /// </summary>
            Required = 8,
            /// <summary>
            /// The signature request is being sent to the attendee.
            /// </summary>
            Sending = 9,
            /// <summary>
            /// The attendee has started signing.
            /// </summary>
            Started = 10,
            /// <summary>
            /// The request reached the attendee and the host is waiting for the signature.
            /// </summary>
            Waiting = 11,
            /// <summary>
            /// The attendee's signature has arrived at the host and waits for review.
            /// </summary>
            SignatureReceived = 12,
            /// <summary>
            /// The signature has been signed and accepted.
            /// </summary>
            Signed = 13,
            /// <summary>
            /// The signature request was canceled.
            /// </summary>
            RequestCanceled = 14,
            /// <summary>
            /// The signature request expired before it was signed.
            /// </summary>
            RequestExpired = 15,
            /// <summary>
            /// The signature service reported an error.
            /// </summary>
            Error = 16,
            /// <summary>
            /// The signature page is ready for the attendee to sign.
            /// </summary>
            ReadyForUser = 17,
            /// <summary>
            /// An asynchronous remote signature request was sent and is still open.
            /// </summary>
            AsyncRemoteSignaturePending = 18,
            /// <summary>
            /// An asynchronous remote signature has been received and waits for review.
            /// </summary>
            AsyncRemoteSignatureReceived = 19,
            /// <summary>
            /// A signature is required but none has been requested yet.
            /// </summary>
            NoSignatureRequested = 20,
            /// <summary>
            /// The asynchronous signature request was canceled, or no request applies.
            /// </summary>
            AsyncSignatureCanceled = 21,
            /// <summary>
            /// The call's signature request has been captured but not yet finalized.
            /// </summary>
            SignatureCaptured = 22,
            /// <summary>
            /// The call's signature request has been sent and waits for the signature.
            /// </summary>
            SignatureSent = 23,
            /// <summary>
            /// The call's signature date is set.
            /// </summary>
            SignatureFinalized = 24,
            /// <summary>
            /// The call has no signature request and no signature.
            /// </summary>
            NoSignature = 25,
        }

        /// <summary>
        /// The current status of the specified signature.
        /// </summary>
        public SignatureStatus SignStatus { get; set; }

        /// <summary>
        /// If a signature has been accepted/captured per the accompanying response status. Then, this will hold
        /// the payload representing the signature.
        /// </summary>
        public string Signature { get; set; }
        /// <summary>
        /// Specifies WHEN a signature has been captured timestamp. Uses format MM/dd/yyyy hh:mm:ss AM/PM
        /// </summary>
        public string CapturedTimestamp { get; set; }
        /// <summary>
        /// Holds the merged URL that is serving the marketing banner image used in signature capture.
        /// </summary>
        public string MarketingBannerURL { get; set; }
    }
}
