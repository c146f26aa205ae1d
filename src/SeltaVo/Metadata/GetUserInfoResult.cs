/*
 * Two shapes of the signed-in user's profile. GetUserInfoResult_Sfdc is read by XmlSerializer from
 * a get-user-info-result document, while GetUserInfoResult is filled by Newtonsoft.Json. The JSON
 * class reuses the XML class's member names for the values they share, such as userId, userEmail
 * and userLocale, though the two types share no base type or interface. The JSON class also adds
 * derived values: a full name built from name or from first and last name, and a local currency
 * code and id, each chosen between a preferred and a default value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Metadata
{
    /// <summary>
    /// Every property wraps one private field. The booleans and the session length are XML
    /// attributes and the rest are elements; IsNullable marks the ones written as xsi:nil when
    /// null.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("get-user-info-result")]
    public class GetUserInfoResult_Sfdc
    {
        /// <summary>
        /// Starts at -1 and keeps that value when the session-seconds-valid attribute is absent, so
        /// a missing value can be told apart from zero.
        /// </summary>
        private int sessionsSecondsValidField = -1;
        private bool accessibilityModeField;
        private string currencySymbolField;
        private string orgDefaultCurrencyIsoCodeField;
        private string organizationIdField;
        private bool organizationMultiCurrencyField;
        private string organizationNameField;
        private string profileIdField;
        private string roleIdField;
        private string userDefaultCurrencyIsoCodeField;
        private string userEmailField;
        private string userFullNameField;
        private string userIdField;
        private string userLanguageField;
        private string userLocaleField;
        private string userNameField;
        private string userTimeZoneField;
        private string userTypeField;
        private string userUiSkinField;

        [System.Xml.Serialization.XmlAttribute("accessibility-mode")]
        public bool accessibilityMode
        {
            get
            {
                return this.accessibilityModeField;
            }
            set
            {
                this.accessibilityModeField = value;
            }
        }

        /// <summary>
        /// The currency values, role id and user type may be null; IsNullable writes them as nil
        /// elements rather than dropping them.
        /// </summary>
        [System.Xml.Serialization.XmlElement("currency-symbol", IsNullable = true)]
        public string currencySymbol
        {
            get
            {
                return this.currencySymbolField;
            }
            set
            {
                this.currencySymbolField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("org-default-currency-iso-code", IsNullable = true)]
        public string orgDefaultCurrencyIsoCode
        {
            get
            {
                return this.orgDefaultCurrencyIsoCodeField;
            }
            set
            {
                this.orgDefaultCurrencyIsoCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("organization-id")]
        public string organizationId
        {
            get
            {
                return this.organizationIdField;
            }
            set
            {
                this.organizationIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute("organization-multi-currency")]
        public bool organizationMultiCurrency
        {
            get
            {
                return this.organizationMultiCurrencyField;
            }
            set
            {
                this.organizationMultiCurrencyField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("organization-name")]
        public string organizationName
        {
            get
            {
                return this.organizationNameField;
            }
            set
            {
                this.organizationNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("profile-id")]
        public string profileId
        {
            get
            {
                return this.profileIdField;
            }
            set
            {
                this.profileIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("role-id", IsNullable = true)]
        public string roleId
        {
            get
            {
                return this.roleIdField;
            }
            set
            {
                this.roleIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-default-currency-iso-code", IsNullable = true)]
        public string userDefaultCurrencyIsoCode
        {
            get
            {
                return this.userDefaultCurrencyIsoCodeField;
            }
            set
            {
                this.userDefaultCurrencyIsoCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-email")]
        public string userEmail
        {
            get
            {
                return this.userEmailField;
            }
            set
            {
                this.userEmailField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-full-name")]
        public string userFullName
        {
            get
            {
                return this.userFullNameField;
            }
            set
            {
                this.userFullNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-id")]
        public string userId
        {
            get
            {
                return this.userIdField;
            }
            set
            {
                this.userIdField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-language")]
        public string userLanguage
        {
            get
            {
                return this.userLanguageField;
            }
            set
            {
                this.userLanguageField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-locale")]
        public string userLocale
        {
            get
            {
                return this.userLocaleField;
            }
            set
            {
                this.userLocaleField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-name")]
        public string userName
        {
            get
            {
                return this.userNameField;
            }
            set
            {
                this.userNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-time-zone")]
        public string userTimeZone
        {
            get
            {
                return this.userTimeZoneField;
            }
            set
            {
                this.userTimeZoneField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-type", IsNullable = true)]
        public string userType
        {
            get
            {
                return this.userTypeField;
            }
            set
            {
                this.userTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("user-ui-skin")]
        public string userUiSkin
        {
            get
            {
                return this.userUiSkinField;
            }
            set
            {
                this.userUiSkinField = value;
            }
        }

        /// <summary>
        /// The attribute is named session-seconds-valid while the property and field say sessions;
        /// only the attribute string has to match the XML.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("session-seconds-valid")]
        public int sessionsSecondsValid
        {
            get
            {
                return this.sessionsSecondsValidField;
            }
            set
            {
                this.sessionsSecondsValidField = value;
            }
        }
    }


    /// <summary>
    /// Filled from JSON. The JSON keys differ from the property names: for example, id fills
    /// userId, email fills userEmail and defaultCurrency fills corpCurrencyIsoCode.
    /// </summary>
    public class GetUserInfoResult
    {
        [JsonProperty("id")]
        public string userId { get; set; }

        [JsonProperty("userName")]
        public string userName { get; set; }

        [JsonProperty("email")]
        public string userEmail { get; set; }

        [JsonProperty("language")]
        public string userLanguage { get; set; }

        /// <summary>
        /// securityProfile, applicationProfile, tenantId, tenantName and environment have no
        /// counterpart in GetUserInfoResult_Sfdc.
        /// </summary>
        [JsonProperty("securityProfile")]
        public string securityProfile { get; set; }

        [JsonProperty("applicationProfile")]
        public string applicationProfile { get; set; }

        [JsonProperty("organizationId")]
        public string organizationId { get; set; }

        [JsonProperty("tenantId")]
        public string tenantId { get; set; }

        [JsonProperty("tenantName")]
        public string tenantName { get; set; }

        [JsonProperty("environment")]
        public string environment { get; set; }

        /// <summary>
        /// Group ids as 64-bit numbers; the list is null when the groups key is absent.
        /// </summary>
        [JsonProperty("groups")]
        public List<long> groups { get; set; }

        [JsonProperty("locale")]
        public string userLocale { get; set; }

        [JsonProperty("timeZone")]
        public string userTimeZone { get; set; }

        [JsonProperty("firstName")]
        public string firstName { get; set; }

        [JsonProperty("lastName")]
        public string lastName { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        /// <summary>
        /// corpCurrencyIsoCode and corpCurrencyId are the fallbacks that LocalCurrencyIsoCode and
        /// LocalCurrencyId use when the preferred values are blank.
        /// </summary>
        [JsonProperty("defaultCurrency")]
        public string corpCurrencyIsoCode { get; set; }

        [JsonProperty("defaultCurrencyId")]
        public string corpCurrencyId { get; set; }

        [JsonProperty("preferredCurrency")]
        public string userPreferredCurrencyIsoCode { get; set; }

        [JsonProperty("preferredCurrencyId")]
        public string userPreferredCurrencyId { get; set; }

        /// <summary>
        /// Has no setter and no JSON key of its own. When name.IsSomething(true) is false, it joins
        /// firstName and lastName with one space; otherwise it returns name. Example: firstName
        /// "Ana" and lastName "Lee" give "Ana Lee". With lastName null, C# concatenation treats it
        /// as empty, so the result is "Ana " with a trailing space.
        /// </summary>
        public string userFullName
        {
            get
            {
                if (!name.IsSomething(true))
                {
                    return firstName + " " + lastName;
                }
                return name;
            }
        }

        /// <summary>
        /// These five properties have no JsonProperty, so Newtonsoft fills them only from keys
        /// matching their own names. Otherwise the initializers stay: -1 seconds, an empty role id,
        /// organization name and default currency, and multi-currency set to true.
        /// </summary>
        public int sessionsSecondsValid { get; set; } = -1;

        public string roleId { get; set; } = string.Empty;

        public string organizationName { get; set; } = string.Empty;

        public bool organizationMultiCurrency { get; set; } = true;

        public string orgDefaultCurrencyIsoCode { get; set; } = string.Empty;


        // per User Preferences, return either 'defaultx' or 'preferredx'
        public string LocalCurrencyIsoCode
        {
            get
            {
                // Whitespace counts as unset. A preferredCurrency of "  " with defaultCurrency
                // "EUR" yields "EUR", while a preferredCurrency of "USD" yields "USD" whatever the
                // default is.
                if ((string.IsNullOrWhiteSpace(userPreferredCurrencyIsoCode)))
                    return corpCurrencyIsoCode;
                return userPreferredCurrencyIsoCode;
            }
        }
        public string LocalCurrencyId
        {
            get
            {
                // Chosen independently of LocalCurrencyIsoCode, using the same whitespace rule. So
                // if only preferredCurrencyId is set, the id comes from the preferred currency
                // while the code comes from the default.
                if ((string.IsNullOrWhiteSpace(userPreferredCurrencyId)))
                    return corpCurrencyId;
                return userPreferredCurrencyId;
            }
        }
    }
}
