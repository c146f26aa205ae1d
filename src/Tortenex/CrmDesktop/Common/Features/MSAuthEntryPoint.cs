namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value, meaning no entry point.
/// </summary>
public enum MSAuthEntryPoint
{
    None,
    Schedule,
    MeetNow,
    SwitchTo
}

public enum MSIntegrationProduct
{
    OUTLOOK,
    TEAMS,
    // A sign-in not started for one product (MS365SignInVM).
    Unknown
}
