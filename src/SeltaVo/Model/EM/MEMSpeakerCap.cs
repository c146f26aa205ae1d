
/*
 * Minimal model bound to em_speaker_cap__v; adds nothing beyond MEMObject.
 */
namespace SeltaVo.Model.EM
{
    public class MEMSpeakerCap : MEMObject
    {
        public MEMSpeakerCap()
        {   
            this.SObjName = "em_speaker_cap__v";
        }
    }
}
