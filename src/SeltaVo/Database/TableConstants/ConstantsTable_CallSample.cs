using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Names of the local call sample table.
    /// </summary>
    public static class ConstantsTable_CallSample
    {
        public const string LocalObjectName = ConstantsAPI.OBJ_CALL2_SAMPLE;
        public const string Field_ApplyLimit = ConstantsAPI.FLD_CS_APPLY_LIMIT;
        public const string Field_LimitApplied = ConstantsAPI.FLD_CS_LIMIT_APPLIED;
    }
}
