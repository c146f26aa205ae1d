#pragma warning disable CS1591

namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Holds the generated email content variations. Fields it does not declare are kept in
    /// AdditionalData.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AgenticEmailResult : global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, global::Microsoft.Kiota.Abstractions.Serialization.IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public global::System.Collections.Generic.IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Content variations</summary>
        public global::SeltaVo.AI.OpenAPI.Models.Variations? Variations { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResult"/> and sets the default values.
        /// </summary>
        public AgenticEmailResult() {
            // AdditionalData starts empty so that unknown fields can be added while parsing.
            AdditionalData = new global::System.Collections.Generic.Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResult"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResult CreateFromDiscriminatorValue(global::Microsoft.Kiota.Abstractions.Serialization.IParseNode parseNode) {
            // No discriminator is read, so the result type is always this class.
            if(parseNode is null) throw new global::System.ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.AgenticEmailResult();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.IDictionary{TKey, TValue}"/></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> GetFieldDeserializers() {
            // Only "variations" is mapped. Any other key goes to AdditionalData.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> {
                {"variations", n => { Variations = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.Variations>(global::SeltaVo.AI.OpenAPI.Models.Variations.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(global::Microsoft.Kiota.Abstractions.Serialization.ISerializationWriter writer) {
            // Rejects a null writer before writing.
            if(writer is null) throw new global::System.ArgumentNullException(nameof(writer));
            // Variations is passed even when it is null, and the writer decides how a null value
            // is written.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.Variations>("variations", Variations);
            // Unknown fields are written after the declared field.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
