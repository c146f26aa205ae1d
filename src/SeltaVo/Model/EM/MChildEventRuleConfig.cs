/*
 * Binds a bare model object to the child_event_rule_config__v object name.
 */
namespace SeltaVo.Model.EM
{
    public class MChildEventRuleConfig : MEMObject
    {
        public MChildEventRuleConfig() : base()
        {
            SObjName = "child_event_rule_config__v";
        }
    }
}
