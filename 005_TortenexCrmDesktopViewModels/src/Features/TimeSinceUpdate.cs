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
        Critical = Error
    }
}
