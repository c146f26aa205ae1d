using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
#pragma warning disable CS0618
#pragma warning disable IDE1019
namespace SeltaVo.AI.OpenAPI.Models
{
    /// <summary>
    /// Shared fields across all Main Chat Request types
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AbstractChatRequest : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The additional_data property</summary>
        public global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest_additional_data? AdditionalDataProperty { get; set; }
        /// <summary>The ClientPlatform property</summary>
        public global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest_client_platform? ClientPlatform { get; set; }
        /// <summary>
        /// Unique user defined ID for a Conversation Chat
        /// </summary>
        public string? ConversationId { get; set; }
        /// <summary>The CurrentViews property</summary>
        public List<string>? CurrentViews { get; set; }
        /// <summary>Unique user defined ID for a Main Chat Request</summary>
        public string? Id { get; set; }
        /// <summary>The Tools property</summary>
        public List<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>? Tools { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest"/> and sets the default values.
        /// </summary>
        public AbstractChatRequest()
        {
            // The bag starts empty so that unknown JSON fields can be kept and written back out.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // No discriminator is read; the base type is always returned.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // The keys are the wire names, in snake case. Fields not listed here go into
            // AdditionalData.
            return new Dictionary<string, Action<IParseNode>>
            {
                { "additional_data", n => { AdditionalDataProperty = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest_additional_data>(global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest_additional_data.CreateFromDiscriminatorValue); } },
                { "client_platform", n => { ClientPlatform = n.GetEnumValue<global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest_client_platform>(); } },
                { "conversation_id", n => { ConversationId = n.GetStringValue(); } },
                { "current_views", n => { CurrentViews = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                { "id", n => { Id = n.GetStringValue(); } },
                { "tools", n => { Tools = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>(global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // The additional_data JSON field is written from AdditionalDataProperty, which is a
            // different thing from the AdditionalData bag written last.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest_additional_data>("additional_data", AdditionalDataProperty);
            writer.WriteEnumValue<global::SeltaVo.AI.OpenAPI.Models.AbstractChatRequest_client_platform>("client_platform", ClientPlatform);
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteCollectionOfPrimitiveValues<string>("current_views", CurrentViews);
            writer.WriteStringValue("id", Id);
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>("tools", Tools);
            // Unknown fields are written after the known ones; a bag key that matches a known name
            // would produce a duplicate.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
