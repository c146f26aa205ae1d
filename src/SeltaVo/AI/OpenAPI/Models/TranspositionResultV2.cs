using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Same shape as TranspositionResult, but with nullable annotations and the V2 error and record
    /// types.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class TranspositionResultV2 : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Null when "errors" is missing, since the parse result goes through a null-conditional
        /// AsList.
        /// </summary>
        public List<TranspositionErrorV2>? Errors { get; set; }
        /// <summary>
        /// Null when "record" is missing from the reply.
        /// </summary>
        public TranspositionResultV2_record? Record { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="TranspositionResultV2"/> and sets the default values.
        /// </summary>
        public TranspositionResultV2() {
            // Never null after construction, so extra keys can be added during parsing without a
            // check.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="TranspositionResultV2"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static TranspositionResultV2 CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Always returns the base type; the node is only checked for null, never read.
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new TranspositionResultV2();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // A reply key outside "errors" and "record" falls through to AdditionalData.
            return new Dictionary<string, Action<IParseNode>> {
                { "errors", n => { Errors = n.GetCollectionOfObjectValues<TranspositionErrorV2>(TranspositionErrorV2.CreateFromDiscriminatorValue)?.AsList(); } },
                { "record", n => { Record = n.GetObjectValue<TranspositionResultV2_record>(TranspositionResultV2_record.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // The known fields come first, then the extra data is written on top of them.
            writer.WriteCollectionOfObjectValues<TranspositionErrorV2>("errors", Errors);
            writer.WriteObjectValue<TranspositionResultV2_record>("record", Record);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
