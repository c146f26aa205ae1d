using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Metadata returned alongside rule evaluations. At present it carries only the conversation
    /// id.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class InsightQualityMetadata : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            get; set; }
#nullable enable
        /// <summary>Gets or sets the conversation_id property value.</summary>
        public string? ConversationId
        {
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.InsightQualityMetadata"/> and sets the default values.
        /// </summary>
        public InsightQualityMetadata()
        {
            // Keys other than conversation_id are kept here and written back out.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.InsightQualityMetadata"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.InsightQualityMetadata CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No subtype selection takes place, so the base type is always returned.
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.InsightQualityMetadata();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "conversation_id", n => { ConversationId = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // Writes null whenever the id was never set.
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
