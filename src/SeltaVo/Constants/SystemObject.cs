/*
 * Object names; OBJECT_TYPE has the same text as MFieldDefs.object_type, which names a field.
 */
namespace SeltaVo.Constants
{
    /// <summary>
    /// Object (table) names.
    /// </summary>
    public static class SystemObject
    {
        public const string ACCOUNT = "account__v";
        public const string OBJECT_TYPE = "object_type__v";
        public const string SURVEY_TARGET = "survey_target__v";
    }
}
