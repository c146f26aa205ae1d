using Microsoft.Kiota.Abstractions.Extensions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Validation Rule result arguments collected from the test
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ValidationRuleArguments : IAdditionalDataHolder, IParsable {
        /// <summary>Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
        /// <summary>
        /// Error locations of the validation error, returns only when validation error occurs. The data format of this field will look like &quot;{layout_name1}-{column_label1}&quot; or &quot;{view_name}-{column_label}&quot;
        /// </summary>
        public List<string> ErrorLocations { get; set; }
        /// <summary>
        /// Error message of the validation error
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Validation rule label
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// Validation rule unique name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Validation rule object API name
        /// </summary>
        public string ObjectName { get; set; }
        /// <summary>
        /// Validation rule validation expression
        /// </summary>
        public string ValidationExpression { get; set; }
        /// <summary>
        /// Instantiates a new <see cref="ValidationRuleArguments"/> and sets the default values.
        /// </summary>
        public ValidationRuleArguments() {
            // Set here so unknown reply keys can be stored without a null check.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="ValidationRuleArguments"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static ValidationRuleArguments CreateFromDiscriminatorValue(IParseNode parseNode) {
            // Only guards against a null node; the result is always this exact type.
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new ValidationRuleArguments();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        public virtual IDictionary<string, Action<IParseNode>> GetFieldDeserializers() {
            // Snake_case JSON names map to the PascalCase properties below; a renamed key on the
            // service side would leave its property null.
            return new Dictionary<string, Action<IParseNode>> {
                { "error_locations", n => { ErrorLocations = n.GetCollectionOfPrimitiveValues<string>()?.AsList(); } },
                { "error_message", n => { ErrorMessage = n.GetStringValue(); } },
                { "label", n => { Label = n.GetStringValue(); } },
                { "name", n => { Name = n.GetStringValue(); } },
                { "object_name", n => { ObjectName = n.GetStringValue(); } },
                { "validation_expression", n => { ValidationExpression = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer) {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // Keys are written in the same order as the deserializer table, with extra data last
            // so it cannot come before the known fields.
            writer.WriteCollectionOfPrimitiveValues<string>("error_locations", ErrorLocations);
            writer.WriteStringValue("error_message", ErrorMessage);
            writer.WriteStringValue("label", Label);
            writer.WriteStringValue("name", Name);
            writer.WriteStringValue("object_name", ObjectName);
            writer.WriteStringValue("validation_expression", ValidationExpression);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
