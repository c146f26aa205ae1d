namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value, meaning no remote meeting.
/// </summary>
public enum RemoteMeetingType
{
    None,
    Engage,
    MSTeams,
    // Other names read by SeltaVo: PromoMats (ViewModel/Call/VMRemoteMeeting: the Teams branch, with
    // ms_teams_remote_meeting__v), MicrosoftTeams (VMCallReport.14, View/Controls/Scheduler/WeekDay),
    // MS_Teams (VMCallReport.19), MsTeams (VMRemoteMeetingSection.XAML.Actions), Teams and Zoom
    // (VMAttendeeCall: Teams copies ms_teams_remote_meeting__v, Zoom remote_meeting__v), NONE and
    // RemoteMeeting (VMCallEntity.2), WebConferencing and ModernMeeting (VMCallReport.8: share channel
    // remote_meeting__v and ms_teams_remote_meeting__v)
    PromoMats = MSTeams,
    MicrosoftTeams = MSTeams,
    MS_Teams = MSTeams,
    MsTeams = MSTeams,
    Teams = MSTeams,
    ModernMeeting = MSTeams,
    Zoom = Engage,
    RemoteMeeting = Engage,
    WebConferencing = Engage,
    NONE = None
}
