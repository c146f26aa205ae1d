using System.Linq;

namespace DataModelsShared.RemoteSignature
{
    /// <summary>
    /// Result of creating an async signature request channel. ChannelStatus is a raw string here,
    /// not the ChannelStatus enum used by the status check result.
    /// </summary>
    public class CreateAsyncSignatureRequestChannelResult : RemoteSignatureRequestResult
    {
        /// <summary>
        /// Channel Id returned from the service
        /// </summary>
        public string ChannelId { get; set; }
        /// <summary>
        /// The status of the generated channel 
        /// </summary>
        public string ChannelStatus { get; set; }
        /// <summary>
        /// The channel will be domain associated
        /// </summary>
        public string ChannelDomain { get; set; }
        /// <summary>
        /// Date when the channel was initialized (if initialized timestamp exist)
        /// </summary>
        public string InitializedDate { get; set; }
        /// <summary>
        /// Short URL used for app link to open the Rep sign app
        /// </summary>
        public string ShortUrl { get; set; }
       
    }
}
