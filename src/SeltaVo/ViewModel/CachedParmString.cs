namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Object and field API names VMAffiliation builds its queries, deletes and navigation from
    /// (the affiliation object, the account it links and the affiliation's link fields).
    /// </summary>
    public static class CachedParmString
    {
        public const string Affiliation_EaaName = "affiliation__v";
        public const string Account_AccountEaa = "account__v";
        public const string Affiliation_FromAccount = "from_account__v";
        public const string Affiliation_ToAccount = "to_account__v";
        public const string Affiliation_FromPerson = "from_person__v";
        public const string Affiliation_ToPerson = "to_person__v";
        public const string Affiliation_RoleField = "role__v";
        public const string id = "id";
    }
}
