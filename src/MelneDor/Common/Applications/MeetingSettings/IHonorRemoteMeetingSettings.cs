/*
 * Checks remote meeting settings from a Provider before and after connecting and on disconnect,
 * and lists error details.
 */
using System.Collections.Generic;
using DataModelsShared.RemoteMeeting;

namespace MelneDor.Common.Applications.MeetingSettings;

public interface IHonorRemoteMeetingSettings
{ 
    IRemoteMeetingSettings Provider { get; set; }

    bool BeforeMeetingConnected();
    bool AfterMeetingConnected();
    bool Disconnected();
    List<string> GetErrorsDetail();
}
