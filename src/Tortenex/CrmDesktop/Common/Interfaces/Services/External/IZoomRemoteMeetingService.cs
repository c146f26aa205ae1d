/*
 * Contract for a Zoom meeting session that is set up either from a meeting model or from join
 * details, and is then used to share a window, read ids and participants, and end the meeting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataModelsShared.RemoteMeeting;
using MelneDor.HostApp.Applications.Models;

namespace Tortenex.CrmDesktop.Common.Interfaces.Services.External;

public interface IZoomRemoteMeetingService : IDisposable, IService
{
    Task Initialize(RemoteMeetingModel remoteMeetingModel);
    Task InitializeForJoin(JoinDetailsModel joinDetailModel);
    void EndMeeting();
    /// <summary>
    /// windowId is passed as a native-sized integer (nint).
    /// </summary>
    void ShareApplication(nint windowId, bool isShareComputerSoundEnabled, bool isOptimizeVideoEnabled);
    string GetZoomMeetingInstanceId();
    ulong GetZoomUserId();
    string MeetingStartFailText { get; }
    int GetParticipantsCount();

    string GetCurrentMeetingId();
    IList<UserStatus> GetParticipantsInfo();
}
