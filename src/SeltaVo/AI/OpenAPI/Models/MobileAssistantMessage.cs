using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Assistant reply containing text, tool calls and untyped metadata.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class MobileAssistantMessage : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            get; set; }
#nullable enable
        /// <summary>Gets or sets the metadata property value.</summary>
        public Microsoft.Kiota.Abstractions.Serialization.UntypedNode? Metadata
        {
            // Held as an UntypedNode, so any JSON shape is accepted without a declared model.
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the text property value.</summary>
        public string? Text
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the tool_calls property value.</summary>
        public List<SeltaVo.AI.OpenAPI.Models.MobileToolCall>? ToolCalls
        {
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileAssistantMessage"/> and sets the default values.
        /// </summary>
        public MobileAssistantMessage()
        {
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileAssistantMessage"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.MobileAssistantMessage CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.MobileAssistantMessage();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "metadata", n => { Metadata = n.GetObjectValue<global::Microsoft.Kiota.Abstractions.Serialization.UntypedNode>(global::Microsoft.Kiota.Abstractions.Serialization.UntypedNode.CreateFromDiscriminatorValue); } },
                { "text", n => { Text = n.GetStringValue(); } },
                { "tool_calls", n => { ToolCalls = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.MobileToolCall>(global::SeltaVo.AI.OpenAPI.Models.MobileToolCall.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // The untyped tree is written back in the shape it was read.
            writer.WriteObjectValue<global::Microsoft.Kiota.Abstractions.Serialization.UntypedNode>("metadata", Metadata);
            writer.WriteStringValue("text", Text);
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.MobileToolCall>("tool_calls", ToolCalls);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
