namespace SeltaVo.ViewModel.EM.PLE
{
    /// <summary>
    /// The record buttons that an event's page layout rules can show or hide (see PLEButtonExtensions.Name).
    /// </summary>
    public enum PLEButton
    {
        Edit,
        Delete
    }
}
