/*
 * Checks how PrepareWebinarOptions turns a server meeting into SDK options. Each meeting is built
 * by serializing an anonymous object and reading it back through RemoteMeetingModel, so the
 * model's JSON mapping is exercised. Prepare sets IsWebinar and Options, and the second test shows
 * that a later call resets what an earlier webinar set.
 */
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Utils;
using Newtonsoft.Json;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// Webinar permissions for the meeting SDK, worked out from the meeting the remote-meeting server sends
    /// (read with the program's own model).
    /// </summary>
    public class WebinarOptionsTests
    {
        /// <summary>
        /// Each permission becomes an object with a name property, as the model expects in the
        /// meeting's permission list.
        /// </summary>
        private static RemoteMeetingModel.MeetingData Meeting(string type, params string[] permissions) =>
            JsonConvert.DeserializeObject<RemoteMeetingModel>(JsonConvert.SerializeObject(new
            {
                data = new { meetingType = type, zoomPermissions = permissions.Select(p => new { name = p }) }
            })).Data;

        [Fact]
        public void Webinar_TakesChatAndHoldFromItsPermissions_AndFixesTheRest()
        {
            var prepare = new PrepareWebinarOptions();

            // Chat and panelist hold follow CHAT and ATTENDEE_HOLD. Private chat stays off even
            // though private_chat is listed. Q&A and recording are fixed on, chime and invitation
            // off, and the host name display is empty.
            prepare.Prepare(Meeting("webinar", "CHAT", "ATTENDEE_HOLD", "private_chat"));

            var options = prepare.Options;
            Assert.True(prepare.IsWebinar);
            Assert.True(options.AllowChat);
            Assert.True(options.AllowPanelistOnHold);
            Assert.False(options.AllowPrivateChat);
            Assert.False(options.AllowChime);
            Assert.True(options.AllowQandA);
            Assert.True(options.AllowRecording);
            Assert.False(options.AllowInvitation);
            Assert.Equal(string.Empty, options.HostUserNameDisplay);
        }

        [Fact]
        public void OtherMeetingsOrNone_ResetEveryOptionFromAnEarlierWebinar()
        {
            var prepare = new PrepareWebinarOptions();
            // A webinar with CHAT turns chat on first, so the following calls must clear it.
            prepare.Prepare(Meeting("WEBINAR", "CHAT"));

            prepare.Prepare(Meeting("MEETING", "CHAT"));
            Assert.False(prepare.IsWebinar);
            Assert.False(prepare.Options.AllowChat);

            // A null meeting is accepted and leaves a non-webinar state, which ShowWebinarOptions
            // reports in its text.
            prepare.Prepare(null);
            Assert.False(prepare.IsWebinar);
            Assert.Contains("NOT A WEBINAR", prepare.ShowWebinarOptions());
        }
    }
}
