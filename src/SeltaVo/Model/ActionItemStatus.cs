namespace SeltaVo.Model
{
    /// <summary>
    /// Values of action_item_status__v.
    /// </summary>
    public static class ActionItemStatus
    {
        public const string Completed = "completed__v";
    }
}
