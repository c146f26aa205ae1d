using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable CS0618
#pragma warning disable IDE1019
namespace SeltaVo.AI.OpenAPI.Models
{
    /// <summary>
    /// Request body for email regeneration
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class AgenticEmailRequest : IAdditionalDataHolder, IParsable
    {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>The additional_data property</summary>
        public global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_additional_data? AdditionalDataProperty { get; set; }
        /// <summary>The ClientPlatform property</summary>
        public global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_client_platform? ClientPlatform { get; set; }
        /// <summary>
        /// GUID of the Conversation
        /// </summary>
        public string? ConversationId { get; set; }
        /// <summary>The CurrentViews property</summary>
        public List<string>? CurrentViews { get; set; }
        /// <summary>
        /// Rewrite instructions from the user
        /// </summary>
        public string? EmailRewriteText { get; set; }
        /// <summary>GUID of the Original Chat Request to be regenerated</summary>
        public string? Id { get; set; }
        /// <summary>The Tools property</summary>
        public List<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>? Tools { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest"/> and sets the default values.
        /// </summary>
        public AgenticEmailRequest()
        {
            // Starts empty so that unknown fields survive a round trip.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // There is no discriminator, so this type is always created.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary&lt;string, Action&lt;IParseNode&gt;&gt;</returns>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers()
        {
            // The same fields as AbstractChatRequest plus email_rewrite_text, with the same wire
            // names, but this class does not derive from AbstractChatRequest.
            return new Dictionary<string, Action<IParseNode>>
            {
                { "additional_data", n => { AdditionalDataProperty = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_additional_data>(global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_additional_data.CreateFromDiscriminatorValue); } },
                { "client_platform", n => { ClientPlatform = n.GetEnumValue<global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_client_platform>(); } },
                { "conversation_id", n => { ConversationId = n.GetStringValue(); } },
                { "current_views", n => { CurrentViews = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                { "email_rewrite_text", n => { EmailRewriteText = n.GetStringValue(); } },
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
            // A null writer throws before anything is written.
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_additional_data>("additional_data", AdditionalDataProperty);
            writer.WriteEnumValue<global::SeltaVo.AI.OpenAPI.Models.AgenticEmailRequest_client_platform>("client_platform", ClientPlatform);
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteCollectionOfPrimitiveValues<string>("current_views", CurrentViews);
            // The rewrite instructions sit between current_views and id, in the same alphabetical
            // order as the deserializer map.
            writer.WriteStringValue("email_rewrite_text", EmailRewriteText);
            writer.WriteStringValue("id", Id);
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>("tools", Tools);
            // The bag is written last; a bag key that matches a known field would produce a
            // duplicate.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS0618
