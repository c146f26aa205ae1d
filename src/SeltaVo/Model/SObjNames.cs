namespace SeltaVo.Model
{
    /// <summary>
    /// Field names every object has.
    /// </summary>
    public static class SObjNames
    {
        public const string FieldID = "id";
        public const string FieldName = "name__v";
    }
}
