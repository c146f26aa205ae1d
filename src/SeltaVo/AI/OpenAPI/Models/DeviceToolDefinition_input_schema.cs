using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Free-form JSON schema object. It declares no typed fields, so every key goes to
    /// AdditionalData.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class DeviceToolDefinition_input_schema : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            // This dictionary is the only store for the schema's contents.
            get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition_input_schema"/> and sets the default values.
        /// </summary>
        public DeviceToolDefinition_input_schema()
        {
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition_input_schema"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition_input_schema CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // Not marked new, unlike the other factories, yet it behaves the same way: it always
            // returns a fresh empty instance.
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition_input_schema();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            // The empty map sends every incoming key into AdditionalData.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // Writing AdditionalData alone reproduces the schema as it was read.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
