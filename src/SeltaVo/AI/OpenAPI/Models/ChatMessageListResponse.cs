#pragma warning disable CS1591
using Microsoft.Kiota.Abstractions.Extensions;
using System.Collections.Generic;

namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// One page of chat history for a conversation, with the conversation id and its messages.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ChatMessageListResponse : global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, global::Microsoft.Kiota.Abstractions.Serialization.IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public global::System.Collections.Generic.IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Read from and written to "conversation_id", as a plain string.
        /// </summary>
        public string? ConversationId { get; set; }
        /// <summary>Messages in the chat ordered from oldest to current.</summary>
        public List<global::SeltaVo.AI.OpenAPI.Models.ChatMessage>? Messages { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.ChatMessageListResponse"/> and sets the default values.
        /// </summary>
        public ChatMessageListResponse() {
            // AdditionalData starts empty.
            AdditionalData = new global::System.Collections.Generic.Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.ChatMessageListResponse"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.ChatMessageListResponse CreateFromDiscriminatorValue(global::Microsoft.Kiota.Abstractions.Serialization.IParseNode parseNode) {
            // No discriminator is read, so this always creates this type.
            if(parseNode is null) throw new global::System.ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.ChatMessageListResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.IDictionary{TKey, TValue}"/></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> GetFieldDeserializers() {
            // Messages keep the array order from the JSON. The order has to stay unchanged,
            // because the list is documented as running from oldest to current.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> {
                {"conversation_id", n => { ConversationId = n.GetStringValue(); } },
                {"messages", n => { Messages = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.ChatMessage>(global::SeltaVo.AI.OpenAPI.Models.ChatMessage.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(global::Microsoft.Kiota.Abstractions.Serialization.ISerializationWriter writer) {
            // Rejects a null writer before writing.
            if(writer is null) throw new global::System.ArgumentNullException(nameof(writer));
            writer.WriteStringValue("conversation_id", ConversationId);
            // Each message is written with ChatMessage.Serialize, in list order.
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.ChatMessage>("messages", Messages);
            // Unknown fields are written last.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
