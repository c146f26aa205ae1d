/*
 * Holds one dynamic attribute value record, with a separate typed slot for each kind of value:
 * text, long text, date, date-time, checkbox and number. Each setter passes its backing field by
 * reference to the inherited SetProperty helper. A read-only property returns the related
 * configuration object from the inherited References map when it has been loaded there.
 */
using System;

namespace SeltaVo.Model
{
    public class MDynamicAttribute : SObject
    {
        /// <summary>
        /// Fields have no initializers, so strings and nullable values start as null and the two
        /// bools start as false.
        /// </summary>
        private string _account__v;
        private string _dynamic_attribute_configuration__v;
        private string _dynamic_attribute_name__v;
        private string _dynamic_attribute_label__v;
        private string _dynamic_attribute_value_text__v;
        private string _dynamic_attribute_value_text_area__v;
        private DateTime? _dynamic_attribute_value_date__v;
        private DateTime? _dynamic_attribute_value_date_time__v;
        /// <summary>
        /// Non-nullable, so an unset checkbox value reads as false.
        /// </summary>
        private bool _dynamic_attribute_value_checkbox__v;
        private decimal? _dynamic_attribute_value_number__v;
        private string _dynamic_attribute_record_type__v;
        private bool _active__v;
        private string _dynamic_attribute_description__v;
        private string _dynamic_attribute_help_text__v;
        private string _entity_reference_id__v;

        /// <summary>
        /// The base constructor runs first, then SObjName is set so the instance is identified as a
        /// dynamic attribute.
        /// </summary>
        public MDynamicAttribute() : base()
        {
            this.SObjName = "dynamic_attribute__v";
        }

        public string account__v
        {
            get => _account__v;
            // The field is passed by ref so the inherited helper can assign it directly.
            set => SetProperty(ref _account__v, value);
        }

        /// <summary>
        /// Holds the configuration id as a string; the loaded configuration object itself is
        /// exposed separately by DynamicAttributeConfiguration.
        /// </summary>
        public string dynamic_attribute_configuration__v
        {
            get => _dynamic_attribute_configuration__v;
            set => SetProperty(ref _dynamic_attribute_configuration__v, value);
        }

        public string dynamic_attribute_name__v
        {
            get => _dynamic_attribute_name__v;
            set => SetProperty(ref _dynamic_attribute_name__v, value);
        }

        public string dynamic_attribute_label__v
        {
            get => _dynamic_attribute_label__v;
            set => SetProperty(ref _dynamic_attribute_label__v, value);
        }

        public string dynamic_attribute_value_text__v
        {
            get => _dynamic_attribute_value_text__v;
            set => SetProperty(ref _dynamic_attribute_value_text__v, value);
        }

        public string dynamic_attribute_value_text_area__v
        {
            get => _dynamic_attribute_value_text_area__v;
            set => SetProperty(ref _dynamic_attribute_value_text_area__v, value);
        }

        public DateTime? dynamic_attribute_value_date__v
        {
            get => _dynamic_attribute_value_date__v;
            set => SetProperty(ref _dynamic_attribute_value_date__v, value);
        }

        public DateTime? dynamic_attribute_value_date_time__v
        {
            get => _dynamic_attribute_value_date_time__v;
            set => SetProperty(ref _dynamic_attribute_value_date_time__v, value);
        }

        public bool dynamic_attribute_value_checkbox__v
        {
            get => _dynamic_attribute_value_checkbox__v;
            set => SetProperty(ref _dynamic_attribute_value_checkbox__v, value);
        }

        public decimal? dynamic_attribute_value_number__v
        {
            get => _dynamic_attribute_value_number__v;
            set => SetProperty(ref _dynamic_attribute_value_number__v, value);
        }

        public string dynamic_attribute_record_type__v
        {
            get => _dynamic_attribute_record_type__v;
            set => SetProperty(ref _dynamic_attribute_record_type__v, value);
        }

        public bool active__v
        {
            get => _active__v;
            set => SetProperty(ref _active__v, value);
        }

        public string dynamic_attribute_description__v
        {
            get => _dynamic_attribute_description__v;
            set => SetProperty(ref _dynamic_attribute_description__v, value);
        }

        public string dynamic_attribute_help_text__v
        {
            get => _dynamic_attribute_help_text__v;
            set => SetProperty(ref _dynamic_attribute_help_text__v, value);
        }

        public string entity_reference_id__v
        {
            get => _entity_reference_id__v;
            set => SetProperty(ref _entity_reference_id__v, value);
        }

        /// <summary>
        /// Returns null in three cases: References is null, the key is missing, or the stored value
        /// is not an MDynamicAttributeConfiguration, because the as cast yields null on a type
        /// mismatch.
        /// </summary>
        public MDynamicAttributeConfiguration DynamicAttributeConfiguration
        {
            get
            {
                // Checking ContainsKey first avoids indexing a key that is absent.
                if (References != null && References.ContainsKey("dynamic_attribute_configuration__vr"))
                {
                    // The key uses the __vr suffix, which keeps it distinct from the __v id field
                    // name above.
                    return References["dynamic_attribute_configuration__vr"] as MDynamicAttributeConfiguration;
                }
                return null;
            }
        }
    }
}
