using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Record with no declared fields: every key the service returns for it is kept only in
    /// AdditionalData.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class TranspositionResultV2_record : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="TranspositionResultV2_record"/> and sets the default values.
        /// </summary>
        public TranspositionResultV2_record() {
            // This dictionary is the only storage this type has, so it has to exist before
            // parsing.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="TranspositionResultV2_record"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static TranspositionResultV2_record CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Rejects a null node; otherwise returns a plain instance, because the node is never
            // read.
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new TranspositionResultV2_record();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Empty on purpose, so every incoming key is kept as additional data and none is
            // dropped.
            return new Dictionary<string, Action<IParseNode>> {
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // Serializing writes back exactly the keys that parsing collected.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
