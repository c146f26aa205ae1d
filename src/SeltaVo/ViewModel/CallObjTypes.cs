namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Object name of the call objectives, whose record types the call objectives page filters by.
    /// </summary>
    public static class CallObjTypes
    {
        public const string CALL_OBJ_RTS = "call_objective__v";
    }
}
