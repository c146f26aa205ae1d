/*
 * Checks that the reflection event classes turn SDK callbacks into EventArgs raised on their
 * eventHandler, with the class instance as sender. Participant callbacks become typed arguments
 * carrying the user list or hand state. Status callbacks store their enum values as ints.
 */
using ZOOM_SDK_WRAP;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ZoomSdk
{
    public class ZoomWrapperEventTests
    {
        [Fact]
        public void ParticipantCallbacksReachTheSubscriberAsTypedArgs()
        {
            // The variable is typed as the SDK callback interface so the test calls it the way the
            // SDK would. The cast is needed only to subscribe.
            IMeetingParticipantsCtrlEvent sink = new MeetingParticipantsEvent4Reflection();
            var received = new List<EventArgs>();
            ((MeetingParticipantsEvent4Reflection)sink).eventHandler += (sender, e) =>
            {
                Assert.Same(sink, sender);
                received.Add(e);
            };

            // Join and leave both produce UserNotifyEventArgs, told apart by bJoin. The
            // comma-separated user list is passed through as the same string.
            sink.onUserJoin("16778240,16779264");
            sink.onUserLeft("16779264");
            sink.onLowOrRaiseHandStatusChanged(false, 16778240UL);

            // Events arrive in call order, so indexes 0 to 2 match the three calls above.
            var joined = Assert.IsType<UserNotifyEventArgs>(received[0]);
            Assert.True(joined.bJoin);
            Assert.Equal("16778240,16779264", joined.strUserList);
            var left = Assert.IsType<UserNotifyEventArgs>(received[1]);
            Assert.False(left.bJoin);
            Assert.Equal("16779264", left.strUserList);
            var hand = Assert.IsType<LowOrRaiseHandStatusChangedArgs>(received[2]);
            Assert.False(hand.bLow);
            Assert.Equal(16778240UL, hand.userID);
        }

        [Fact]
        public void StatusCallbacksCarryTheEnumAsItsNumberAndNeedNoSubscriber()
        {
            var recording = new MeetingRecordingEvent4Reflection();
            var video = new MeetingVideoEvent4Reflection();

            // No subscriber yet: the callbacks return without raising anything.
            recording.onRecordingStatusChange(RecordingStatus.Recording_Start);
            video.onUserVideoStatusChange(7UL, VideoStatus.Video_OFF);

            EventArgs recordingArgs = null, videoArgs = null;
            recording.eventHandler += (_, e) => recordingArgs = e;
            video.eventHandler += (_, e) => videoArgs = e;
            recording.onRecordingStatusChange(RecordingStatus.Recording_Pause);
            video.onUserVideoStatusChange(7UL, VideoStatus.Video_Mute_ByHost);

            // status holds the enum's integer value, so the expected value is cast to int.
            Assert.Equal((int)RecordingStatus.Recording_Pause, Assert.IsType<RecordingStatusNotifyEventArgs>(recordingArgs).status);
            var videoStatus = Assert.IsType<VideoStatusNotifyEventArgs>(videoArgs);
            Assert.Equal((int)VideoStatus.Video_Mute_ByHost, videoStatus.status);
            Assert.Equal(7UL, videoStatus.userID);
        }
    }
}
