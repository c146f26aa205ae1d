/*
 * String constants only: two survey record type names, then four survey target status values, all
 * spelled as the stored API names.
 */
namespace SeltaVo.Constants
{
    /// <summary>
    /// Record type names and picklist values of survey targets.
    /// </summary>
    public static class SystemConstants
    {
        public const string USER_SURVEY = "user_survey__v";
        public const string COACHING_REPORT = "coaching_report__v";
        /// <summary>
        /// Status values, meant to be compared against the field named by
        /// FieldConstants.SURVEY_TARGET_STATUS.
        /// </summary>
        public const string SURVEY_TARGET_STATUS__PENDING = "pending__v";
        public const string SURVEY_TARGET_STATUS__SAVED = "saved__v";
        public const string SURVEY_TARGET_STATUS__SUBMITTED = "submitted__v";
        public const string SURVEY_TARGET_STATUS__LATE_SUBMISSION = "late_submission__v";
    }
}
