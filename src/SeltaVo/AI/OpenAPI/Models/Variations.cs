using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Variations from Central Translation Repository
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class Variations : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Cooler driving style variation
        /// </summary>
        public string Direct { get; set; }
        /// <summary>
        /// Warmer driving style variation
        /// </summary>
        public string Warm { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="Variations"/> and sets the default values.
        /// </summary>
        public Variations() {
            // Never null after construction, so parsing and serialization need no null check.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="Variations"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static Variations CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No discriminator is read; the node is checked only for null.
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new Variations();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Missing "direct" or "warm" keys leave the matching property null rather than empty.
            return new Dictionary<string, Action<IParseNode>> {
                { "direct", n => { Direct = n.GetStringValue(); } },
                { "warm", n => { Warm = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // The two rewrites are written under their JSON names, then any extra keys.
            writer.WriteStringValue("direct", Direct);
            writer.WriteStringValue("warm", Warm);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
