namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None means no activation target; the other two carry the outcome of a Microsoft sign-in.
/// </summary>
public enum AppActivationTarget
{
    None,
    MSAuthSuccess,
    MSAuthFail,
    // What AppArgumentService reports when there is no argument to read a target from.
    Unknown
}
