using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Describes a tool the device exposes to the assistant. Type defaults to function.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class DeviceToolDefinition : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            get; set; }
#nullable enable
        /// <summary>Gets or sets the description property value.</summary>
        public string? Description
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the input_schema property value.</summary>
        public DeviceToolDefinition_input_schema? InputSchema
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the name property value.</summary>
        public string? Name
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the type property value. Defaults to function.</summary>
        public string? Type
        {
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition"/> and sets the default values.
        /// </summary>
        public DeviceToolDefinition()
        {
            AdditionalData = new Dictionary<string, object>();
            // This default is set before deserialization. A payload without a "type" key therefore
            // keeps "function", while an explicit null overwrites it with null.
            Type = "function";
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "description", n => { Description = n.GetStringValue(); } },
                { "input_schema", n => { InputSchema = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition_input_schema>(global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition_input_schema.CreateFromDiscriminatorValue); } },
                { "name", n => { Name = n.GetStringValue(); } },
                { "type", n => { Type = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("description", Description);
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition_input_schema>("input_schema", InputSchema);
            writer.WriteStringValue("name", Name);
            // Because of the constructor default, a new instance writes "function" unless Type is
            // changed.
            writer.WriteStringValue("type", Type);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
