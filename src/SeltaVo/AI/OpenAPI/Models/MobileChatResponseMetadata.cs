using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Models {
    // Identifiers that come back with a chat or compliance reply: agent name, conversation,
    // response and request IDs. All are plain strings with no format check.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    internal class MobileChatResponseMetadata : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The agent name.</summary>
        public string? Agent { get; set; }
        /// <summary>The conversation UUID.</summary>
        public string? ConversationId { get; set; }
        /// <summary>The response ID.</summary>
        public string? Id { get; set; }
        /// <summary>The request UUID.</summary>
        public string? RequestId { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata"/> and sets the default values.
        /// </summary>
        public MobileChatResponseMetadata() {
            // Always non-null after construction, so Serialize can pass it on without checking.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No subtypes are mapped here, so the node is only checked for null and never read.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Response "id" and "request_id" are separate keys mapped to separate properties.
            // Swapping them here would silently swap the values.
            return new Dictionary<string, Action<IParseNode>> {
                {"agent", n => { Agent = n.GetStringValue(); } },
                {"conversation_id", n => { ConversationId = n.GetStringValue(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"request_id", n => { RequestId = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("agent", Agent);
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("request_id", RequestId);
            // Unknown metadata fields round-trip through this bag after the four known ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
