using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Tortenex.CrmDesktop.Common.Features;

namespace Metadata.SeltaVo.Metadata.VaultObject
{
    /// <summary>
    /// One field from the object description. Several derived flags below look at Type, SubType,
    /// FormatMask and Formula together.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Field - Name: {Name}, Label: {Label}")]
    public class Field
    {
        /// <summary>
        /// These three backing fields feed UpdatePrecision, which every setter of Scale, MinValue
        /// and MaxValue calls again.
        /// </summary>
        private int _Scale;
        private decimal _MinValue;
        private decimal _MaxValue;

        //
        // Summary:
        //      Metadata attributes
        //

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("type")]
        public FieldType Type { get; set; }

        [JsonProperty("subtype")]
        public string? SubType { get; set; }

        [JsonProperty("currencyType")]
        public string? CurrencySubType { get; set; }

        /// <summary>
        /// Fallback backing field that deserializes the legacy snake_case "currency_type" property
        /// when the camelCase "currencyType" is absent.
        /// </summary>
        [JsonProperty("currency_type")]
        private string? CurrencySubTypeFallback
        {
            // Null is ignored, so a null "currency_type" cannot clear a value already set from
            // "currencyType". If both are present with values, whichever is read last wins.
            set
            {
                if (value != null)
                {
                    CurrencySubType = value;
                }
            }
        }

        /// <summary>
        /// The getter is private, so the value is only readable through GetIsRequiredOnObject and
        /// Nillable. XmlSerializer writes only properties with a public getter and setter, so this
        /// one is not stored in XML.
        /// </summary>
        [JsonProperty("required")]
        public bool Required { private get; set; }

        [JsonProperty("checkbox")]
        public bool CheckBox { get; set; }

        [JsonProperty("creatable")]
        public bool Creatable { get; set; }

        [JsonProperty("editable")]
        public bool Editable { get; set; }

        [JsonProperty("searchable")]
        public bool Searchable { get; set; }

        [JsonProperty("unique")]
        public bool Unique { get; set; }

        [JsonProperty("externalId")]
        public bool ExternalId { get; set; }

        [JsonProperty("formulaField")]
        public bool FormulaField { get; set; }

        [JsonProperty("rollup")]
        public bool Rollup { get; set; }

        [JsonProperty("relationshipType")]
        public string RelationshipType { get; set; } = string.Empty;

        [JsonProperty("maxLength")]
        public int MaxLength { get; set; }

        [JsonProperty("scale")]
        public int Scale
        {
            get
            {
                return _Scale;
            }

            set
            {
                _Scale = value;
                // Precision is recomputed on every set, so the result does not depend on the order
                // in which JSON sets scale, minValue and maxValue.
                UpdatePrecision();
            }
        }

        [JsonProperty("minValue")]
        public decimal MinValue
        {
            get
            {
                return _MinValue;
            }

            set
            {
                _MinValue = value;
                UpdatePrecision();
            }
        }

        [JsonProperty("maxValue")]
        public decimal MaxValue
        {
            get
            {
                return _MaxValue;
            }

            set
            {
                _MaxValue = value;
                UpdatePrecision();
            }
        }

        /// <summary>
        /// The getter is private, so this is read through GetDefaultValueFormulaOnObject. It is
        /// also not written by XmlSerializer.
        /// </summary>
        [JsonProperty("defaultValueFormula")]
        public string DefaultValueFormula { private get; set; } = string.Empty;

        [JsonProperty("formatMask")]
        public string FormatMask { get; set; } = string.Empty;

        [JsonProperty("formula")]
        public string Formula { get; set; } = string.Empty;

        [JsonProperty("relationshipOutboundName")]
        public string RelationshipOutboundName { get; set; } = string.Empty;

        [JsonProperty("relationshipInboundName")]
        public string RelationshipInboundName { get; set; } = string.Empty;

