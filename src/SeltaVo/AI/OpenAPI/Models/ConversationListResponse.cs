using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Response listing conversation summaries. Conversations stays null when the key is absent,
    /// which is not the same as an empty list.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ConversationListResponse : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            get; set; }
#nullable enable
        /// <summary>Gets or sets the conversations property value.</summary>
        public List<SeltaVo.AI.OpenAPI.Models.ConversationSummary>? Conversations
        {
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.ConversationListResponse"/> and sets the default values.
        /// </summary>
        public ConversationListResponse()
        {
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.ConversationListResponse"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.ConversationListResponse CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            // Returns the concrete type, since this model has no subtypes.
            return new global::SeltaVo.AI.OpenAPI.Models.ConversationListResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            // Each array element is built through
            // ConversationSummary.CreateFromDiscriminatorValue.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "conversations", n => { Conversations = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.ConversationSummary>(global::SeltaVo.AI.OpenAPI.Models.ConversationSummary.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // A null list is passed straight to the writer, and the writer decides whether the key
            // is written.
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.ConversationSummary>("conversations", Conversations);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
