namespace SeltaVo.Model
{
    /// <summary>
    /// Object and field names of the call objective, read by the home page sections.
    /// </summary>
    public static class CallObjectiveConstants
    {
        public const string ObjectName = "call_objective__v";
        public const string FromDateFieldName = "from_date__v";
        public const string ToDateFieldName = "to_date__v";
        public const string RecurringFieldName = "recurring__v";
        public const string ParentObjectiveFieldName = "parent_objective__v";
    }

    /// <summary>
    /// Object name of the account and its identifier field.
    /// </summary>
    public static class AccountConstants
    {
        public const string ObjectName = "account__v";
        public const string AccountIdentifierColumnName = "account_identifier__v";
    }

    public static class AlertConstants
    {
        public const string ObjectName = "alert__v";
    }

    public static class DataChangeRequestConstants
    {
        public const string ObjectName = "data_change_request__v";
    }

    public static class DataChangeRequestLineConstants
    {
        public const string ObjectName = "data_change_request_line__v";
    }

    public static class CyclePlanConstants
    {
        public const string ObjectName = "cycle_plan__v";
    }

    public static class SuggestionConstants
    {
        public const string ObjectName = "suggestion__v";
    }
}
