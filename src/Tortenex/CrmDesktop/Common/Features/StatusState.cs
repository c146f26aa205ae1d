namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Impacts the color scheme.
/// If there is no Status, set to Unknown (no color scheme). 
/// If object is valid and imported without issues, set to Valid (green). 
/// If object is stored locally but does not yet have ID from vault, set to Pending (yellow). 
/// If information was not imported correctly, set to Invalid (red).
/// </summary>
public enum StatusState
{
    /// <summary>
    /// Unknown is the zero value, giving no color scheme by default.
    /// </summary>
    Unknown,
    Invalid,
    Valid,
    Pending,
    // Read by the call sample status control: None shows no status, Loading while validity is checked.
    None,
    Loading = Pending
}
