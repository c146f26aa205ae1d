using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Result of an insight check: a list of rule evaluations plus metadata. Both may be null.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class InsightQualityResponse : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            // Unknown response keys are kept here, so newer server fields are not lost.
            get; set; }
#nullable enable
        /// <summary>Gets or sets the evaluations property value.</summary>
        public List<SeltaVo.AI.OpenAPI.Models.RuleEvaluation>? Evaluations
        {
            // Null when the server omits the key, which differs from an empty list meaning no
            // evaluations.
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the metadata property value. The InsightQualityMetadata property</summary>
        public SeltaVo.AI.OpenAPI.Models.InsightQualityMetadata? Metadata
        {
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.InsightQualityResponse"/> and sets the default values.
        /// </summary>
        public InsightQualityResponse()
        {
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.InsightQualityResponse"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.InsightQualityResponse CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.InsightQualityResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "evaluations", n => { Evaluations = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.RuleEvaluation>(global::SeltaVo.AI.OpenAPI.Models.RuleEvaluation.CreateFromDiscriminatorValue)?.AsList(); } },
                { "metadata", n => { Metadata = n.GetObjectValue<global::SeltaVo.AI.OpenAPI.Models.InsightQualityMetadata>(global::SeltaVo.AI.OpenAPI.Models.InsightQualityMetadata.CreateFromDiscriminatorValue); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.RuleEvaluation>("evaluations", Evaluations);
            // A null Metadata is handed to the writer as it is.
            writer.WriteObjectValue<global::SeltaVo.AI.OpenAPI.Models.InsightQualityMetadata>("metadata", Metadata);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
