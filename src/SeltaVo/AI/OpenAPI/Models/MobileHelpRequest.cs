using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Models {
    // Help request base type. The "type" field picks the concrete subtype when it is created from
    // JSON.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    internal class MobileHelpRequest : AbstractChatRequest, IParsable {
        /// <summary>Error details for validation_rule help.</summary>
        public UntypedNode? Error { get; set; }
        /// <summary>Optional record context for validation_rule help.</summary>
        public MobileHelpRequest_record_data? RecordData { get; set; }
        /// <summary>The discriminator property used to identify the type of request.</summary>
        public string? Type { get; set; }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.MobileHelpRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            // Reads "type" before any fields are parsed, to choose the subtype. A missing node
            // gives null, and a null value falls to the default branch.
            var mappingValue = parseNode.GetChildNode("type")?.GetStringValue();
            // Matching is exact and case-sensitive. Any unknown or missing type gives a plain
            // MobileHelpRequest, which has no subtype-specific fields.
            return mappingValue switch {
                "validation_rule" => new global::SeltaVo.AI.OpenAPI.Models.MobileValidationRuleHelpRequest(),
                "tortenex_message" => new global::SeltaVo.AI.OpenAPI.Models.MobileTortenexMessageHelpRequest(),
                _ => new global::SeltaVo.AI.OpenAPI.Models.MobileHelpRequest(),
            };
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public override IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>>(base.GetFieldDeserializers()) {
                {"error", n => { Error = n.GetObjectValue<Microsoft.Kiota.Abstractions.Serialization.UntypedNode>(Microsoft.Kiota.Abstractions.Serialization.UntypedNode.CreateFromDiscriminatorValue); } },
                {"record_data", n => { RecordData = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileHelpRequest_record_data>(global::SeltaVo.AI.OpenAPI.Models.MobileHelpRequest_record_data.CreateFromDiscriminatorValue); } },
                {"type", n => { Type = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public override void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // Base fields are written first. Type is not set automatically by the subtype, so it
            // must be filled in or the discriminator is left out.
            base.Serialize(writer);
            writer.WriteObjectValue<Microsoft.Kiota.Abstractions.Serialization.UntypedNode>("error", Error);
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileHelpRequest_record_data>("record_data", RecordData);
            writer.WriteStringValue("type", Type);
        }
    }
}
#pragma warning restore CS1591
