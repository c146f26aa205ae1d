namespace MelneDor.Common.Applications.Models
{
    /// <summary>
    /// Names of the custom objects (their table names in the local database).
    /// </summary>
    public static class CustomObjectNames
    {
        public const string Content_Preference = "content_preference__v";
    }
}
