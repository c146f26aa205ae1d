namespace SeltaVo.Model
{
    /// <summary>
    /// Field names every record object carries (CallRelatedList selects the owner with them).
    /// </summary>
    public static class MSObjectCommon
    {
        public const string ownerid__v_Constant = "ownerid__v";
    }
}
