using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Models {
    // Reply to a compliance check. It reuses the chat metadata type, so the IDs have the same
    // shape as in chat replies.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    internal class MobileComplianceResponse : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>General compliance message (no direct equivalent in legacy API).</summary>
        public MobileChatResponseMetadata? Metadata { get; set; }
        /// <summary>The compliance check output.</summary>
        public List<MobileComplianceResult>? Results { get; set; }
        /// <summary>Overall status of the compliance completion.</summary>
        public MobileComplianceResponse_status? Status { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResponse"/> and sets the default values.
        /// </summary>
        public MobileComplianceResponse() {
            // Always non-null after construction, so Serialize can pass it on without checking.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResponse CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No subtypes are mapped here, so the node is only checked for null and never read.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"metadata", n => { Metadata = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata>(global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata.CreateFromDiscriminatorValue); } },
                {"results", n => { Results = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResult>(global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResult.CreateFromDiscriminatorValue)?.AsList(); } },
                {"status", n => { Status = n.GetEnumValue<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResponse_status>(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata>("metadata", Metadata);
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResult>("results", Results);
            // A null Status writes nothing for this key.
            writer.WriteEnumValue<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResponse_status>("status", Status);
            // Flushes unknown fields after the known ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
