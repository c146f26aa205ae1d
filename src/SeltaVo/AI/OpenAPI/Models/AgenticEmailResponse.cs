#pragma warning disable CS1591

namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Response envelope with a metadata object and a result object. Other fields are kept in
    /// AdditionalData.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AgenticEmailResponse : global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, global::Microsoft.Kiota.Abstractions.Serialization.IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public global::System.Collections.Generic.IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Null when "metadata" is absent from the JSON.
        /// </summary>
        public global::SeltaVo.AI.OpenAPI.Models.AgenticEmailMetadata? Metadata { get; set; }
        /// <summary>
        /// Null when "result" is absent from the JSON.
        /// </summary>
        public global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResult? Result { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResponse"/> and sets the default values.
        /// </summary>
        public AgenticEmailResponse() {
            // AdditionalData starts empty, so fields the parser does not know can be stored
            // without a null check.
            AdditionalData = new global::System.Collections.Generic.Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResponse"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResponse CreateFromDiscriminatorValue(global::Microsoft.Kiota.Abstractions.Serialization.IParseNode parseNode) {
            // No discriminator is read, so this always returns a plain AgenticEmailResponse.
            if(parseNode is null) throw new global::System.ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.IDictionary{TKey, TValue}"/></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> GetFieldDeserializers() {
            // The keys must match the JSON names exactly. A key that differs in any way, such as
            // case, sends that field to AdditionalData.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> {
                {"metadata", n => { Metadata = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.AgenticEmailMetadata>(global::SeltaVo.AI.OpenAPI.Models.AgenticEmailMetadata.CreateFromDiscriminatorValue); } },
                {"result", n => { Result = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResult>(global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResult.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(global::Microsoft.Kiota.Abstractions.Serialization.ISerializationWriter writer) {
            // Rejects a null writer before any field is written.
            if(writer is null) throw new global::System.ArgumentNullException(nameof(writer));
            // Fields are written in a fixed order, with the declared fields first and then the
            // unknown fields.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.AgenticEmailMetadata>("metadata", Metadata);
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResult>("result", Result);
            // Written last, so stored unknown fields follow the declared ones in the output.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
