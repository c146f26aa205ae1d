namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Names on the call objective object (call_objective__v). ACCOUNT is the account relationship
    /// the page loads the account under and reads it back from (DataService.AddParent matches a
    /// field's outbound relationship name; CallObjectiveUtils reads the same parent as account__vr).
    /// </summary>
    public static class CallObjectiveNames
    {
        public const string ACCOUNT = "account__vr";
    }
}
