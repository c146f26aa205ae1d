/*
 * Contract a call report offers to remote meeting logic: the call, user, attendees and page
 * config, the remote meeting view model and services, settable flags that ask for meeting actions,
 * and operations to save, validate, schedule, join and share meetings. Parent returns another
 * report of the same kind, and IsGroupUniqueChild flags a child report.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.View.Metadata;

namespace SeltaVo.ViewModel.Call;

public interface ICallReportForRemoteMeeting
{
    IEnumerable<ICallEntity> Attendees { get; }
    MCall Call { get; }
    MUser User { get; }
    DescribePageConfigBase DescrPageControl { get; }
    ICallEntity Entity { get; }
    bool IsGroupUniqueChild { get; }
    ICallReportForRemoteMeeting Parent { get; }
    VMRemoteMeeting RemoteMeetingVM { get; }
    SeltaVo.Repository.IDataService RemoteMeetingDataSvc { get; }
    IScheduleRemoteMeetingUtils RemoteMeetingUtils { get; }

    /// <summary>
    /// Settable flags, each naming one meeting action to perform on call save or on initialize.
    /// </summary>
    bool PerformRemoteMeetingActionsOnCallSave { get; set; }
    bool ShouldStartMeetingOnInitialize { get; set; }
    bool ShouldJoinMeetingOnInitialize { get; set; }
    bool ShouldScheduleMeetingOnInitialize { get; set; }
    bool ShouldMeetNowOnInitialize { get; set; }
    bool ShouldStartMSTeamsMeetingOnInitialize { get; set; }
    bool ShouldScheduleMSTeamsMeetingOnInitialize { get; set; }
    bool ShouldMeetNowMSTeamsOnInitialize { get; set; }
    bool ShouldSwitchToMSTeamsOnInitialize { get; set; }
    bool ShouldSwitchToEngageOnInitialize { get; set; }
    bool OpenRemoteMeetingModalOnInitialize { get; set; }
    bool CanScheduleMSTeamsMeeting { get; }

    /// <summary>
    /// Takes whether a meet-now session is active and answers with a bool.
    /// </summary>
    Task<bool> ScheduleMSTeamsActionAsync(bool isMeetingNowActive);
    Task SwitchToMSTeamsAsync();
    Task SwitchToEngageAsync();

    bool IsRemoteMeetingCall { get; }

    void SendAEInvite();
    /// <summary>
    /// allowAutoSend defaults to true, so a caller must pass false to opt out.
    /// </summary>
    bool DoSave(bool allowAutoSend = true);
    bool IsEditMode();
    bool IsPersonCall();
    void ReloadPageAfterSchedulingRemoteMeeting(bool isMeetNowActive, bool openRemoteMeetingModal);
    bool SaveWithoutNavigation();
    /// <summary>
    /// Both options have defaults: page layout validation off and clone validation on.
    /// </summary>
    bool Validate(bool usePageLayout = false, bool useCloneValidation = true);
    Task<bool> ShareMSTeamsLink();
    Task<bool> JoinMeeting();
    Task<string> UpdateMSTeamsMeetingAsync(MCall call, MRemoteMeeting remoteMeeting, DateTime? callDateTimeOverride);
    bool IsUserAnAttendee();
    /// <summary>
    /// triggerNavigation defaults to true, so sending without navigating needs an explicit false.
    /// </summary>
    Task<bool> SendLocalCallToHostApp(bool triggerNavigation = true);
}
