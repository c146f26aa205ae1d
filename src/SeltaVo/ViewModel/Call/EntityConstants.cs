namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Relationship names of the records loaded with a call entity's attendee call.
    /// </summary>
    public static class EntityConstants
    {
        /// <summary>
        /// The call's action items, loaded as the action_items__vr child.
        /// </summary>
        public const string ACTION_ITEM_NAV = "action_items__vr";
    }
}
