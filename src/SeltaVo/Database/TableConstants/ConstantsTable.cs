using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Names shared by the local tables: the record id and the common account and owner fields, and the detail types.
    /// </summary>
    public static class ConstantsTable
    {
        public const string Field_Id = ConstantsAPI.SYS_FLD_ID;
        public const string Field_Account = ConstantsAPI.FLD_ACCOUNT;
        public const string Field_OwnerId = "ownerid__v";
        public const string Detail_Type_PaperDetail = ConstantsAPI.DETAIL_TYPE_PAPER;
        public const string Detail_Type_eDetail = ConstantsAPI.DETAIL_TYPE_EDETAIL;
    }
}
