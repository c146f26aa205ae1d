namespace SeltaVo.Model
{
    /// <summary>
    /// Field names the repositories query records by (CallRelatedList matches long ids against the
    /// mobile id).
    /// </summary>
    public static class MRepository
    {
        public const string mobile_id__v_Constant = "mobile_id__v";
    }
}
