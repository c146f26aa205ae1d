using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Names of the local account table.
    /// </summary>
    public static class ConstantsTable_Account
    {
        public const string AccountObjectName = ConstantsAPI.OBJ_ACCOUNT;
        public const string Field_Id = ConstantsAPI.SYS_FLD_ID;
        public const string Field_MobileId = ConstantsAPI.FLD_MOBILE_ID;
    }
}
