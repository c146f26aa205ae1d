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
        Warning,
        // Read by InfoLine, which shows each of these in its own colour.
        Caution,
        None,
        // Names the network account search uses (VMNASResults): its error bar defaults to Medium.
        Info = Informational,
        Medium = Error
    }
}
