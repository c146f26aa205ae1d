/*
 * Drives meeting scheduling and starting through the real chain of services; only the Engage call
 * and the app start flow are doubles. The constructor installs a first locator and creates the
 * translation service while it is in place. It then installs a second locator holding the Engage
 * double, that translation service and an app-init double, and that locator is active when the
 * utilities are built and called. Every Engage request is recorded in _received and answered by
 * the replaceable _engage delegate. The app-init double raises a status change on the API with
 * _statusOnLaunch, so tests steer outcomes by setting those two fields before a call.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using DataModelsShared.RemoteMeeting;
using SeltaVo.Service;
using SeltaVo.Service.RemoteMeeing;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Services.RemoveMeeting;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// Scheduling a remote meeting as the program joins it: ScheduleRemoteMeetingUtils -> RemoteMeetingServiceAPI ->
    /// RemoteMeetingTranslationService -> MeetingSchedulingService (JSON both ways) -> the Engage service, a double
    /// that answers from the request it gets.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class RemoteMeetingSchedulingTests : IDisposable
    {
        /// <summary>
        /// Filled in call order; tests count entries to tell how many requests actually reached
        /// Engage.
        /// </summary>
        private readonly List<ScheduleMeetingRequest> _received = new();
        /// <summary>
        /// The default answer echoes the request: the meeting id is M- plus the description, so
        /// Weekly gives M-Weekly, and the object id and start are copied back unchanged.
        /// </summary>
        private Func<ScheduleMeetingRequest, Task<ScheduleMeetingResponse>> _engage = r => Task.FromResult(new ScheduleMeetingResponse
        {
            Status = "SUCCESS",
            Data = new ScheduleMeetingResponseData { MeetingId = "M-" + r.Description, ObjectId = r.ObjectId, Start = r.Start },
        });
        private readonly ScheduleRemoteMeetingUtils _utils;
#pragma warning disable CS0612 // the program still joins the obsolete API class here
        private readonly RemoteMeetingServiceAPI _api = new();
#pragma warning restore CS0612
        /// <summary>
        /// The status the launched meeting reports; Failed also carries the error text host busy.
        /// </summary>
        private MeetingStatus _statusOnLaunch = MeetingStatus.InMeeting;

        public RemoteMeetingSchedulingTests()
        {
            var engage = Fake<IEngageService>.Create(("ScheduleMeeting", a =>
            {
                _received.Add((ScheduleMeetingRequest)a[0]);
                return _engage((ScheduleMeetingRequest)a[0]);
            }));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(engage.Service).As<IEngageService>();
            builder.RegisterInstance(Fake<INavigationService>.Create().Service).As<INavigationService>();
            builder.RegisterInstance(Fake<IMetadataDbService>.Create().Service).As<IMetadataDbService>();
            builder.RegisterInstance(Fake<IViewModelBuilder>.Create().Service).As<IViewModelBuilder>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            var translation = new RemoteMeetingTranslationService(Fake<IHpcrService>.Create().Service, new MeetingSchedulingService());
            builder = new ContainerBuilder();
            builder.RegisterInstance(engage.Service).As<IEngageService>();
            builder.RegisterInstance(translation).As<IRemoteMeetingTranslationService>();
            // The app's start flow launches the meeting; the meeting reports its status back through the API.
            builder.RegisterInstance(Fake<IAppInitService>.Create(("ExecuteMainFlow", _ =>
            {
                // Raised inside the start flow before its task is returned, so the status is
                // already reported when the flow completes.
                _api.OnMeetingStatusChangedEvent(_statusOnLaunch, null, _statusOnLaunch == MeetingStatus.Failed ? "host busy" : null, null);
                return Task.FromResult(true);
            })).Service).As<IAppInitService>();
            var withTranslation = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => withTranslation);
            _utils = new ScheduleRemoteMeetingUtils(_api, Fake<IMetadataProvider>.Create().Service,
                Fake<IInternetConnectionCheckService>.Create().Service);
        }

        public void Dispose() => _utils.Dispose();

        /// <summary>
        /// Every request shares a fixed UTC start and a duration of 30; only the description and
        /// object id vary.
        /// </summary>
        private static ScheduleMeetingRequest Request(string name, string objectId) =>
            new() { Description = name, ObjectId = objectId, Start = new DateTime(2026, 12, 14, 9, 30, 0, DateTimeKind.Utc), Duration = 30 };

        [Fact]
        public async Task Schedules_through_the_engage_service_and_drops_an_account_id()
        {
            // The object id here has 21 characters.
            var (ok, error, response) = await _utils.ScheduleMeetingAsync(Request("Weekly", "V0A000000000000000001"));

            Assert.True(ok, error);
            // A contact id (18 characters at most) is sent; a longer account id is not.
            Assert.Null(Assert.Single(_received).ObjectId);
            Assert.Equal("M-Weekly", response.Data.MeetingId);
            // ToUniversalTime is applied before comparing, so the assertion holds whatever
            // DateTimeKind the value carries after the JSON round trip.
            Assert.Equal(new DateTime(2026, 12, 14, 9, 30, 0, DateTimeKind.Utc), response.Data.Start.Value.ToUniversalTime());

            (ok, _, response) = await _utils.ScheduleMeetingAsync(Request("Call", "V0C000000000000001"));
            Assert.True(ok);
            // V0C000000000000001 has exactly 18 characters, so it is sent and comes back
            // unchanged.
            Assert.Equal("V0C000000000000001", response.Data.ObjectId);
        }

        [Fact]
        public async Task A_failing_schedule_stops_the_one_queued_behind_it_and_bad_answers_fail()
        {
            // The gate keeps the first Engage call pending, so the second schedule is issued while
            // the first has not finished.
            var gate = new TaskCompletionSource<ScheduleMeetingResponse>();
            _engage = _ => gate.Task;
            var first = _utils.ScheduleMeetingAsync(Request("A", "C1"));
            var second = _utils.ScheduleMeetingAsync(Request("B", "C1"));
            // An ERROR status is a failure, and its message becomes the first call's error text.
            gate.SetResult(new ScheduleMeetingResponse { Status = "ERROR", Message = "no licence" });

            Assert.Equal((false, "no licence"), ((await first).Item1, (await first).Item2));
            // The queued call never reaches Engage and fails with its own text; a single entry in
            // _received confirms it.
            Assert.Equal((false, "existing task failed"), ((await second).Item1, (await second).Item2));
            Assert.Single(_received);

            // The aborted call reports too, so the next call goes out (it hung here before).
            _engage = _ => Task.FromResult(new ScheduleMeetingResponse { Status = "SUCCESS" });
            // SUCCESS without Data still counts as a failure and is reported as null response
            // data.
            var (ok, error, response) = await _utils.ScheduleMeetingAsync(Request("C", "C1"));
            Assert.Equal((false, "null response data"), (ok, error));
            Assert.Equal(2, _received.Count);
            // The thrown exception comes back as a failed result whose response has status FAILED
            // rather than escaping the await.
            _engage = _ => throw new InvalidOperationException("engage down");
            (ok, _, response) = await _utils.ScheduleMeetingAsync(Request("D", "C1"));
            Assert.False(ok);
            Assert.Equal("FAILED", response.Status);
        }

        [Fact]
        public async Task A_started_meeting_stays_active_until_it_ends_and_a_failed_start_reports_its_error()
        {
            // The start goes through the app-init double, which reports InMeeting by default, so
            // the start succeeds.
            var request = new StartMeetingRequest { MeetingId = "M1", RemoteMeetingId = "R1" };
            var (ok, _, _, ended) = await _utils.StartMeetingAsync(request, "R1");
            Assert.True(ok);
            Assert.True(_utils.IsMeetingActive);
            // The fourth value is a task that completes only when the meeting ends.
            Assert.False(ended.IsCompleted);

            // None counts as over; it completes the ended task with success and an empty message.
            _api.OnMeetingStatusChangedEvent(MeetingStatus.None, null, null, null);
            Assert.Equal((true, ""), await ended);
            Assert.False(_utils.IsMeetingActive);

            // From here on, the launch reports Failed with host busy, which the start returns as
            // its error.
            _statusOnLaunch = MeetingStatus.Failed;
            (ok, _, var error, _) = await _utils.StartMeetingAsync(request, "R1");
            Assert.Equal((false, "host busy"), (ok, error));
            Assert.False(_utils.IsMeetingActive);
        }
    }
}
