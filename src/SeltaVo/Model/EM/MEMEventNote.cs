
/*
 * Minimal model bound to em_event_note__v; adds nothing beyond MEMObject.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventNote : MEMObject
    {
        public MEMEventNote()
        {
            this.SObjName = "em_event_note__v";
        }
    }
}
