/*
 * Data types that Newtonsoft.Json fills from an object description: the object's flags, labels and
 * prefix, plus arrays of fields, child relationships, object types, validation rules, lifecycles
 * with their states, and document types. Each JsonProperty string ties a property to its JSON key,
 * so a C# property can be renamed freely but the key string cannot. Most strings and arrays start
 * empty, but only when a key is absent; an explicit JSON null still overwrites them.
 * DescribeObjectResult also resolves a source field by name against its own Fields array.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Metadata.SeltaVo.Metadata.VaultObject
{
    public class ChildRelationship
    {
        [JsonProperty("childObject")]
        public string ChildObject { get; set; } = string.Empty;

        [JsonProperty("field")]
        public string Field { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        const string CASCADE = "CASCADE";

        [JsonProperty("relationDeletionStrategy")]
        public string RelationDeletionStrategy { get; set; }

        /// <summary>
        /// Compares with the CASCADE constant ignoring case, so "cascade" or "Cascade" also count;
        /// a null or absent strategy gives false.
        /// </summary>
        public bool HasCascadeDelete => string.Equals(RelationDeletionStrategy, CASCADE, System.StringComparison.OrdinalIgnoreCase);
    }

    public class ControlMetadata
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;
    }

    public class DescribeObjectResult
    {
        [JsonProperty("editable")]
        public bool Editable { get; set; }

        [JsonProperty("creatable")]
        public bool Creatable { get; set; }

        [JsonProperty("deletable")]
        public bool Deletable { get; set; }

        [JsonProperty("layoutable")]
        public bool Layoutable { get; set; }

        /// <summary>
        /// Controls and Fields have no empty default, unlike the other arrays here, so they stay
        /// null when the JSON omits them.
        /// </summary>
        [JsonProperty("controls")]
        public ControlMetadata[] Controls { get; set; }

        /// <summary>
        /// Neither flag is read from JSON, because they have no setter and no key; both always
        /// report true.
        /// </summary>
        public bool Queryable { get { return true; } }
        public bool Retrieveable { get { return true; } }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("labelPlural")]
        public string LabelPlural { get; set; } = string.Empty;

        [JsonProperty("prefix")]
        public string Prefix { get; set; } = string.Empty;

        [JsonProperty("fields")]
        public Field[] Fields { get; set; }

        [JsonProperty("childRelationships")]
        public ChildRelationship[] ChildRelationships { get; set; } = System.Array.Empty<ChildRelationship>();

        [JsonProperty("objectTypes")]
        public ObjectType[] ObjectTypes { get; set; } = System.Array.Empty<ObjectType>();

        [JsonProperty("validationRules")]
        public MetadataValidationRule[] MetadataValidationRules { get; set; } = System.Array.Empty<MetadataValidationRule>();

        [JsonProperty("lifecycles")]
        public LifeCycles[] LifeCycles { get; set; } = System.Array.Empty<LifeCycles>();

        [JsonProperty("documentTypes")]
        public DocumentType[] DocumentTypes { get; set; } = System.Array.Empty<DocumentType>();

        /// <summary>
        /// Drops one trailing "__c" or "__v" from sourceName. It then searches Fields for the bare
        /// name with "__c" first and "__v" second, and returns null if neither matches. Example:
        /// "status__v" becomes "status", and a field named "status__c" wins over one named
        /// "status__v" when both exist.
        /// </summary>
        public Field GetZvodSourceField(Field target, string sourceName)
        {
            if (sourceName.EndsWith("__c") || sourceName.EndsWith("__v"))
            {
                sourceName = sourceName.Remove(sourceName.Length - 3);
            }

            var field = Fields.FirstOrDefault(x => x.Name == sourceName + "__c") ??
                         Fields.FirstOrDefault(x => x.Name == sourceName + "__v");

            return field;
        }

        /// <summary>
        /// Returns Label, so lists and debug views show the display label rather than the type
        /// name.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }

    public class MetadataValidationRule
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; } = string.Empty;

        [JsonProperty("errorLocations")]
        public string[] ErrorLocations { get; set; } = System.Array.Empty<string>();

        [JsonProperty("validationExpression")]
        public string ValidationExpression { get; set; }
    }

    //  "lifecycles": [ 
    [System.Diagnostics.DebuggerDisplay("LifeCycles: {Label}({Name})")]
    public class LifeCycles
    {
        [JsonProperty("active")]
        public bool IsActive { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;

        [JsonProperty("states")]
        public LifeCycleState[] States { get; set; } = System.Array.Empty<LifeCycleState>();
    }

    //  "states": [ 
    [System.Diagnostics.DebuggerDisplay("LifeCycleState: {Label}({Name})")]
    public class LifeCycleState
    {
        [JsonProperty("active")]
        public bool IsActive { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;
    }
}
