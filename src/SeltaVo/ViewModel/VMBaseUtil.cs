/*
 * Caches VMField dictionaries built from page layout configs, keyed by object type, record type
 * id, optional section name and mode. On a cache miss, the empty dictionary is registered first
 * and then filled from each section in VSections, or only from the named one. The cache is static
 * and shared by every caller until Clear empties it.
 */
using Metadata;
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.View;
using SeltaVo.View.Metadata;

namespace SeltaVo.ViewModel
{
    class VMBaseUtil
    {
        /// <summary>
        /// Must initialize _vmFields before any VMBase{obj} instance created
        /// </summary>
        internal static IDictionary<string, IDictionary<string, VMField>> _vmFields = new Dictionary<string, IDictionary<string, VMField>>();

        public static IDictionary<string, VMField> GetVMFieldsForEdit(string sobjectType, string recTypeId, string sectionHeaderName = null)
        {
            // A null section name gives the same key as an empty one; e.g. account__v with record
            // type RT1 and no section gives "account__v.RT1..true".
            string key = sobjectType + "." + recTypeId + "." + sectionHeaderName + ".true"; // true means for edit mode
            IDictionary<string, VMField> fields;
            if (!_vmFields.TryGetValue(key, out fields))
            {
                fields = new Dictionary<string, VMField>();
                _vmFields.Add(key, fields);

                var descriptionConfig = DescribePageBuilder.CreatePageConfig(sobjectType, recTypeId, eObjectState.Edit);
                var descrPage = descriptionConfig.CreateTortenexPage();
                foreach (DescribeSectionConfig vSection in descriptionConfig.VSections)
                {
                    // With a section name, only the section whose name matches exactly contributes
                    // fields.
                    if (sectionHeaderName.IsSomething() && !sectionHeaderName.Equals(vSection.DescrSection.Name))
                    { // filled FilterSection filter with conditions
                        continue;
                    }
                    var sectionVMFields = vSection.CreateTortenexSectionVMFields(descrPage);
                    foreach (var pair in sectionVMFields)
                    {
                        // Dictionary.Add throws on a duplicate key, so field keys must be unique
                        // across the sections that are included.
                        fields.Add(pair.Key, pair.Value);
                    }
                }
            }
            return fields;
        }
        
        public static IDictionary<string, VMField> GetVMFieldsForNew(string sobjectType, string recTypeId, string sectionHeaderName = null)
        {
            // New mode uses the .New suffix, so the edit and new layouts for the same record type
            // are cached separately.
            string key = sobjectType + "." + recTypeId + "." + sectionHeaderName + ".New";
            IDictionary<string, VMField> fields;
            if (!_vmFields.TryGetValue(key, out fields))
            {
                fields = new Dictionary<string, VMField>();
                _vmFields.Add(key, fields);

                var descriptionConfig = DescribePageBuilder.CreatePageConfig(sobjectType, recTypeId, eObjectState.New);
                var descrPage = descriptionConfig.CreateTortenexPage();
                foreach (DescribeSectionConfig vSection in descriptionConfig.VSections)
                {
                    if (sectionHeaderName.IsSomething() && !sectionHeaderName.Equals(vSection.DescrSection.Name))
                    { // filled FilterSection filter with conditions
                        continue;
                    }
                    var sectionVMFields = vSection.CreateTortenexSectionVMFields(descrPage);
                    foreach (var pair in sectionVMFields)
                    {
                        fields.Add(pair.Key, pair.Value);
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Drops every cached layout; the next call for each key rebuilds it from the page config.
        /// </summary>
        public static void Clear()
        {
            _vmFields.Clear();
        }
    }
}