        [JsonProperty("relationshipCriteria")]
        public string RelationshipCriteria { get; set; } = string.Empty;

        [JsonProperty("picklistValues")]
        public PicklistEntry[] PicklistValues { get; set; } = Array.Empty<PicklistEntry>();

        /// <summary>
        /// The filter is lazy and runs again on every enumeration, so it reflects the current
        /// PicklistValues array.
        /// </summary>
        public IEnumerable<PicklistEntry> ActivePicklistValues => PicklistValues.Where((pv) => pv.Active);

        /// <summary>
        /// Set only by UpdatePrecision. It is marked XmlIgnore, so it is rebuilt when Scale,
        /// MinValue or MaxValue are set during load.
        /// </summary>
        [XmlIgnore]
        public int IntegralDigits { get; private set; } = 0;

        [XmlIgnore]
        public int Precision { get; private set; } = 0;

        [JsonProperty("multivalue")]
        public bool Multivalue { get; set; }

        [JsonProperty("picklist")]
        public string? GlobalPicklistName { get; set; }

        [JsonProperty("controllingField")]
        public string ControllingField { get; set; } = string.Empty;

        [JsonProperty("picklistDependencies")]
        public PicklistDependencies PicklistDependencies { get; set; } = new();

        [JsonProperty("autoNumber")]
        public bool AutoNumber { get; set; }

        [JsonProperty("helpContent")]
        public string? HelpContent { get; set; }

        [JsonProperty("listColumn")]
        public bool ListColumn { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("relationshipName")]
        public string? RelationshipName { get; set; }

        [JsonProperty("sourceField")]
        public string? SourceField { get; set; }

        [JsonProperty("sourceObject")]
        public string? SourceObject { get; set; }

        /// <summary>
        /// Different from IsRelationshipType
        /// If the field has the SourceField, SourceObject, and RelationshipName properties there, then this field is a lookup field
        ///
        /// If the field has a property that has the same name as the relationship, it is a relationship field
        /// However, there will still be 3 properties that defines this field as a lookup field
        /// </summary>
        public bool IsLookupField => (RelationshipName?.IsSomething(true) ?? false) && (SourceField?.IsSomething(true) ?? false) && (SourceObject?.IsSomething(true) ?? false);

        /// <summary>
        /// Summary:
        ///     Not part of the original JSON contract; this is an artifact of not implementing the Enhanced Field Blanking spec.
        /// </summary>
        [JsonProperty("enhancedBlankHandling")]
        public string? enhancedBlankHandling { get; set; }

