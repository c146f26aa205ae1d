namespace SeltaVo.ViewModel
{
    /// <summary>
    /// The account object, the account lookup field of a record and the account's primary parent
    /// relationship (the key DataService.AddParent and GetParent take; CallObjectiveUtils reads
    /// primary_parent__vr).
    /// </summary>
    public static class AccountTypeNames
    {
        public const string ACCOUNT_OBJECT = "account__v";
        public const string ACCOUNT_FIELD = "account__v";
        public const string PRIMARY_PARENT_FIELD = "primary_parent__vr";
    }
}
