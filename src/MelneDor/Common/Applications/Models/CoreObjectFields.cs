namespace MelneDor.Common.Applications.Models
{
    /// <summary>
    /// Columns that every object's table carries.
    /// </summary>
    public static class CoreObjectFields
    {
        public const string IsDeleted = "IsDeleted";
    }
}
