/*
 * Wraps a metadata Field with a .NET type and decides by reflection whether the field's name
 * matches a public property on that type. A field counts as dynamic when no such property exists
 * or when no type was supplied.
 */
using System;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace MelneDor.HostApp.Applications.Models
{
    public class DynamicField
    {
        private readonly Type _objectType;

        public DynamicField(Field field, Type objectType)
        {
            Field = field;
            _objectType = objectType;
        }

        public string Name => Field.Name;
        public string Label => Field.Label;
        public Field Field { get; set; }

        /// <summary>
        /// Example: a field named Name checked against a type with a public Name property gives
        /// false; with a null object type it is always true.
        /// </summary>
        public bool IsDynamicField => !PropertyExists();

        private bool PropertyExists()
        {
            return _objectType != null && _objectType.GetProperty(Name) != null;
        }
    }
}
