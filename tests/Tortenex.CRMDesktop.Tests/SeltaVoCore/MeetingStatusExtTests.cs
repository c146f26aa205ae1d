using DataModelsShared.RemoteMeeting;
using SeltaVo.Utils;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// The two rules the remote-meeting waits rest on: a start or join settles on an in-meeting or failure status, and
    /// the meeting counts as over once the status is None, Failed or AuthFailed.
    /// </summary>
    public class MeetingStatusExtTests
    {
        [Theory]
        [InlineData(MeetingStatus.InMeeting, true, true)]
        [InlineData(MeetingStatus.InMeetingConnectionError, true, true)]
        [InlineData(MeetingStatus.ControlUnavailableOrFailed, true, true)]
        [InlineData(MeetingStatus.Failed, true, false)]
        [InlineData(MeetingStatus.AuthFailed, true, false)]
        [InlineData(MeetingStatus.None, false, false)]
        [InlineData(MeetingStatus.MeetingUpdated, false, true)]
        public void Settles_and_ends_on_the_app_level_states(MeetingStatus status, bool settles, bool active)
        {
            Assert.Equal(settles, status.IsInMeetingOrFailed());
            Assert.Equal(active, status.IsMeetingActive());
        }
    }
}
