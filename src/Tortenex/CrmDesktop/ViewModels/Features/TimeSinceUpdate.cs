namespace Tortenex.CrmDesktop.ViewModels.Features
{
    /// <summary>
    /// Severity of how long ago the data was last updated.
    /// </summary>
    public enum TimeSinceUpdate
    {
        Good,
        Warning,
        Error,
        // The names the update-time converters read these under.
        Fine = Good,
        Critical = Error,
        // The names the media library's top bar gives the bands (0-1, 2-3, 4 or more days since the update download).
        Recent = Good,
        Some = Warning,
        Many = Error
    }
}
