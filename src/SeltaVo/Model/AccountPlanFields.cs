namespace SeltaVo.Model
{
    /// <summary>
    /// Object name of account_plan__v.
    /// </summary>
    public static class AccountPlanFields
    {
        public const string OBJECT_NAME = "account_plan__v";
    }
}
