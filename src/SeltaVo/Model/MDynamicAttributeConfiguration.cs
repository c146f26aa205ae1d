/*
 * Describes how one dynamic attribute is configured: section, name, label, help, display order,
 * product and group scope, sharing, status, read-only and change-tracking flags, default value,
 * length, decimal places and allowed values. Setters go through the inherited SetProperty helper.
 * The class adds its status field to the inherited clone-exclusion set. It also derives its record
 * type name from the object type id through the metadata provider, and the multi-select picklist
 * check is answered from that name.
 */
using System.Collections.Generic;
using SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Model
{
    public class MDynamicAttributeConfiguration : SObject
    {
        private string _section_name__v;
        private string _attribute_name__v;
        private string _attribute_label__v;
        private string _description__v;
        private string _help_text__v;
        /// <summary>
        /// Display order is held as a string here, so any text comparison of it would put "10"
        /// before "2".
        /// </summary>
        private string _display_order__v;
        private string _product__v;
        private string _detail_group__v;
        private string _sharing_group__v;
        private string _dynamic_attribute_configuration_status__v;
        private string _applies_to__v;
        private bool _read_only__v;
        private string _default_value__v;
        private bool _track_changes__v;
        /// <summary>
        /// Length and decimal places are plain ints, so an unset value reads as 0.
        /// </summary>
        private int _length__v;
        private int _decimal_places__v;
        private string _available_values__v;
        private string _external_id__v;

        /// <summary>
        /// Sets SObjName after the base constructor so the instance is identified as a dynamic
        /// attribute configuration.
        /// </summary>
        public MDynamicAttributeConfiguration() : base()
        {
            this.SObjName = "dynamic_attribute_configuration__v";
        }

        public string section_name__v
        {
            get => _section_name__v;
            set => SetProperty(ref _section_name__v, value);
        }

        public string attribute_name__v
        {
            get => _attribute_name__v;
            set => SetProperty(ref _attribute_name__v, value);
        }

        public string attribute_label__v
        {
            get => _attribute_label__v;
            set => SetProperty(ref _attribute_label__v, value);
        }

        public string description__v
        {
            get => _description__v;
            set => SetProperty(ref _description__v, value);
        }

        public string help_text__v
        {
            get => _help_text__v;
            set => SetProperty(ref _help_text__v, value);
        }

        public string display_order__v
        {
            get => _display_order__v;
            set => SetProperty(ref _display_order__v, value);
        }

        public string product__v
        {
            get => _product__v;
            set => SetProperty(ref _product__v, value);
        }

        public string detail_group__v
        {
            get => _detail_group__v;
            set => SetProperty(ref _detail_group__v, value);
        }

        public string sharing_group__v
        {
            get => _sharing_group__v;
            set => SetProperty(ref _sharing_group__v, value);
        }

        public string dynamic_attribute_configuration_status__v
        {
            get => _dynamic_attribute_configuration_status__v;
            set => SetProperty(ref _dynamic_attribute_configuration_status__v, value);
        }

        public string applies_to__v
        {
            get => _applies_to__v;
            set => SetProperty(ref _applies_to__v, value);
        }

        public bool read_only__v
        {
            get => _read_only__v;
            set => SetProperty(ref _read_only__v, value);
        }

        public string default_value__v
        {
            get => _default_value__v;
            set => SetProperty(ref _default_value__v, value);
        }

        public bool track_changes__v
        {
            get => _track_changes__v;
            set => SetProperty(ref _track_changes__v, value);
        }

        public int length__v
        {
            get => _length__v;
            set => SetProperty(ref _length__v, value);
        }

        public int decimal_places__v
        {
            get => _decimal_places__v;
            set => SetProperty(ref _decimal_places__v, value);
        }

        public string available_values__v
        {
            get => _available_values__v;
            set => SetProperty(ref _available_values__v, value);
        }

        public string external_id__v
        {
            get => _external_id__v;
            set => SetProperty(ref _external_id__v, value);
        }

        public override HashSet<string> FieldsToNotClone
        {
            get
            {
                // Starts from the inherited set and adds the status field, so that field joins the
                // base exclusions; Add on a name already present leaves the set unchanged.
                var fields = base.FieldsToNotClone;
                fields.Add("dynamic_attribute_configuration_status__v");
                return fields;
            }
        }

        public string RecordTypeDeveloperName
        {
            get
            {
                // Recomputed on every read: the inherited object_type__v id is resolved to its API
                // name among this object's types, using the All filter.
                return MetadataProvider.GetObjectTypeApiNameById(object_type__v, 
                    "dynamic_attribute_configuration__v", ObjectTypeFilter.All);
            }
        }

        /// <summary>
        /// Compares ordinally with the literal on the left, so a null name from the lookup simply
        /// yields false; each call repeats the metadata lookup.
        /// </summary>
        public bool IsMultiSelectPicklist => "multi_select_picklist__v" == this.RecordTypeDeveloperName;
    }
}
