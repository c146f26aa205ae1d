namespace Tortenex.CrmDesktop.Common.Features
{
    /// <summary>
    /// Unknown is the zero value.
    /// </summary>
    public enum UserMessageSeverity
    {
        Unknown,
        Error,
        Informational,
        Success,
        Warning
    }
}
