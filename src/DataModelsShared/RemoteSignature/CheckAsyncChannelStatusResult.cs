using System.Linq;

namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Result object for the response for checking the status of an asynchronous signature request.
    /// </summary>
    public class CheckAsyncChannelStatusResult : RemoteSignatureRequestResult
    {
        /// <summary>
        /// The states available for Zoom Async Channel Connections
        /// </summary>
        public enum ChannelStatus
        {
            /// <summary>
            /// No status is currently set for the channel.
            /// </summary>
            None = 0,
            /// <summary>
            /// The channel has been created, but not yet initialized.
            /// </summary>
            Created = 1,
            /// <summary>
            /// The channel is ready to talk with the Subscriber - a Reader has subscribed to the channel
            /// </summary>
            Initialized = 2,
            /// <summary>
            /// The channel is currently connected. Publisher and Subscriber are both using the channel.
            /// </summary>
            Connected = 3,
            /// <summary>
            /// The channel is still able to connect, but the currently subscribed client(s) are not connected.
            /// </summary>
            Disconnected = 4,
            /// <summary>
            /// The channel is closed and will no longer exist in Zoom, and can no longer be accessed.
            /// </summary>
            Closed = 5,
            /// <summary>
            /// An error has occurred and the channel is no longer useable.
            /// </summary>
            Error = 6,

            // Names RemoteSignatureController and VMRemoteSignature use: the server's status
            // strings in capitals; a status it does not list (still pending) reads as None, and
            // an empty or failed status as Error.
            NONE = None,
            CREATED = Created,
            INITIALIZED = Initialized,
            CONNECTED = Connected,
            DISCONNECTED = Disconnected,
            CLOSED = Closed,
            INVALID = Error,
            PENDING = None,
            UNKNOWNERROR = Error
        }

        /// <summary>
        /// Channel Id returned from the service
        /// </summary>
        public string ChannelId { get; set; }
        /// <summary>
        /// The current status of the specified channel.
        /// </summary>
        public ChannelStatus Status { get; set; }
        /// <summary>
        /// Date when the channel was initialized (if initialized timestamp exist)
        /// </summary>
        public string InitializedDate { get; set; }


    }
}
