namespace MelneDor.Common.Applications.Models
{
    /// <summary>
    /// State of the Player window (i.e. presentation window)
    /// </summary>
    public enum CLM_PLAYER_WINDOW_STATE
    {
        /// <summary>
        /// Not presenting, full-screen presenting, or presenting in a window.
        /// </summary>
        NOT_PRESENT_MODE,
        PRESENT_MODE,
        PRESENT_MODE_WINDOWED,
        CLOSED,
        START
    }
}
