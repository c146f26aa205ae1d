namespace SeltaVo.ViewModel.Survey
{
    /// <summary>
    /// The tabs of the survey targets list.
    /// </summary>
    public enum SurveyTargetTab
    {
        Open,
        Submitted
    }
}
