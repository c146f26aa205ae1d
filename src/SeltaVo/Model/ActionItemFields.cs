namespace SeltaVo.Model
{
    /// <summary>
    /// Object, field and relationship names of action_item__v.
    /// </summary>
    public static class ActionItemFields
    {
        public const string OBJECT_NAME = "action_item__v";
        public const string ASSIGNEE = "assignee__v";
        public const string ACCOUNT_PLAN = "account_plan__v";
        public const string ACTION_ITEM_STATUS = "action_item_status__v";
        public const string ACCOUNT_RELATIONSHIP = "account__vr";
    }
}
