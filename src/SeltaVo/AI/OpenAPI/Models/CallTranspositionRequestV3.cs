#pragma warning disable CS1591

namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Like CallTranspositionRequest, with an extra call_context object. The record and
    /// call_context objects here are types of their own.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class CallTranspositionRequestV3 : global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, global::Microsoft.Kiota.Abstractions.Serialization.IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public global::System.Collections.Generic.IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Additional call context</summary>
        public global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3_call_context? CallContext { get; set; }
        /// <summary>
        /// Read from and written to "conversation_id", as a plain string.
        /// </summary>
        public string? ConversationId { get; set; }
        /// <summary>Text eligible to be transcribed</summary>
        public string? Input { get; set; }
        /// <summary>Recording location or content</summary>
        public global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3_record? Record { get; set; }
        /// <summary>Timestamp of recording</summary>
        public global::System.DateTimeOffset? RecordingTimestamp { get; set; }
        /// <summary>Semantic Model</summary>
        public string? SemanticModel { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3"/> and sets the default values.
        /// </summary>
        public CallTranspositionRequestV3() {
            // AdditionalData starts empty.
            AdditionalData = new global::System.Collections.Generic.Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3 CreateFromDiscriminatorValue(global::Microsoft.Kiota.Abstractions.Serialization.IParseNode parseNode) {
            // No discriminator is read, so the type is always CallTranspositionRequestV3.
            if(parseNode is null) throw new global::System.ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.IDictionary{TKey, TValue}"/></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> GetFieldDeserializers() {
            // There are six mapped keys. "call_context" and "record" each parse into a type that
            // stores all of its fields as unknown data.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> {
                {"call_context", n => { CallContext = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3_call_context>(global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3_call_context.CreateFromDiscriminatorValue); } },
                {"conversation_id", n => { ConversationId = n.GetStringValue(); } },
                {"input", n => { Input = n.GetStringValue(); } },
                {"record", n => { Record = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3_record>(global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3_record.CreateFromDiscriminatorValue); } },
                {"recording_timestamp", n => { RecordingTimestamp = n.GetDateTimeOffsetValue(); } },
                {"semantic_model", n => { SemanticModel = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(global::Microsoft.Kiota.Abstractions.Serialization.ISerializationWriter writer) {
            // Rejects a null writer before writing.
            if(writer is null) throw new global::System.ArgumentNullException(nameof(writer));
            // call_context is written first. Any change in field order shows up in the output
            // order.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3_call_context>("call_context", CallContext);
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteStringValue("input", Input);
            // The record's contents come only from its AdditionalData.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequestV3_record>("record", Record);
            // The DateTimeOffset is written with its offset preserved.
            writer.WriteDateTimeOffsetValue("recording_timestamp", RecordingTimestamp);
            writer.WriteStringValue("semantic_model", SemanticModel);
            // Unknown fields are written last.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
