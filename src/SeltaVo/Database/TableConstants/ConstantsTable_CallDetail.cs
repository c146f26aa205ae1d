using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Names of the local call detail table, and the add_detail__v marker of a call without details.
    /// </summary>
    public static class ConstantsTable_CallDetail
    {
        public const string LocalCallDetailObjectName = ConstantsAPI.OBJ_CALL2_DETAIL;
        public const string ReferenceField_Call2 = "call2__vr";
        public const string Delete = "DELETE";
    }
}
