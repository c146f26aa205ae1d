/*
 * Holds the allowed values of a dependent picklist as a map from string keys to lists of values,
 * together with the controlling field name. JSON reads and writes the dictionary directly. XML
 * serialization skips the dictionary and instead goes through AllowedValuesProxy, which carries
 * the same dictionary as a JSON string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Metadata.SeltaVo.Metadata.VaultObject
{
    public class PicklistDependencies
    {
        [JsonIgnore]
        [XmlElement("AllowedValues")]
        public string AllowedValuesProxy
        {
            get
            {
                try
                {
                    // An empty dictionary becomes an empty string rather than "{}", so it
                    // round-trips through the setter back to an empty dictionary. A serialization
                    // error also yields an empty string.
                    return this.AllowedValues.Count > 0 ? JsonConvert.SerializeObject(this.AllowedValues) : string.Empty;
                }
                catch (System.Exception)
                {
                    // Somehow this is entered into the database incorrectly.
                    return string.Empty;
                }
            }
            set
            {
                try
                {
                    // AllowedValues always ends up non-null. Null or empty text, text that parses
                    // to null such as "null", and text that fails to parse all leave an empty
                    // dictionary.
                    if (string.IsNullOrEmpty(value))
                    {
                        this.AllowedValues = new Dictionary<string, List<string>>();
                    }
                    else
                    {
                        this.AllowedValues = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(value) ?? new Dictionary<string, List<string>>();
                    }
                }
                catch (System.Exception)
                {
                    // Continue if value cannot be deserialized
                    this.AllowedValues = new Dictionary<string, List<string>>();
                }
            }
        }

        /// <summary>
        /// Excluded from XML so that only the string form in AllowedValuesProxy is stored there.
        /// </summary>
        [XmlIgnore]
        [JsonProperty("allowedValues")]
        public Dictionary<string, List<string>> AllowedValues { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Defined at the Describe Object Field Level
        /// </summary>
        [JsonProperty("controllingField")]
        public string ControllingField { get; set; } = string.Empty;
    }
}
