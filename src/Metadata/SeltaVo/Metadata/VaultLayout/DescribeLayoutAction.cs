/*
 * Describes one layout action read from JSON: its name, its label, and whether it is viewable and
 * executable. IsCustom is never read from or written to JSON, so it can be set only in code.
 */
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultLayout
{
    [System.Diagnostics.DebuggerDisplay("DescribeLayoutAction - Name: {Name}, Label: {Label}")]
    public class DescribeLayoutAction
    {
        [JsonProperty("viewable")]
        public bool Viewable { get; set; }

        [JsonProperty("executable")]
        public bool Executable { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// After deserialization this stays false, because the parameterless constructor leaves it
        /// alone. Only the name/label constructor or a direct assignment changes it.
        /// </summary>
        [JsonIgnore]
        public bool IsCustom { get; set; }

        public DescribeLayoutAction()
        {
            // Allow a default constructor
        }

        public DescribeLayoutAction(string name, string label, bool isCustom = false)
        {
            Name = name;
            Label = label;

            IsCustom = isCustom;
        }
    }
}
