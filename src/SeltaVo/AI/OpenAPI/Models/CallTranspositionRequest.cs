#pragma warning disable CS1591

namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Request to transcribe a call. It carries the recording, the input text, a conversation id, a
    /// timestamp and a semantic model name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class CallTranspositionRequest : global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, global::Microsoft.Kiota.Abstractions.Serialization.IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public global::System.Collections.Generic.IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Read from and written to "conversation_id", as a plain string.
        /// </summary>
        public string? ConversationId { get; set; }
        /// <summary>Text eligible to be transcribed</summary>
        public string? Input { get; set; }
        /// <summary>Recording location or content</summary>
        public global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest_record? Record { get; set; }
        /// <summary>Timestamp of recording</summary>
        public global::System.DateTimeOffset? RecordingTimestamp { get; set; }
        /// <summary>Semantic Model</summary>
        public string? SemanticModel { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest"/> and sets the default values.
        /// </summary>
        public CallTranspositionRequest() {
            // AdditionalData starts empty so that unknown fields can be kept.
            AdditionalData = new global::System.Collections.Generic.Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest CreateFromDiscriminatorValue(global::Microsoft.Kiota.Abstractions.Serialization.IParseNode parseNode) {
            // No discriminator is read, so this always creates a CallTranspositionRequest.
            if(parseNode is null) throw new global::System.ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.IDictionary{TKey, TValue}"/></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> GetFieldDeserializers() {
            // The keys are snake_case JSON names. Changing a key breaks the round trip for that
            // field, which then moves into AdditionalData.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> {
                {"conversation_id", n => { ConversationId = n.GetStringValue(); } },
                {"input", n => { Input = n.GetStringValue(); } },
                {"record", n => { Record = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest_record>(global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest_record.CreateFromDiscriminatorValue); } },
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
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteStringValue("input", Input);
            // Record is a nested object whose own fields all live in its AdditionalData.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.CallTranspositionRequest_record>("record", Record);
            // The timestamp keeps its offset, so for example 10:00+02:00 is written with the
            // +02:00 offset.
            writer.WriteDateTimeOffsetValue("recording_timestamp", RecordingTimestamp);
            writer.WriteStringValue("semantic_model", SemanticModel);
            // Unknown fields are written after the five declared fields.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
