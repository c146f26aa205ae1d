namespace SeltaVo.ViewModel.EM.WalkIn
{
    /// <summary>
    /// Values the walk-in pages write into the activity log.
    /// </summary>
    public static class MobileAPIConstants
    {
        /// <summary>The free-form field of an activity log line that a new entry records.</summary>
        public const string NewActivity = "NewActivity";
    }
}
