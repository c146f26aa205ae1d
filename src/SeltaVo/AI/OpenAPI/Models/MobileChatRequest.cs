using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Models {
    // Request body for a chat call, built on the shared chat request fields. It reads and writes
    // its own three JSON fields after those of the base class, and keeps no additional-data bag of
    // its own.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    internal class MobileChatRequest : AbstractChatRequest, IParsable {
        /// <summary>The agent rule to use for this request, defining the agent ID and optional message filtering rules. This controls which agent handles the request and gets priority if passed with an Agent ID.</summary>
        public AgentRuleDefinition? AgentRule { get; set; }
        /// <summary>The message to send to the model.</summary>
        public string? Message { get; set; }
        /// <summary>Enables and disables reasoning when in Router mode.</summary>
        public bool? RouterReasoningEnabled { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileChatRequest"/> and sets the default values.
        /// </summary>
        public MobileChatRequest() : base() {
            // Starts as false rather than null, so a fresh request writes an explicit false for
            // router_reasoning_enabled unless the caller changes it. Deserializing a payload
            // without the field keeps the false, while an explicit JSON null overwrites it with
            // null.
            RouterReasoningEnabled = false;
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.MobileChatRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No subtypes are mapped here, so the node is only checked for null and never read.
            // Every payload becomes a plain MobileChatRequest.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.MobileChatRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public override IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Copies the base deserializers first and then adds these keys. A key that is already
            // in the base map would make the collection initializer throw on the duplicate add, so
            // new field names must not clash with base ones.
            return new Dictionary<string, Action<IParseNode>>(base.GetFieldDeserializers()) {
                {"agent_rule", n => { AgentRule = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition>(global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition.CreateFromDiscriminatorValue); } },
                {"message", n => { Message = n.GetStringValue(); } },
                {"router_reasoning_enabled", n => { RouterReasoningEnabled = n.GetBoolValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public override void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // Base fields are written first, so they come before this class's fields in the JSON
            // output. Property order does not matter to JSON readers.
            base.Serialize(writer);
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.AgentRuleDefinition>("agent_rule", AgentRule);
            writer.WriteStringValue("message", Message);
            writer.WriteBoolValue("router_reasoning_enabled", RouterReasoningEnabled);
        }
    }
}
#pragma warning restore CS1591
