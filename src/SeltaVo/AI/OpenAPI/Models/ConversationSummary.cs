using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// One entry in a conversation list. Every field is nullable, including the timestamp.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ConversationSummary : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            get; set; }
#nullable enable
        /// <summary>Gets or sets the id property value.</summary>
        public string? Id
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the last_message_at property value.</summary>
        public DateTimeOffset? LastMessageAt
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the title property value.</summary>
        public string? Title
        {
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.ConversationSummary"/> and sets the default values.
        /// </summary>
        public ConversationSummary()
        {
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.ConversationSummary"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.ConversationSummary CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.ConversationSummary();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "id", n => { Id = n.GetStringValue(); } },
                { "last_message_at", n => { LastMessageAt = n.GetDateTimeOffsetValue(); } },
                { "title", n => { Title = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("id", Id);
            // Written back with its offset, which keeps round trips lossless.
            writer.WriteDateTimeOffsetValue("last_message_at", LastMessageAt);
            writer.WriteStringValue("title", Title);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
