using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Help request about a validation rule (type validation_rule).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    internal class MobileValidationRuleHelpRequest : global::SeltaVo.AI.OpenAPI.Models.MobileHelpRequest, IParsable {
        /// <summary>The arguments property</summary>
        public global::SeltaVo.AI.OpenAPI.Models.ValidationRuleArguments? Arguments { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileValidationRuleHelpRequest"/> and sets the default values.
        /// </summary>
        public MobileValidationRuleHelpRequest() {
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.MobileValidationRuleHelpRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.MobileValidationRuleHelpRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public override IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>>(base.GetFieldDeserializers()) {
                {"arguments", n => { Arguments = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.ValidationRuleArguments>(global::SeltaVo.AI.OpenAPI.Models.ValidationRuleArguments.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public override void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            base.Serialize(writer);
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.ValidationRuleArguments>("arguments", Arguments);
        }
    }
}
#pragma warning restore CS1591
