
/*
 * Binds stage configuration records to the em_stage_configuration__v object name.
 */
namespace SeltaVo.Model.EM
{
    public class MEMStageConfiguration : MEMObject
    {
        public MEMStageConfiguration()
        {
            SObjName = "em_stage_configuration__v";
        }

    }
}
