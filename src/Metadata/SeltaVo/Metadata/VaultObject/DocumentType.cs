/*
 * JSON models for document types. A DocumentType carries active, creatable and binder-creatable
 * flags, its id, name, label and type name, and an array of TypeField entries that each hold only
 * a name. The flags default to false, and the strings and the array default to empty values when
 * their keys are absent.
 */
using System;
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultObject
{
    [System.Diagnostics.DebuggerDisplay("DocumentType: {Label} ({Name})")]
    public class DocumentType
    {
        [JsonProperty("active")]
        public bool IsActive { get; set; }

        [JsonProperty("binderCreatable")]
        public bool IsBinderCreatable { get; set; }

        [JsonProperty("creatable")]
        public bool IsCreatable { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("typeName")]
        public string TypeName { get; set; } = string.Empty;

        [JsonProperty("typeFields")]
        public TypeField[] TypeFields { get; set; } = Array.Empty<TypeField>();
    }

    [System.Diagnostics.DebuggerDisplay("TypeField: {Name}")]
    public class TypeField
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }
}
