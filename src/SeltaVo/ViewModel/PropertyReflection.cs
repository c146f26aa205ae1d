/*
 * Reads one field value from a data object in one of two modes. A normal field is read through a
 * reflected PropertyInfo; a custom field is read by name from an SObject's CustomFields
 * dictionary. The constructor that is used fixes the mode.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.ViewModel
{
    public class PropertyReflection
    {
        public Type FieldType { get; set; }
        public System.Reflection.PropertyInfo FieldProperty { get; set; }
        public bool IsCustomField { get; set; }
        public string CustomFieldName { get; set; }

        public PropertyReflection(Type type, System.Reflection.PropertyInfo pInfo)
        {
            FieldType = type;
            FieldProperty = pInfo;
            IsCustomField = false;
        }

        public PropertyReflection(Type type, string customFieldName)
        {
            FieldType = type;
            IsCustomField = true;
            CustomFieldName = customFieldName;
        }

        /// <summary>
        /// Returns null for null data or a null FieldType. A custom field also yields null when its
        /// name is empty, data is not an SObject, CustomFields is empty or the key is absent.
        /// FieldType only gates the read; the value itself comes from FieldProperty.
        /// </summary>
        public object GetPropertyValue(object data)
        {
            if (data == null || FieldType == null)
                return null;

            if (IsCustomField)
            {
                if (!string.IsNullOrEmpty(CustomFieldName))
                {
                    var sobject = data as SObject;
                    if (sobject != null && sobject.CustomFields.Count > 0)
                    {
                        if (sobject.CustomFields.ContainsKey(CustomFieldName))
                            return sobject.CustomFields[CustomFieldName];
                    }
                }
            }
            else
                return FieldProperty.GetValue(data);

            return null;
        }
    }
}
