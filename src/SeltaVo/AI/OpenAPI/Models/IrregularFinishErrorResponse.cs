using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Error body for an abnormal model finish. It derives from ApiException, so it can be thrown
    /// as an exception.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class IrregularFinishErrorResponse : ApiException, IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            get; set; }
#nullable enable
        /// <summary>Gets or sets the finish_reason property value.</summary>
        public string? FinishReason
        {
            get; set; }
#nullable restore
        /// <inheritdoc/>
        public override string Message { get => MessageEscaped ?? string.Empty; }
#nullable enable
        /// <summary>Gets or sets the message property value.</summary>
        public string? MessageEscaped
        {
            // Named with a suffix to avoid hiding Exception.Message. It maps to the JSON key
            // "message".
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse"/> and sets the default values.
        /// </summary>
        public IrregularFinishErrorResponse()
        {
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            // Only the payload fields are filled in by deserialization. Values set on the
            // ApiException base are not read here.
            return new global::SeltaVo.AI.OpenAPI.Models.IrregularFinishErrorResponse();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "finish_reason", n => { FinishReason = n.GetStringValue(); } },
                { "message", n => { MessageEscaped = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            writer.WriteStringValue("finish_reason", FinishReason);
            // Writes the raw value, so a null message is written as null even though Message
            // returns an empty string.
            writer.WriteStringValue("message", MessageEscaped);
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
