using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Represents a JSON object with specific non-enforced properties
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    internal class MobileComplianceResult : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>Compliance issues detected.</summary>
        public List<ComplianceIssue>? Issues { get; set; }
        /// <summary>General compliance message.</summary>
        public string? Message { get; set; }
        /// <summary>Product diagnostics with check codes.</summary>
        public List<ProductDiagnostic>? Products { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResult"/> and sets the default values.
        /// </summary>
        public MobileComplianceResult() {
            // Always non-null after construction, so Serialize can pass it on without checking.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResult CreateFromDiscriminatorValue(IParseNode parseNode) {
            // No subtypes are mapped here, so the node is only checked for null and never read.
            _ = parseNode ?? throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.MobileComplianceResult();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            return new Dictionary<string, Action<IParseNode>> {
                {"issues", n => { Issues = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.ComplianceIssue>(global::SeltaVo.AI.OpenAPI.Models.ComplianceIssue.CreateFromDiscriminatorValue)?.AsList(); } },
                {"message", n => { Message = n.GetStringValue(); } },
                {"products", n => { Products = n.GetCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.ProductDiagnostic>(global::SeltaVo.AI.OpenAPI.Models.ProductDiagnostic.CreateFromDiscriminatorValue)?.AsList(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            _ = writer ?? throw new ArgumentNullException(nameof(writer));
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.ComplianceIssue>("issues", Issues);
            writer.WriteStringValue("message", Message);
            writer.WriteCollectionOfObjectValues<global::SeltaVo.AI.OpenAPI.Models.ProductDiagnostic>("products", Products);
            // Flushes unknown fields after the known ones.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
#pragma warning restore CS1591
