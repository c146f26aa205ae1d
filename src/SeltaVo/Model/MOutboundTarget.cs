/*
 * Holds an `outbound_target__v` record, which pairs an `account__v` reference with a
 * `target_list__v` reference.
 */
namespace SeltaVo.Model
{
    public class MOutboundTarget : SObject
    {
        public MOutboundTarget()
        {
            SObjName = "outbound_target__v";
        }
        public string account__v { get; set; }
        public string target_list__v { get; set; }
    }
}
