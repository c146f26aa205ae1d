#pragma warning disable CS0618
using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Response body of a transposition call: the service's error list plus the returned record,
    /// with any unlisted JSON fields kept in AdditionalData.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class TranspositionResult : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Stays null when the reply has no "errors" key; a present but empty array yields an empty
        /// list.
        /// </summary>
        public List<TranspositionError> Errors { get; set; }

        public TranspositionResult_record Record { get; set; }

        /// <summary>
        /// Instantiates a new <see cref="TranspositionResult"/> and sets the default values.
        /// </summary>
        public TranspositionResult() {
            // Starts empty so unknown keys found while parsing always have somewhere to go and
            // serialization never meets a null dictionary.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="TranspositionResult"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static TranspositionResult CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Nothing is read from the node because this type has no subtypes; the check only
            // rejects a null node.
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new TranspositionResult();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Keys must match the JSON names exactly; a key not listed here goes into
            // AdditionalData instead of a property.
            return new Dictionary<string, Action<IParseNode>> {
                { "errors", n => { Errors = n.GetCollectionOfObjectValues<TranspositionError>(TranspositionError.CreateFromDiscriminatorValue)?.AsList(); } },
                { "record", n => { Record = n.GetObjectValue<TranspositionResult_record>(TranspositionResult_record.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // Writes "errors" before "record", and extra data is written last, after the known
            // properties.
            writer.WriteCollectionOfObjectValues<TranspositionError>("errors", Errors);
            writer.WriteObjectValue<TranspositionResult_record>("record", Record);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
