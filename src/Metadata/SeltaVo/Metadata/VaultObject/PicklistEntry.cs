/*
 * A picklist option with a name, a label, an active flag and a default-value flag. Active starts
 * as true, so an entry whose JSON omits active counts as active.
 */
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultObject
{
    [System.Diagnostics.DebuggerDisplay("PicklistEntry - Label: {Label}, Name: {Name}")]
    public class PicklistEntry
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        [JsonProperty("active")]
        public bool Active { get; set; } = true;

        /// <summary>
        /// Copies all four values from the source entry, so the new entry matches it without
        /// sharing the instance.
        /// </summary>
        public PicklistEntry(PicklistEntry entryToClone)
        {
            this.Name = entryToClone.Name;
            this.Label = entryToClone.Label;
            this.DefaultValue = entryToClone.DefaultValue;
            this.Active = entryToClone.Active;
        }

        public PicklistEntry()
        {
            // Allow default constructor
        }

        public bool DefaultValue { get; set; }

        /// <summary>
        /// Returns Label, so string conversions and lists show the label rather than Name.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }
}
