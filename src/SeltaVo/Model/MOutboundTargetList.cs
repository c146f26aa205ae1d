/*
 * Holds an `outbound_target_list__v` record that points to its `campaign__v`.
 */
namespace SeltaVo.Model
{
    public class MOutboundTargetList : SObject
    {
        public MOutboundTargetList()
        {
            SObjName = "outbound_target_list__v";
        }

        public string campaign__v { get; set; }
    }
}
