/*
 * Exercises the client's meeting code against a Zoom SDK that was never initialized. One test
 * drives the honor-settings object through a failed mute and reads its error detail. The other
 * asks the wrapper to start a meeting with no meeting type and expects an invalid-parameter
 * refusal.
 */
using System.Globalization;
using MelneDor.Common.Applications.MeetingSettings;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Wrappers.ZoomSdk;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Localization;
using Xunit;
using ZOOM_SDK_WRAP;

namespace Tortenex.CRMDesktop.Tests.ZoomSdk
{
    // The Zoom SDK is not installed here (stubs/ZOOMSDK answers as such): what the client does with a meeting the
    // SDK never started.
    public class ZoomMeetingWithoutSdkTests
    {
        [Fact]
        public void HonorSettingsReportEachFailedSdkCallOnce()
        {
            var meeting = new IMeetingService();
            // Every controller comes from the same meeting service, so each call the settings make
            // reaches the uninitialized SDK.
            var settings = new HonorZoomMeetingSettings(new BaseRemoteMeetingSettings(), new ISettingService(), meeting,
                meeting.GetChatController(), meeting.GetSharingController(), meeting.GetAudioController(),
                meeting.GetVideoController(), meeting.GetUiController(), meeting.GetParticipantsController(),
                meeting.GetConfigurationController(), meeting.GetWaitingRoomController(), new LogWrapper(),
                new GetTortenexMeetingType());

            // MuteAudio returns false and records a single entry shaped as "Setting <call>:<error
            // name>".
            Assert.False(settings.MuteAudio(42UL));
            Assert.Equal(new[] { "Setting MuteAudio:SDKERR_UNINITIALIZE" }, settings.GetErrorsDetail());
            // The detail is handed out once.
            Assert.Empty(settings.GetErrorsDetail());
        }

        [Fact]
        public void StartWithoutAMeetingTypeIsRefusedBeforeAnyServiceIsCreated()
        {
            var logger = new LogWrapper();
            var localization = new LocalizationService(logger, new CultureInfo("en-US"), new ResourceService(), new MessageService());
            var wrapper = new ZoomSdkWrapper(logger, new Win32Wrapper(), new ScreenWrapper(), localization, new ConfigurationWrapper(logger));

            var response = wrapper.StartMeeting("user", 123456789UL, "token", "Rep", string.Empty, "participant", "zak",
                new WebinarOptions(), null, new BaseRemoteMeetingSettings());

            Assert.False(response.IsSuccess);
            // StartsWith is used rather than Equal because Message can carry text after the error
            // name when SdkResponse is given a message.
            Assert.StartsWith(nameof(SDKError.SDKERR_INVALID_PARAMETER), response.Message);
        }
    }
}
