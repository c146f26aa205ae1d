using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Models {
    // Request to check one message in a conversation for compliance, with client platform, current
    // views, record context, parameters and tool definitions.
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    internal class MobileComplianceRequest : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Mobile-specific additional data.</summary>
        public MobileComplianceRequest_additional_data? AdditionalDataProperty { get; set; }
        /// <summary>Client platform type.</summary>
        public MobileComplianceRequest_client_platform? ClientPlatform { get; set; }
        /// <summary>The conversation to check (required).</summary>
        public string? ConversationId { get; set; }
        /// <summary>Current app screens/views.</summary>
        public List<string>? CurrentViews { get; set; }
        /// <summary>The message ID to check (required).</summary>
        public string? Id { get; set; }
        /// <summary>Mobile record context data.</summary>
        public MobileComplianceRequest_record_data? RecordData { get; set; }
        /// <summary>Additional compliance check parameters.</summary>
        public ComplianceRequestParameters? RequestParameters { get; set; }
        /// <summary>Compliance validation tools available (overrides chat history tools).</summary>
        public List<DeviceToolDefinition>? Tools { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest"/> and sets the default values.
        /// </summary>
        public MobileComplianceRequest() {
            // Always non-null after construction, so Serialize can pass it on without checking.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No subtypes are mapped here, so the node is only checked for null and never read.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"additional_data", n => { AdditionalDataProperty = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest_additional_data>(global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest_additional_data.CreateFromDiscriminatorValue); } },
                {"client_platform", n => { ClientPlatform = n.GetEnumValue<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest_client_platform>(); } },
                {"conversation_id", n => { ConversationId = n.GetStringValue(); } },
                {"current_views", n => { CurrentViews = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                {"id", n => { Id = n.GetStringValue(); } },
                {"record_data", n => { RecordData = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest_record_data>(global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest_record_data.CreateFromDiscriminatorValue); } },
                {"request_parameters", n => { RequestParameters = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.ComplianceRequestParameters>(global::SeltaVo.AI.OpenAPI.Models.ComplianceRequestParameters.CreateFromDiscriminatorValue); } },
                {"tools", n => { Tools = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>(global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            // Writes the nested "additional_data" object. The unknown-fields bag is flushed
            // separately at the end.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest_additional_data>("additional_data", AdditionalDataProperty);
            writer.WriteEnumValue<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest_client_platform>("client_platform", ClientPlatform);
            writer.WriteStringValue("conversation_id", ConversationId);
            writer.WriteCollectionOfPrimitiveValues<string>("current_views", CurrentViews);
            writer.WriteStringValue("id", Id);
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.MobileComplianceRequest_record_data>("record_data", RecordData);
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.ComplianceRequestParameters>("request_parameters", RequestParameters);
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.DeviceToolDefinition>("tools", Tools);
            // Flushes unknown top-level fields after all the known ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
