/*
 * Represents a system group record, object name group__sys, with type and label strings that start
 * empty; its preferred display name is the label.
 */
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
    public class MGroup : SObject
    {
        public enum GroupType
        {
            auto_managed__sys = 0
        }

        public string type__sys { get; set; } = string.Empty;

        public string label__v { get; set; } = string.Empty;

        public MGroup() : base()
        {
            // System object setup
            SObjName = "group__sys";
        }

        protected override string PreferredDisplayName => label__v;
    }
}
