/*
 * Models the metadata reply: a response status around a data part holding a URL, the user's name
 * and id, a context string, and nested permissions, labels and messages. Each nested object is
 * created up front, so Data.Permissions or Data.Labels can be read without a null check when the
 * reply leaves them out.
 */
using Newtonsoft.Json;

/*
 * Response models for the metadata.getMetadata() remote client api call.
 */
namespace DataModelsShared.RemoteMeeting
{
    public class EngageMetadata
    {
        [JsonProperty("responseStatus")]
        public string ResponseStatus { get; set; }

        [JsonProperty("data")]
        public EngageMetadataData Data { get; set; } = new EngageMetadataData();
    }

    public class EngageMetadataData
    {
        [JsonProperty("mcUrl")]
        public string McUrl { get; set; }

        [JsonProperty("permissions")]
        public EngageMetadataPermissions Permissions { get; set; } = new EngageMetadataPermissions();

        /// <summary>
        /// Nullable, so a reply that omits the key leaves null, which stays distinct from an
        /// explicit false.
        /// </summary>
        [JsonProperty("vmocPermissions")]
        public bool? VmocPermissions { get; set; }

        [JsonProperty("labels")]
        public EngageMetadataLabels Labels { get; set; } = new EngageMetadataLabels();

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("mcContext")]
        public string MCContext { get; set; }

        [JsonProperty("messages")]
        public EngageMetadataMessages Messages { get; set; } = new EngageMetadataMessages();
    }

    public class EngageMetadataPermissions
    {
        /// <summary>
        /// Like every flag in this class, null when its key is absent rather than defaulting to
        /// false.
        /// </summary>
        [JsonProperty("isEngageMeetingsEnabled")]
        public bool? IsEngageMeetingsEnabled { get; set; }

        [JsonProperty("canAddRemoveWebinarUsers")]
        public bool? CanAddRemoveWebinarUsers { get; set;  }

        [JsonProperty("canAddRemoveUsers")]
        public bool? CanAddRemoveUsers { get; set; }

        [JsonProperty("canStartRemoteMeetingFromOnline")]
        public bool? CanStartRemoteMeetingFromOnline { get; set; }

        [JsonProperty("hasKeyMessageCDNAndVaultPermissions")]
        public bool? HasKeyMessageCDNAndVaultPermissions { get; set; }
    }

    public class EngageMetadataLabels
    {
        [JsonProperty("profile")]
        public string Profile { get; set; }

        /// <summary>
        /// Mapped from the all-lowercase key "username", separate from EngageMetadataData.UserName,
        /// which reads "userName".
        /// </summary>
        [JsonProperty("username")]
        public string Username { get; set; }
    }
}
