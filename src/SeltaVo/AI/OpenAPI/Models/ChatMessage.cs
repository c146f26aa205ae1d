#pragma warning disable CS1591
using Microsoft.Kiota.Abstractions.Extensions;
using System.Collections.Generic;

namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// One chat message with its text, role, follow-up suggestions and widgets. Fields it does not
    /// declare are kept.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ChatMessage : global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, global::Microsoft.Kiota.Abstractions.Serialization.IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public global::System.Collections.Generic.IDictionary<string, object> AdditionalData { get; set; }
        public global::System.DateTimeOffset? CreatedAt { get; set; }
        public string? Display { get; set; }
        public List<string>? Followups { get; set; }
        public string? Id { get; set; }
        public string? Message { get; set; }
        public global::SeltaVo.AI.OpenAPI.Models.ChatMessage_role? Role { get; set; }
        public string? Voice { get; set; }
        /// <summary>
        /// Widgets is stored as an UntypedNode, so it accepts any JSON shape without a typed model.
        /// </summary>
        public global::Microsoft.Kiota.Abstractions.Serialization.UntypedNode? Widgets { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.ChatMessage"/> and sets the default values.
        /// </summary>
        public ChatMessage() {
            // AdditionalData starts empty. The other properties stay null until they are parsed or
            // set.
            AdditionalData = new global::System.Collections.Generic.Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.ChatMessage"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.ChatMessage CreateFromDiscriminatorValue(global::Microsoft.Kiota.Abstractions.Serialization.IParseNode parseNode) {
            // No discriminator is read, so this always creates a ChatMessage.
            if(parseNode is null) throw new global::System.ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.ChatMessage();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.IDictionary{TKey, TValue}"/></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> GetFieldDeserializers() {
            // "followups" becomes a List only when the array is present. With ?.AsList(), a
            // missing array leaves Followups null rather than an empty list.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> {
                {"created_at", n => { CreatedAt = n.GetDateTimeOffsetValue(); } },
                {"display", n => { Display = n.GetStringValue(); } },
                {"followups", n => { Followups = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"message", n => { Message = n.GetStringValue(); } },
                {"role", n => { Role = n.GetEnumValue<global::SeltaVo.AI.OpenAPI.Models.ChatMessage_role>(); } },
                {"voice", n => { Voice = n.GetStringValue(); } },
                {"widgets", n => { Widgets = n.GetObjectValue<global::Microsoft.Kiota.Abstractions.Serialization.UntypedNode>(global::Microsoft.Kiota.Abstractions.Serialization.UntypedNode.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(global::Microsoft.Kiota.Abstractions.Serialization.ISerializationWriter writer) {
            // Rejects a null writer before writing.
            if(writer is null) throw new global::System.ArgumentNullException(nameof(writer));
            writer.WriteDateTimeOffsetValue("created_at", CreatedAt);
            writer.WriteStringValue("display", Display);
            // A null Followups is passed straight to the writer, so a missing list and an empty
            // list can be written differently.
            writer.WriteCollectionOfPrimitiveValues<string>("followups", Followups);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("message", Message);
            // Role is written through its enum mapping under "role".
            writer.WriteEnumValue<global::SeltaVo.AI.OpenAPI.Models.ChatMessage_role>("role", Role);
            writer.WriteStringValue("voice", Voice);
            // Widgets is written back as the untyped JSON tree it was read as.
            writer.WriteObjectValue<global::Microsoft.Kiota.Abstractions.Serialization.UntypedNode>("widgets", Widgets);
            // Unknown fields are written after all the declared fields.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
