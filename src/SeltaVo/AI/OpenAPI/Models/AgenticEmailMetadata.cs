using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
#pragma warning disable CS0618
#pragma warning disable IDE1019
namespace SeltaVo.AI.OpenAPI.Models
{
    /// <summary>
    /// Holds only the conversation id; any other metadata the server sends is kept in
    /// AdditionalData.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AgenticEmailMetadata : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Conversation id for this part of the chat if present.
        /// </summary>
        public string? ConversationId { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailMetadata"/> and sets the default values.
        /// </summary>
        public AgenticEmailMetadata()
        {
            // Starts empty so that unknown fields survive a round trip.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailMetadata"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.AgenticEmailMetadata CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // There is no discriminator, so this type is always created.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.AgenticEmailMetadata();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // Only conversation_id is mapped; other keys go to AdditionalData.
            return new Dictionary<string, Action<IParseNode>>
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
            // A null writer throws; a null ConversationId is passed to the writer as null.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
