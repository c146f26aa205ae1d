namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Values of a multichannel consent's opt_type__v.
    /// </summary>
    public static class OptTypes
    {
        public const string opt_in__v = "opt_in__v";
    }
}
