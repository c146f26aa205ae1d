
/*
 * Minimal model bound to em_event_override__v; adds nothing beyond MEMObject.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventOverride : MEMObject
    {
        public MEMEventOverride()
        {
            this.SObjName = "em_event_override__v";
        }
    }
}
