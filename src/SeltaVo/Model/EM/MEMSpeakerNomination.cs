
/*
 * Binds speaker nomination records to the em_speaker_nomination__v object name.
 */
namespace SeltaVo.Model.EM
{
    public class MEMSpeakerNomination : MEMObject
    {
        public MEMSpeakerNomination()
        {
            SObjName = "em_speaker_nomination__v";
        }
    }
}
