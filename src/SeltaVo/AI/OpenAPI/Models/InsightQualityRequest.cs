using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Request to check an AI-written insight against rules. It has both AdditionalData and
    /// AdditionalDataProperty, and the two are separate.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class InsightQualityRequest : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            // This is the catch-all for unmapped keys. It is not the "additional_data" JSON field.
            get; set; }
#nullable enable
        /// <summary>Gets or sets the additional_data property value.</summary>
        public SeltaVo.AI.OpenAPI.Models.InsightQualityRequest_additional_data? AdditionalDataProperty
        {
            // Property name takes a suffix so it does not clash with the AdditionalData holder
            // member. It maps to the JSON key "additional_data".
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the client_platform property value.</summary>
        public SeltaVo.AI.OpenAPI.Models.InsightQualityRequest_client_platform? ClientPlatform
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the conversation_id property value.</summary>
        public string? ConversationId
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the current_views property value.</summary>
        public List<string>? CurrentViews
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the id property value.</summary>
        public string? Id
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the insight_text property value.</summary>
        public string? InsightText
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the tools property value.</summary>
        public List<SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>? Tools
        {
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest"/> and sets the default values.
        /// </summary>
        public InsightQualityRequest()
        {
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "additional_data", n => { AdditionalDataProperty = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest_additional_data>(global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest_additional_data.CreateFromDiscriminatorValue); } },
                { "client_platform", n => { ClientPlatform = n.GetEnumValue<global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest_client_platform>(); } },
                { "conversation_id", n => { ConversationId = n.GetStringValue(); } },
                { "current_views", n => { CurrentViews = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                { "id", n => { Id = n.GetStringValue(); } },
                { "insight_text", n => { InsightText = n.GetStringValue(); } },
                { "tools", n => { Tools = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>(global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // The "additional_data" field is written here as an object, separate from the holder
            // dictionary written last.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest_additional_data>("additional_data", AdditionalDataProperty);
            writer.WriteEnumValue<global::SeltaVo.AI.OpenAPI.Models.InsightQualityRequest_client_platform>("client_platform", ClientPlatform);
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteCollectionOfPrimitiveValues<string>("current_views", CurrentViews);
            writer.WriteStringValue("id", Id);
            writer.WriteStringValue("insight_text", InsightText);
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>("tools", Tools);
            // Unmapped keys are emitted after all typed fields.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
