using Microsoft.Kiota.Abstractions.Serialization;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System;
namespace SeltaVo.AI.OpenAPI.Models {
    /// <summary>
    /// Request body carrying user and call context for compliance rules. Every field is an optional
    /// string, so a missing JSON key and an explicit null both leave the property null.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal class ComplianceRequestParameters : IAdditionalDataHolder, IParsable 
    {
        /// <summary>Gets or sets the AdditionalData property value. Stores additional data not described in the OpenAPI description found when deserializing. Can be used for serialization as well.</summary>
        public IDictionary<string, object> AdditionalData
        {
            // Holds JSON keys that have no entry in GetFieldDeserializers, so unknown fields
            // survive a read and write round trip.
            get; set; }
#nullable enable
        /// <summary>Gets or sets the call_country property value. The CallCountry property</summary>
        public string? CallCountry
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the call_state_province property value. The CallStateProvince property</summary>
        public string? CallStateProvince
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the user_country property value. The UserCountry property</summary>
        public string? UserCountry
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the user_department property value. The UserDepartment property</summary>
        public string? UserDepartment
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the user_division property value. The UserDivision property</summary>
        public string? UserDivision
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the user_id property value. The UserId property</summary>
        public string? UserId
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the user_state_province property value. The UserStateProvince property</summary>
        public string? UserStateProvince
        {
            get; set; }
#nullable restore
#nullable enable
        /// <summary>Gets or sets the user_type property value. The UserType property</summary>
        public string? UserType
        {
            get; set; }
#nullable restore
        /// <summary>
        /// Instantiates a new <see cref="global::SeltaVo.AI.OpenAPI.Models.ComplianceRequestParameters"/> and sets the default values.
        /// </summary>
        public ComplianceRequestParameters()
        {
            // Starts as an empty dictionary so Serialize can pass it to WriteAdditionalData
            // without a null check.
            AdditionalData = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a new instance of the appropriate class based on discriminator value
        /// </summary>
        /// <returns>A <see cref="global::SeltaVo.AI.OpenAPI.Models.ComplianceRequestParameters"/></returns>
        /// <param name="parseNode">The parse node to use to read the discriminator value and create the object</param>
        public static new global::SeltaVo.AI.OpenAPI.Models.ComplianceRequestParameters CreateFromDiscriminatorValue(IParseNode parseNode)
        {
            // Only the null check looks at the node. No discriminator is read, so this always
            // builds a plain ComplianceRequestParameters.
            if(parseNode == null) throw new ArgumentNullException(nameof(parseNode));
            return new global::SeltaVo.AI.OpenAPI.Models.ComplianceRequestParameters();
        }
        /// <summary>
        /// The deserialization information for the current model
        /// </summary>
        /// <returns>A IDictionary<string, Action<IParseNode>></returns>
        public virtual global::System.Collections.Generic.IDictionary<string, global::System.Action<IParseNode>> GetFieldDeserializers()
        {
            // The keys must match the snake_case JSON names exactly. A renamed key stops that
            // field being read, and its value is kept in AdditionalData instead.
            return new global::System.Collections.Generic.Dictionary<string, global::System.Action<IParseNode>>
            {
                { "call_country", n => { CallCountry = n.GetStringValue(); } },
                { "call_state_province", n => { CallStateProvince = n.GetStringValue(); } },
                { "user_country", n => { UserCountry = n.GetStringValue(); } },
                { "user_department", n => { UserDepartment = n.GetStringValue(); } },
                { "user_division", n => { UserDivision = n.GetStringValue(); } },
                { "user_id", n => { UserId = n.GetStringValue(); } },
                { "user_state_province", n => { UserStateProvince = n.GetStringValue(); } },
                { "user_type", n => { UserType = n.GetStringValue(); } },
            };
        }
        /// <summary>
        /// Serializes information the current object
        /// </summary>
        /// <param name="writer">Serialization writer to use to serialize this model</param>
        public virtual void Serialize(ISerializationWriter writer)
        {
            if(writer == null) throw new ArgumentNullException(nameof(writer));
            // The write keys mirror the read keys, so a rename has to be made in both methods.
            writer.WriteStringValue("call_country", CallCountry);
            writer.WriteStringValue("call_state_province", CallStateProvince);
            writer.WriteStringValue("user_country", UserCountry);
            writer.WriteStringValue("user_department", UserDepartment);
            writer.WriteStringValue("user_division", UserDivision);
            writer.WriteStringValue("user_id", UserId);
            writer.WriteStringValue("user_state_province", UserStateProvince);
            writer.WriteStringValue("user_type", UserType);
            // Written last, after the typed fields. A key here that repeats a typed field's name
            // would appear twice in the output.
            writer.WriteAdditionalData(AdditionalData);
        }
    }
}
