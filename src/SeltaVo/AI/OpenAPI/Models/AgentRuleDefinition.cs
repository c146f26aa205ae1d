#pragma warning disable CS1591

namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Identifies one agent rule by its id and its rule type. Fields it does not declare are kept.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AgentRuleDefinition : global::Microsoft.Kiota.Abstractions.Serialization.IAdditionalDataHolder, global::Microsoft.Kiota.Abstractions.Serialization.IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public global::System.Collections.Generic.IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Agent Rule Type
        /// </summary>
        public global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition_agent_rule_type? AgentRuleType { get; set; }
        /// <summary>
        /// Read as a plain string, with no format check.
        /// </summary>
        public string? Id { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition"/> and sets the default values.
        /// </summary>
        public AgentRuleDefinition() {
            // AdditionalData starts empty.
            AdditionalData = new global::System.Collections.Generic.Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition CreateFromDiscriminatorValue(global::Microsoft.Kiota.Abstractions.Serialization.IParseNode parseNode) {
            // No discriminator is read, so this always creates an AgentRuleDefinition.
            if(parseNode is null) throw new global::System.ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A <see cref="global::System.Collections.Generic.IDictionary{TKey, TValue}"/></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> GetFieldDeserializers() {
            // "agent_rule_type" is read as an enum. A value the enum does not know comes back as a
            // result of the enum parse rather than being placed in AdditionalData.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<global::Microsoft.Kiota.Abstractions.Serialization.IParseNode>> {
                {"agent_rule_type", n => { AgentRuleType = n.GetEnumValue<global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition_agent_rule_type>(); } },
                {"id", n => { Id = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(global::Microsoft.Kiota.Abstractions.Serialization.ISerializationWriter writer) {
            // Rejects a null writer before writing.
            if(writer is null) throw new global::System.ArgumentNullException(nameof(writer));
            // The enum is written back under its JSON name "agent_rule_type".
            writer.WriteEnumValue<global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition_agent_rule_type>("agent_rule_type", AgentRuleType);
            writer.WriteStringValue("id", Id);
            // Unknown fields are written last.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
