namespace SeltaVo.Model
{
    /// <summary>
    /// Object and field names of the survey, survey target and account objects, grouped by object;
    /// Name holds the object names.
    /// </summary>
    public static class ObjectDef
    {
        public static class Name
        {
            public const string survey = "survey__v";
            public const string survey_target = "survey_target__v";
            public const string question_response = "question_response__v";
        }

        public static class Survey
        {
            public const string id = "id";
            public const string start_date__v = "start_date__v";
            public const string end_date__v = "end_date__v";
            public const string survey_status__v = "survey_status__v";
        }

        public static class SurveyTarget
        {
            public const string employee_comment__v = "employee_comment__v";
            public const string enable_employee_comment__v = "enable_employee_comment__v";
            public const string completed_datetime__v = "completed_datetime__v";
            public const string recalled_datetime__v = "recalled_datetime__v";
            public const string sent_to_employee_datetime__v = "sent_to_employee_datetime__v";
        }

        public static class Account
        {
            // The value of clm_opt_type__v that lets content be shown without explicit opt-in.
            public const string CLM_OPT_IN_TYPE_IMPLICIT_V = "implicit_opt_in__v";
        }
    }
}
