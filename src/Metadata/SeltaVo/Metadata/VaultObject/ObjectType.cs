/*
 * Models an object type read from JSON and adds read-only aliases with record-style names (id,
 * name__v, Api_Name__v and others) that map onto the JSON-backed properties. The aliases are
 * marked JsonIgnore, so they are not written under duplicate keys when serializing.
 * ObjectTypeField holds per-type field settings: a name, a required flag, picklist entry names, a
 * default formula and criteria.
 */
using System;
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultObject
{
    [System.Diagnostics.DebuggerDisplay("ObjectType: {Name}")]
    public class ObjectType
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("default")]
        public bool Default { get; set; }

        [JsonProperty("creatable")]
        public bool Creatable { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("apiName")]
        public string ApiName { get; set; } = string.Empty;

        [JsonProperty("objectName")]
        public string ObjectName { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;

        // no live object on describe layoutProxy call
        [JsonProperty("personType")]
        public bool PersonType { get; set; }

        [JsonProperty("typeFields")]
        public ObjectTypeField[] TypeFields { get; set; } = Array.Empty<ObjectTypeField>();

        [JsonProperty("validationRules")]
        public MetadataValidationRule[] MetadataValidationRules { get; set; } = Array.Empty<MetadataValidationRule>();
        #region Properties That Support The Tortenex Schema Import

        /// <summary>
        /// True only when the type is both creatable and active.
        /// </summary>
        public bool Available => this.Creatable && this.Active;

        [JsonIgnore]
        public string id => this.Id;

        /// <summary>
        /// This returns Label, not Name, so code that reads name__v gets the display label.
        /// </summary>
        [JsonIgnore]
        public string name__v => this.Label;

        [JsonIgnore]
        public string Api_Name__v => this.ApiName;

        [JsonIgnore]
        public string Object_Name__v => this.ObjectName;

        /// <summary>
        /// The same constant is returned for every instance, whatever the JSON contained.
        /// </summary>
        [JsonIgnore]
        public string SObjName { get => "object_type__v"; }

        [JsonIgnore]
        public bool IsActive => this.Active;

        [JsonIgnore]
        public bool Person_Type__v => this.PersonType;

        /// <summary>
        /// Maps Active to a status string: false gives inactive__v and true gives active__v.
        /// </summary>
        [JsonIgnore]
        public string Status__v => this.Active == false ? "inactive__v" : "active__v";

        /// <summary>
        /// Returns Label rather than Name, so string conversions and lists show the label.
        /// </summary>
        public override string ToString() => this.Label;

        #endregion Properties That Support The Tortenex Schema Import
    }

    public class ObjectTypeField
    {
        /// <summary>
        /// Unlike the other strings, Name is nullable. When it is null, ToString yields just the
        /// "ObjectTypeField: " prefix.
        /// </summary>
        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("required")]
        public bool IsRequired { get; set; }

        [JsonProperty("picklistEntries")]
        public string[] PicklistEntries { get; set; } = Array.Empty<string>();

        [JsonProperty("defaultValueFormula")]
        public string? DefaultValueFormula { get; set; }

        [JsonProperty("relationshipCriteria")]
        public string RelationshipCriteria { get; set; } = string.Empty;

        public override string ToString() => "ObjectTypeField: " + Name;
    }
}
