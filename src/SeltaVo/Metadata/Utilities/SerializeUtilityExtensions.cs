namespace SeltaVo.Metadata.Utilities
{
    /// <summary>
    /// SerializeUtility's base64 queue serialization called on the object or text itself
    /// (report.ToBase64String(), text.FromBase64String&lt;CallReport&gt;()).
    /// </summary>
    public static class SerializeUtilityExtensions
    {
        public static string ToBase64String<T>(this T objectSync) => SerializeUtility.ToBase64String(objectSync);

        public static T FromBase64String<T>(this string data) => SerializeUtility.FromBase64String<T>(data);
    }
}
