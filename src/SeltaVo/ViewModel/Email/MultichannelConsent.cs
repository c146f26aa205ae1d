namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// The consent object and its activity tracking field that the email preview checks.
    /// </summary>
    public static class MultichannelConsent
    {
        public const string NAME__V = "multichannel_consent__v";
        public const string ACTIVITY_TRACKING__V = "activity_tracking__v";
    }
}
