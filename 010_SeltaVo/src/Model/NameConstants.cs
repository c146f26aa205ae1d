namespace SeltaVo.Model
{
    /// <summary>
    /// Object, field, relationship and object type names, each spelled as its name.
    /// </summary>
    public static class NameConstants
    {
        public const string account__v = "account__v";
        public const string account__vr = "account__vr";
        public const string actioned__v = "actioned__v";
        public const string activity_execution_type__v = "activity_execution_type__v";
        public const string call2__v = "call2__v";
        public const string call__v = "call__v";
        public const string call_objective__v = "call_objective__v";
        public const string dismissed__v = "dismissed__v";
        public const string dismissfeedback1__v = "dismissfeedback1__v";
        public const string dismissfeedback2__v = "dismissfeedback2__v";
        public const string dismissfeedback3__v = "dismissfeedback3__v";
        public const string dismissfeedback4__v = "dismissfeedback4__v";
        public const string email__v = "email__v";
        public const string id = "id";
        public const string insight__v = "insight__v";
        public const string marked_as_complete__v = "marked_as_complete__v";
        public const string object_type__v = "object_type__v";
        public const string sent_email__v = "sent_email__v";
        public const string suggestion__v = "suggestion__v";
    }
}
