namespace SeltaVo.Model
{
    /// <summary>
    /// Values of the survey target's enable_employee_comment__v picklist.
    /// </summary>
    public static class EnableEmployeeCommentValues
    {
        public const string COMMENT_OPTIONAL = "comment_optional__v";
        public const string COMMENT_REQUIRED = "comment_required__v";
        public const string DISABLED = "disabled__v";
    }
}
