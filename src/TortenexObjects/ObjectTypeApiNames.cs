namespace TortenexObjects
{
    /// <summary>
    /// Object type (record type) API names that the lookup (VMLinkLabel) asks the metadata for.
    /// </summary>
    public static class ObjectTypeApiNames
    {
        public const string CoachingReportV = "coaching_report__v";
    }
}