        /// <summary>
        /// Based on enhancedBlankHandling value
        /// </summary>
        [XmlIgnore]
        public bool BlankAsBlank => string.Equals(enhancedBlankHandling, "Empty", StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Nillable - false is not nillable
        /// nillable - true is nillable
        /// non-required data is nillable
        /// </summary>
        [XmlIgnore]
        public bool Nillable => !Required;

        /// <summary>
        /// A Number field qualifies for sqlite integral type when the Scale is 0
        /// </summary>
        [XmlIgnore]
        public bool IsIntegralType => Type == FieldType.Number && Scale == 0;

        /// <summary>
        /// For all numeric fields, the max value and min value determine the data type that will be wrote into xml schema
        /// </summary>
        [XmlIgnore]
        public bool IsSystemInt32 => IsIntegralType
                    && MinValue >= int.MinValue
                    && MinValue <= int.MaxValue
                    && MaxValue >= int.MinValue
                    && MaxValue <= int.MaxValue;

        // PROPERTIES TO FOLLOW THE VAULT'S TYPE DEFINITIONS
        /// <summary>
        /// Based on the Field's
        ///     Type is Number
        ///     FormatMask starts with "Percent(" or "PercentFormat("
        ///     SubType is "Percent"
        /// </summary>
        [XmlIgnore]
        public bool IsPercent
        {
            get
            {
                // Only Number fields qualify. Either prefix on the mask, or the subtype, is
                // enough.
                return Type == FieldType.Number && ((FormatMask?.StartsWithIgnoreCase("Percent(") ?? false) || (FormatMask?.StartsWithIgnoreCase("PercentFormat(") ?? false) || (SubType?.IsSameAs("Percent") ?? false));
            }
        }

        /// <summary>
        /// Based on the Field's
        ///     Type is Text
        ///     FormatMask starts with "EmailFormat("
        ///     SubType is "Email"
        /// </summary>
        [XmlIgnore]
        public bool IsEmail
        {
            get
            {
                return Type == FieldType.String && ((FormatMask?.StartsWithIgnoreCase("EmailFormat(") ?? false) || (SubType?.IsSameAs("Email") ?? false));
            }
        }

        /// <summary>
        /// Based on the Field's
        ///     Type is Text
        ///     Formula contains "Hyperlink(" on a formula field
        ///     FormatMask starts with "LinkFormat("
        ///     SubType is "Link"
        /// </summary>
        [XmlIgnore]
        public bool IsUrl
        {
            get
            {
                // The Hyperlink( test only counts when FormulaField is true. A plain text field
                // whose Formula contains it does not qualify.
                return Type == FieldType.String && ((FormulaField && (Formula?.ContainsIgnoreCase("Hyperlink(") ?? false)) || (FormatMask?.StartsWithIgnoreCase("LinkFormat(") ?? false) || (SubType?.IsSameAs("Link") ?? false));
            }
        }

        /// <summary>
        /// Based on the Field's
        ///     Type is Text
        ///     FormatMask starts with "PhoneFormat("
        ///     SubType is "Phone"
        /// </summary>
        [XmlIgnore]
        public bool IsPhone
        {
            get
            {
                return Type == FieldType.String && ((FormatMask?.StartsWithIgnoreCase("PhoneFormat(") ?? false) || (SubType?.IsSameAs("Phone") ?? false));
            }
        }

        /// <summary>
        /// Based on the Field's
        ///     Type is Text
        ///     FormatMask starts with "TimeFormat("
        ///     SubType is "Time"
        /// </summary>
        [XmlIgnore]
        public bool IsTimeOnly
        {
            get
            {
                return Type == FieldType.String && ((FormatMask?.StartsWithIgnoreCase("TimeFormat(") ?? false) || (SubType?.IsSameAs("Time") ?? false));
            }
        }

        /// <summary>
        /// Based on the Field's
        ///     Type is Number
        ///     SubType is "Currency"
        /// </summary>
        [XmlIgnore]
        public bool IsCurrency
        {
            get
            {
                return Type == FieldType.Number && (SubType?.IsSameAs("Currency") ?? false);
            }
        }

        /// <summary>
        /// Based on the Field's
        ///     Type is Number
        ///
        /// Currently this is only used for computing default values so that null is set for the field value
        /// </summary>
        [XmlIgnore]
        [Obsolete]
        public bool IsNumberFieldType
        {
            get
            {
                return Type == FieldType.Number;
            }
        }

        /// <summary>
        /// Time-only fields count here even though their Type is Text.
        /// </summary>
        [XmlIgnore]
        public bool IsDateRelatedType => Type == FieldType.Date || Type == FieldType.DateTime || IsTimeOnly;

        [XmlIgnore]
        public bool IsAttachment
        {
            get
            {
                return Type == FieldType.Attachment;
            }
        }

        /// <summary>
        /// Creates the implicit default value of the field:
        /// null for date related, number and boolean fields, otherwise an empty string
        /// </summary>
        public object? GetImplicitDefaultValue()
        {
            // Number fields get null here because IsNumberFieldType is still read, even though it
            // is obsolete.
            if (IsDateRelatedType || IsNumberFieldType)
            {
                return null;
            }
            if (Type == FieldType.Boolean)
            {
                return null;
            }
            // Every other type, including Text, Picklist and Attachment, gets an empty string.
            return string.Empty;
        }

        /// <summary>
        /// These stubbed items are to fix the legacy XML deserialization
        /// specifically of the Field Type when it is a Event field
        /// these are removed in the new fields model
        /// </summary>
        public bool RestrictedPicklist { get => false; set { } }

        [XmlIgnore]
        public bool DependentPicklist => !string.IsNullOrEmpty(PicklistDependencies?.ControllingField);

        /// <summary>
        /// This is a shallow copy. PicklistValues, PicklistDependencies and the other reference
        /// members are shared with the original.
        /// </summary>
        public Field Clone()
        {
            return this.MemberwiseClone() as Field ?? throw new InvalidOperationException("MemberwiseClone returned a non-Field instance");
        }

        public string TruncateToMaxLength(string value)
        {
            // A MaxLength of zero or less means no limit, and the input is returned unchanged.
            // MaxLength 5 with "abcdefg" returns "abcde".
            if (this.MaxLength < 1 || value.Length <= this.MaxLength)
            {
                return value;
            }
            return value.Substring(0, this.MaxLength);
        }

        public bool IsCorporateCurrency
        {
            get
            {
                // The field must be a currency field. The Name checks are case-sensitive substring
                // matches; the CurrencySubType check ignores case.
                if (this.IsCurrency
                    && (this.Rollup
                        || Name.Contains("_corpv__sys")
                        || Name.Contains("_corp__sys")
                        || (CurrencySubType?.Equals("Corporate", StringComparison.OrdinalIgnoreCase) ?? false)))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Any later set of Scale, MinValue or MaxValue overwrites this value through
        /// UpdatePrecision.
        /// </summary>
        [Obsolete]
        public Field SetPrecisionForLegacyUnitTest(int precision)
        {
            this.Precision = precision;
            return this;
        }

        private void UpdatePrecision()
        {
            // The digit count is the length of the whole part of the absolute value. A value of
            // exactly zero counts as 0 digits, but 0.5 counts as 1 because floor gives "0".
            int MaxIntegralPlaceCount = this.MaxValue == 0
                ? 0
                : Math.Floor(Math.Abs(this.MaxValue)).ToString("F0").Length;
            int MinIntegralPlaceCount = this.MinValue == 0
                ? 0
                : Math.Floor(Math.Abs(this.MinValue)).ToString("F0").Length;

            // MaxValue 12345.67, MinValue -99 and Scale 2 give IntegralDigits max(5, 2) = 5 and
            // Precision 2 + 5 = 7.
            this.IntegralDigits = Math.Max(MaxIntegralPlaceCount, MinIntegralPlaceCount);
            this.Precision = this.Scale + this.IntegralDigits;
        }

        public string GetDefaultValueFormulaOnObject()
        {
            return this.DefaultValueFormula;
        }

        public bool GetIsRequiredOnObject()
        {
            return Required;
        }

        // There is no way to determine this value directly from the Metadata/Describe call for Object fields
        // Would need to go through each VQL QUERY Request and compare all the fields there.
        // There are fields like Version_Tag__v and 1general_field__gvs that are all:
        // "isCustom": false,
        // etc. and they are a normal internal STRING field
        public bool IsCustom
        {
            // Defaults to true, and nothing in the JSON sets it.
            get;
            set;
        } = true;

        [JsonProperty("referenceTo")]
        public string ReferenceTo { get; set; } = string.Empty;

        //
        // Summary:
        //      Field and object API names used in local queries
        //

        public const string ID = "id";
        public const string NAME = "name__v";                 // VMErrors: name column of an object in error
        public const string OBJECT_TYPE = "object_type__v";   // VMErrors: record type of the call to open
        public const string AGREEMENT = "agreement__v";       // VMErrors: contract agreement flag (MContract.agreement__v)
        public const string SIGNATURE = "signature__v";       // VMErrors: MOrder/MEventAttendee.signature__v
        public const string OWNERID = "ownerid__v";           // VMErrors: MMedicalInquiryFulfillment.IsEditable reads ownerid__v
        public const string MEDICAL_INSIGHT_STATUS = "medical_insight_status__v";                       // VMErrors: MMedicalInsight property read next
        public const string MEDICAL_INQUIRY_FULFILLMENT_STATUS = "medical_inquiry_fulfillment_status__v"; // VMErrors: read by MMedicalInquiryFulfillment.IsEditable
        public const string ACCOUNT__V = "account__v";
        public const string ACCOUNT_TYPES__V = "account_types__v";
        public const string API_NAME__V = "api_name__v";
        public const string ATTRIBUTE_NAME__V = "attribute_name__v";
        public const string COLOR__V = "color__v";
        public const string COMMENT__V = "comment__v";
        public const string COUNTRY__V = "country__v";
        public const string CREATED_DATE__V = "created_date__v";
        public const string DESCRIPTION__V = "description__v";
        public const string DETAIL_GROUP__V = "detail_group__v";
        public const string DUE_DATE__V = "due_date__v";
        public const string DYNAMIC_ATTRIBUTE_VALUE_CHECKBOX__V = "dynamic_attribute_value_checkbox__v";
        public const string DYNAMIC_ATTRIBUTE_VALUE_DATE__V = "dynamic_attribute_value_date__v";
        public const string DYNAMIC_ATTRIBUTE_VALUE_DATE_TIME__V = "dynamic_attribute_value_date_time__v";
        public const string DYNAMIC_ATTRIBUTE_VALUE_NUMBER__V = "dynamic_attribute_value_number__v";
        public const string DYNAMIC_ATTRIBUTE_VALUE_TEXT__V = "dynamic_attribute_value_text__v";
        public const string DYNAMIC_ATTRIBUTE_VALUE_TEXT_AREA__V = "dynamic_attribute_value_text_area__v";
        public const string FIELD__V = "field__v";
        public const string FIELD_API_NAME__V = "field_api_name__v";
        public const string FIELD_TYPE__V = "field_type__v";
        public const string FORMATTED_NAME__V = "formatted_name__v";
        public const string FURIGANA__V = "furigana__v";
        public const string INSTRUCTIONS__V = "instructions__v";
        public const string LIFECYCLE__V = "lifecycle__v";
        public const string MOBILE_ID__V = "mobile_id__v";
        public const string MODIFIED_DATE__V = "modified_date__v";
        public const string NAME__V = "name__v";
        public const string OBJECT__V = "object__v";
        public const string OBJECT_API_NAME__V = "object_api_name__v";
        public const string OBJECT_TYPE__V = "object_type__v";
        public const string PRIMARY_CDA__V = "primary_cda__v";
        public const string PRODUCT__V = "product__v";
        public const string PROFILING_SHEET_STATUS__V = "profiling_sheet_status__v";
        public const string PROFILING_TEMPLATE__V = "profiling_template__v";
        public const string SEQUENCE__V = "sequence__v";
        public const string STATE__V = "state__v";
        public const string STATUS__V = "status__v";
        public const string TERRITORY__V = "territory__v";
        public const string TYPE__V = "type__v";
        public const string USER_TYPE__V = "user_type__v";
        public const string DYNAMIC_ATTRIBUTE_OBJECT = "dynamic_attribute__v";

        /// <summary>
        /// Values of medical_insight_status__v (VMErrors asks for the submitted one).
        /// </summary>
        public static class MEDICAL_INSIGHT_STATUS_VALUES
        {
            public static string Submitted() => "submitted__v";
        }

        /// <summary>
        /// Field names of expense__v
        /// </summary>
        public static class eExpense
        {
            public const string amount__v = "amount__v";
            public const string call2__v = "call2__v";
            public const string mobile_id__v = "mobile_id__v";
            public const string transaction_date__v = "transaction_date__v";
        }
    }
}
