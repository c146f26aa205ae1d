namespace SeltaVo.Model
{
    /// <summary>
    /// API names of the objects and relationships the medical event pages read by name.
    /// </summary>
    public static class SObjectType
    {
        public const string account__v = "account__v";
        public const string medical_event__v = "medical_event__v";
        public const string person__sys = "person__sys";
        public const string user__sys = "user__sys";
        public const string tsf__vr = "tsf__vr";
        public const string address__vr = "address__vr";
    }
}
