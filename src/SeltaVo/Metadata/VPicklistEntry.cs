/*
 * Pairs a picklist entry with a flag that marks it as the default.
 */
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Metadata
{
    public class VPicklistEntry
    {
        public bool DefaultValue { get; set; }

        public PicklistEntry SPickListEntry { get; set; }
    }
}
