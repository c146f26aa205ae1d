namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Result of an internal window operation
/// </summary>
public enum WindowOperationResult
{
    /// <summary>
    /// NoOp is the zero value; WindowNotFound is apart from Failure.
    /// </summary>
    NoOp,
    Success,
    Failure,
    Error,
    WindowNotFound,
    // The names WindowProvider reports its results under.
    Completed = Success,
    Failed = Failure
}
