/*
 * Models a JSON field definition (name, label, type) that builds its own data-binding path, plus a
 * plain name/label pair for picklist entries.
 */
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Sync.Align
{
    public class AlignField
    {
        public string name { get; set; }
        public string label { get; set; }
        [JsonConverter(typeof(EnumWithErrorHandlingJsonConverter<AlignFieldType>), new object[] { AlignFieldType.String })]
        public AlignFieldType type { get; set; }

        public bool IsNumberFieldType
        {
            get { return type == AlignFieldType.Number; }
        }

        public virtual string BindProperty
        {
            // Builds an indexer path keyed by name, so a field named "amount" yields
            // "AlignedData[amount]".
            get { return "AlignedData[" + name + "]"; }
        }

        public override string ToString() => label;
    }

    public class PicklistEntry
    {
        public string name { get; set; }
        public string label { get; set; }
    }
}
