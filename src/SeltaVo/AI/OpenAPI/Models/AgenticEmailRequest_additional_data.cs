#pragma warning disable CS1591

namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Model with no declared properties. Every JSON field it receives lands in AdditionalData, and
    /// Serialize writes them all back, so the object carries the whole payload through unchanged.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AgenticEmailRequest_additional_data : global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, global::Microsoft.Kiota.Abstractions.Serialization.IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public global::System.Collections.Generic.IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_additional_data"/> and sets the default values.
        /// </summary>
        public AgenticEmailRequest_additional_data() {
            // AdditionalData starts as an empty dictionary, so readers and writers never see null
            // unless a caller assigns null through the public setter.
            AdditionalData = new global::System.Collections.Generic.Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_additional_data"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_additional_data CreateFromDiscriminatorValue(global::Microsoft.Kiota.Abstractions.Serialization.IParseNode parseNode) {
            // The node is checked only for null. No discriminator is read, so this always builds
            // this exact type.
            if(parseNode is null) throw new global::System.ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_additional_data();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.IDictionary{TKey, TValue}"/></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> GetFieldDeserializers() {
            // The map is empty, so the parser sends every incoming field to AdditionalData.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> {
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(global::Microsoft.Kiota.Abstractions.Serialization.ISerializationWriter writer) {
            // Rejects a null writer before anything is written.
            if(writer is null) throw new global::System.ArgumentNullException(nameof(writer));
            // This is the only output, so what gets written is exactly the stored unknown fields.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
