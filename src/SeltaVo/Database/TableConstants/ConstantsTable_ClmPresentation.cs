using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Names of the local CLM presentation table.
    /// </summary>
    public static class ConstantsTable_ClmPresentation
    {
        public const string LocalObjectName = ConstantsAPI.OBJ_CLM_PRESENTATION;
        public const string Field_Name = ConstantsAPI.FLD_NAME;
    }
}
