namespace SeltaVo.Constants
{
    /// <summary>
    /// Field names; a name ending in "_RELATIONSHIP" is the relationship ("__vr") of the reference
    /// field of the same stem.
    /// </summary>
    public static class FieldConstants
    {
        public const string CHANNELS = "channels__v";
        public const string SURVEY_TARGET_STATUS = "survey_target_status__v";
        public const string USER__V = "user__v";
        public const string PRODUCT__V = "product__v";
        public const string PRODUCT__V_RELATIONSHIP = "product__vr";
        public const string ACCOUNT__V_RELATIONSHIP = "account__vr";
    }
}
