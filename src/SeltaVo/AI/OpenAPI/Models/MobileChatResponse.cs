using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Models {
    // Reply to a chat call: metadata, a list of generations and an overall status. Fields the
    // model does not know are kept in AdditionalData and written back out.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    internal class MobileChatResponse : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Metadata about the response, including request/conversation IDs.</summary>
        public MobileChatResponseMetadata? Metadata { get; set; }
        /// <summary>The model output generations.</summary>
        public List<MobileGeneration>? Results { get; set; }
        /// <summary>Overall status of the chat completion.</summary>
        public MobileChatResponse_status? Status { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse"/> and sets the default values.
        /// </summary>
        public MobileChatResponse() {
            // Always non-null after construction, so serialization can hand it straight to
            // WriteAdditionalData. Replacing it with null through the setter breaks that.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No subtypes are mapped here, so the node is only checked for null and never read.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Keys are the JSON property names in snake_case. JSON properties not listed here are
            // stored in AdditionalData and not dropped.
            return new Dictionary<string, Action<IParseNode>> {
                {"metadata", n => { Metadata = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata>(global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata.CreateFromDiscriminatorValue); } },
                {"results", n => { Results = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.MobileGeneration>(global::SeltaVo.AI.OpenAPI.Models.MobileGeneration.CreateFromDiscriminatorValue)?.AsList(); } },
                {"status", n => { Status = n.GetEnumValue<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse_status>(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponseMetadata>("metadata", Metadata);
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.MobileGeneration>("results", Results);
            // A null Status writes nothing for this key. The JSON text comes from the enum's
            // serialization attributes, not from its C# name.
            writer.WriteEnumValue<global::SeltaVo.AI.OpenAPI.Models.MobileChatResponse_status>("status", Status);
            // Written last, so unknown fields read earlier come out after the known ones. A key
            // that matches a known name would be written twice.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
