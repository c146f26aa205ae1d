namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Object name of the calls, whose record types a new call is created with.
    /// </summary>
    public static class CallTypes
    {
        public const string CALL_RTS = "call2__v";
    }
}
