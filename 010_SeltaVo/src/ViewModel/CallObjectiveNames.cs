namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Field names of the call objective object (call_objective__v).
    /// </summary>
    public static class CallObjectiveNames
    {
        public const string ACCOUNT = "account__v";
    }
}
