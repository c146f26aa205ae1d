namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value, meaning no remote meeting.
/// </summary>
public enum RemoteMeetingType
{
    None,
    Engage,
    MSTeams
}
