/*
 * Runs the remote-meeting flow inside the program's own Autofac container from IOCProvider, with
 * only the Zoom SDK wrapper and the app start flow replaced. A LocalHttpServer answers the meeting
 * REST call for M1 with a fixed Zoom meeting. The SDK double counts calls and stores the status
 * and authorization handlers the services attach, so tests raise SDK events by invoking those
 * delegates. Tests resolve services from a lifetime scope and check EngageService.Status, the SDK
 * calls and whether a meeting is active. Dispose ends the scope and the server, restores the UI
 * culture and removes the temp folder.
 */
using System.Globalization;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers.ZoomSdk;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Services;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services.External;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;
using MeetingStatus = ZOOM_SDK_WRAP.MeetingStatus;
using SDKError = ZOOM_SDK_WRAP.SDKError;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// A remote meeting as the container that App() builds runs it: EngageService reads the meeting from the meeting
    /// REST API (a local server) and starts it through ZoomRemoteMeetingService over the Zoom SDK, here a double that
    /// reports the statuses the native SDK would.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class EngageMeetingTests : IDisposable
    {
        /// <summary>
        /// A minimal ISingleInstanceApp for building the container: signalling succeeds and
        /// shutdown returns no process.
        /// </summary>
        private sealed class OneInstance : ISingleInstanceApp
        {
            public Task<bool> SignalExternalCommandLineArgs(IList<string> args) => Task.FromResult(true);
            public Task<System.Diagnostics.Process> ShutdownAndKill() => Task.FromResult<System.Diagnostics.Process>(null);
        }

        /// <summary>
        /// The REST body for meeting M1 is a SUCCESS status carrying a Zoom meeting id, SDK
        /// credentials and an empty permission list.
        /// </summary>
        private const string Meeting = "{\"status\":\"SUCCESS\",\"data\":{\"meetingType\":\"Meeting\",\"description\":\"Weekly\"," +
            "\"zoomMeetingId\":123456789,\"zoomSdkKey\":\"key\",\"zoomSdkSecret\":\"secret\",\"zoomSdkJwt\":\"jwt\",\"zoomPermissions\":[]}}";

        private readonly CultureInfo _culture = CultureInfo.CurrentUICulture;
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-engage-").FullName;
        /// <summary>
        /// Every request gets status 200: the M1 meeting JSON when the path names it, otherwise an
        /// empty object.
        /// </summary>
        private readonly LocalHttpServer _server = new(r => (200, r.PathAndQuery.Contains("/meetings/M1") ? Meeting : "{}"));
        private readonly (IZoomSdkWrapper Service, Fake<IZoomSdkWrapper> Fake) _zoom;
        private readonly TaskCompletionSource _flowStarted = new();
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// These hold the handlers the services attach through the double's event accessors;
        /// invoking them plays the SDK's callbacks.
        /// </summary>
        private MeetingStatusChanged _sdkStatus;
        private AuthorizationCompletion _sdkAuthorized;

        public EngageMeetingTests()
        {
            // A fixed UI culture keeps culture-dependent text stable, and Dispose puts the
            // previous one back.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            DispatcherHelper.Initialize(true);
            // The program's CRM container is built first and set as the global locator, so the
            // folder and session setup below reach the real services.
            var root = IOCProvider.CreateServiceLocator(LegacyApplicationType.CRM, null, new OneInstance());
            ServiceLocator.SetLocatorProvider(() => root);
            root.GetInstance<ICommonFolderPathProvider>().BaseFolder = _folder;
            var session = root.GetInstance<SessionContextProvider>();
            // The local server's URL goes into both URL positions of the auth context, so REST
            // calls reach it.
            session.AuthContext.Overlay(AuthContext.Create(_server.BaseUrl, "token-1", "rep@vault.test", "user-1", _server.BaseUrl,
                null, null, null, "vault-9"), deepOverlay: true);
            // Meeting M1 with remote id R1 matches the ids the server and the tests use.
            session.MeetingContext.Overlay(MeetingContext.Create("M1", null, "R1", null, null));

            // Event accessors are faked as add_ and remove_ methods that combine handlers into the
            // fields above, and every SDK call reports success.
            _zoom = Fake<IZoomSdkWrapper>.Create(
                ("add_OnMeetingStatusChanged", a => _sdkStatus += (MeetingStatusChanged)a[0]),
                ("remove_OnMeetingStatusChanged", a => _sdkStatus -= (MeetingStatusChanged)a[0]),
                ("add_OnAuthorizationComplete", a => _sdkAuthorized += (AuthorizationCompletion)a[0]),
                ("StartMeeting", _ => SdkResponse.Create(SDKError.SDKERR_SUCCESS)),
                ("JoinMeeting", _ => SdkResponse.Create(SDKError.SDKERR_SUCCESS)),
                ("Init", _ => SdkResponse.Create(true, string.Empty)),
                ("StopMeeting", _ => SdkResponse.Create(SDKError.SDKERR_SUCCESS)));
            // The program's registrations over the SDK double; the app's start flow (sign-in, windows) reduced to the
            // meeting start it ends in.
            _scope = IOCProvider.Container.BeginLifetimeScope(b =>
            {
                // Scope registrations override the root's: the SDK double, one EngageService per
                // scope, and an app init whose main flow only starts the meeting.
                b.RegisterInstance(_zoom.Service).As<IZoomSdkWrapper>();
                b.RegisterType<EngageService>().AsSelf().SingleInstance();
                b.Register(c =>
                {
                    var engage = c.Resolve<EngageService>();
                    // ExecuteMainFlow runs StartFlow on the scope's EngageService, so a test can
                    // wait for the start through _flowStarted.
                    return Fake<IAppInitService>.Create(("ExecuteMainFlow", _ => StartFlow(engage))).Service;
                }).As<IAppInitService>().SingleInstance();
            });
            var scoped = new AutofacServiceLocator(_scope);
            // The global locator now points at the scope, so services found through it see the
            // overrides.
            ServiceLocator.SetLocatorProvider(() => scoped);
        }

        private async Task<bool> StartFlow(EngageService engage)
        {
            await engage.Start();
            // This signals that the meeting start was issued; the second test waits for it before
            // raising the in-meeting status.
            _flowStarted.SetResult();
            return true;
        }

        public void Dispose()
        {
            _scope.Dispose();
            _server.Dispose();
            CultureInfo.CurrentUICulture = _culture;
            // An IOException while removing the folder is ignored.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public async Task AMeetingReadsConnectingUntilItEndsAndEndingItWhileConnectingStopsIt()
        {
            var engage = _scope.Resolve<EngageService>();

            await engage.Start();
            // After Start, with no SDK status raised yet, the meeting reads Connecting.
            Assert.Equal(MeetingProgressStatus.Connecting, engage.Status);
            Assert.NotEqual(MeetingProgressStatus.Closed4AutoAction, engage.Status);

            // Still connecting: the end goes to the SDK, and the meeting is closed once the SDK reports it ended.
            engage.EndMeeting();
            Assert.Equal(1, _zoom.Fake.Calls.GetValueOrDefault(nameof(IZoomSdkWrapper.StopMeeting)));
            Assert.Equal(MeetingProgressStatus.Connecting, engage.Status);
            // Raising ENDED through the stored handler moves the status to Closed4AutoAction.
            _sdkStatus(MeetingStatus.MEETING_STATUS_ENDED, "SDKERR_SUCCESS", string.Empty, string.Empty);
            Assert.Equal(MeetingProgressStatus.Closed4AutoAction, engage.Status);
            Assert.NotEqual(MeetingProgressStatus.Connecting, engage.Status);
        }

        [Fact]
        public async Task TheZoomStatusInMeetingSettlesTheStartWaitAndItsEndEndsTheMeeting()
        {
            var utils = _scope.Resolve<IScheduleRemoteMeetingUtils>();

            // The start runs the main flow, and its task is not awaited yet because it waits for
            // an SDK status.
            var start = utils.StartMeetingAsync(new DataModelsShared.RemoteMeeting.StartMeetingRequest { MeetingId = "M1", RemoteMeetingId = "R1" }, "R1");
            await _flowStarted.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // INMEETING settles the start, whose result holds success, a message, an error and a
            // task that completes when the meeting ends.
            _sdkStatus(MeetingStatus.MEETING_STATUS_INMEETING, "SDKERR_SUCCESS", string.Empty, string.Empty);
            var (ok, message, error, ended) = await start;

            Assert.True(ok, message + error);
            Assert.True(utils.IsMeetingActive);
            Assert.Equal(MeetingProgressStatus.InProgress, _scope.Resolve<EngageService>().Status);
            _sdkStatus(MeetingStatus.MEETING_STATUS_ENDED, "SDKERR_SUCCESS", string.Empty, string.Empty);
            // ENDED completes that task with success and an empty message and clears
            // IsMeetingActive.
            Assert.Equal((true, string.Empty), await ended.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(utils.IsMeetingActive);
        }

        [Fact]
        public async Task AJoinAskedForAfterAHostedMeetingIsJoinedOnceZoomAuthorizes()
        {
            var zoomMeeting = _scope.Resolve<IZoomRemoteMeetingService>();
            // Initialize prepares a hosted meeting, and InitializeForJoin then asks to join
            // meeting 2 as a guest before the SDK has authorized.
            await zoomMeeting.Initialize(new RemoteMeetingModel { Data = new RemoteMeetingModel.MeetingData { ZoomMeetingId = 1 } });
            await zoomMeeting.InitializeForJoin(new JoinDetailsModel { UserName = "Guest", Data = new data { ZoomMeetingId = "2" } });

            // Authorization success acts on the latest request: the join runs and the start does
            // not.
            _sdkAuthorized(SdkResponse.Create(SDKError.SDKERR_SUCCESS));

            Assert.Equal(1, _zoom.Fake.Calls.GetValueOrDefault(nameof(IZoomSdkWrapper.JoinMeeting)));
            Assert.Equal(0, _zoom.Fake.Calls.GetValueOrDefault(nameof(IZoomSdkWrapper.StartMeeting)));
        }
    }
}
