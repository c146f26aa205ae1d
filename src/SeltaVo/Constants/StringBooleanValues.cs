namespace SeltaVo.Constants
{
    /// <summary>
    /// Boolean values as text, the way boolean fields are stored and compared in queries.
    /// </summary>
    public static class StringBooleanValues
    {
        public const string True = "true";
        public const string False = "false";
    }
}
