namespace SeltaVo.Utils
{
    /// <summary>
    /// Field names of object_type__v records.
    /// </summary>
    public static class TortenexField
    {
        public const string API_NAME = "api_name__v";
        public const string OBJECT_NAME = "object_name__v";
    }
}
