/*
 * Drives MobileTransactionUploader.Send against the real upload web API client. Its HttpClient
 * handler records each request and answers through the field _answer, which is Store unless a test
 * replaces it. The fake caller hands out one transaction group, or the same group several times,
 * and writes its XML with Build. Processed groups go through the real
 * CommFunc.MoveVTransToProcessed. The tests can then check the posted request, the results written
 * back onto the ObjectSync instances, the returned error count and which transaction files moved.
 * The device id comes from a faked download client; the static real-time-sync agent is faked and
 * restored in Dispose.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Newtonsoft.Json;
using SeltaVo.Auth;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// The auto-send: MobileTransactionUploader.Send over the real transactions web API client, whose
    /// HttpClient gets a handler that stores what the posted XML holds (an object without a name fails);
    /// the processed transaction files are then filed by CommFunc.MoveVTransToProcessed in a temp folder.
    /// The queue and XML writer of CommFuncCaller are stand-ins.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class TransactionUploadTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-upload-").FullName;
        /// <summary>
        /// Requests are recorded in the order sent, so index 0 is the first POST and index 1 any
        /// poll or retry.
        /// </summary>
        private readonly List<HttpRequestMessage> _requests = new List<HttpRequestMessage>();
        /// <summary>
        /// A test can replace this after Uploader is built, because the handler reads the field at
        /// each request.
        /// </summary>
        private Func<HttpRequestMessage, HttpResponseMessage> _answer;

        public TransactionUploadTests()
        {
            _answer = Store;
            // Only the pending folder is created here; processed files are checked under a
            // separate "processed" folder.
            Directory.CreateDirectory(Path.Combine(_folder, "vtrans"));
            var folders = Fake<ICommonFolderPathProvider>.Create(
                ("get_VTransUserFolder", _ => Path.Combine(_folder, "vtrans")),
                ("get_ProcessedFolder", _ => Path.Combine(_folder, "processed")));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders.Service).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(Fake<IAutoSyncStatusManager>.Create().Service).As<IAutoSyncStatusManager>();
            builder.RegisterInstance(Fake<IAutoSyncDownloadWebApiClient>.Create(
                ("GetDeviceIDAsync", _ => Task.FromResult("device-7"))).Service).As<IAutoSyncDownloadWebApiClient>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            RealTimeSyncUtils.SetAgent_OnlyUsedByUnitTestModule(Fake<IRTSAgent>.Create().Service);
        }

        public void Dispose()
        {
            RealTimeSyncUtils.SetAgent_OnlyUsedByUnitTestModule(new RTSAgent());
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>The server: every posted object is stored under a new id unless it has no name.</summary>
        private static HttpResponseMessage Store(HttpRequestMessage request)
        {
            // The posted body is read synchronously; the handler runs inside SendAsync and gets
            // the XML Build wrote.
            var xml = XDocument.Parse(request.Content.ReadAsStringAsync().Result);
            // Each transaction echoes its id, and each object gets the id "V" plus its saved id.
            // An object succeeds only when it carried a name attribute, for example MI-0001
            // becomes VMI-0001, while an unnamed MI-0002 gets one REQUIRED error.
            var transactions = xml.Root.Elements("transaction").Select(t => new
            {
                id = (string)t.Attribute("id"),
                objects = t.Elements("object").Select(o => new
                {
                    savedId = (string)o.Attribute("id"),
                    id = "V" + (string)o.Attribute("id"),
                    name = (string)o.Attribute("type"),
                    success = o.Attribute("name") != null,
                    errors = o.Attribute("name") != null ? new object[0] : new object[] { new { message = "name required", statusCode = "REQUIRED" } },
                }),
            });
            // The job id is built from the X-SYNC-SyncId content header, and Single fails unless
            // the client sent exactly one. The job is reported COMPLETE at once.
            var body = new { status = "SUCCESS", data = new { jobId = "job-" + request.Content.Headers.GetValues("X-SYNC-SyncId").Single(), jobStatus = "COMPLETE", timestamp = "2026-12-13T10:00:00Z", transactions } };
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(JsonConvert.SerializeObject(body)) };
        }

        private static ObjectSync Inquiry(string id, bool named)
        {
            // The transaction id doubles as the record id, which the processed-file names below
            // also use.
            var o = new ObjectSync { SObjectType = "medical_inquiry__v", TransactionId = id };
            o.Data["id"] = id;
            if (named) o.Data["name__v"] = "Q " + id;
            return o;
        }

        /// <param name="timesQueued">How often the queue hands out the group (a group stays queued until removed).</param>
        private (MobileTransactionUploader Uploader, Fake<ICommFuncCallerEx> Caller) Uploader(MobileTransactionContext group, bool sessionRenews = false, int timesQueued = 1)
        {
            // Builds a fake caller, the real web client over the recording handler, and an
            // uploader that shares that same caller.
            ICommFuncCallerEx callerService = null;
            // timesQueued is captured and decremented on each GetNextTransactionGroup, so the
            // group comes out that many times and null after. RefreshSessionForOnline reports
            // whether the session could be renewed. Calls not listed here, such as
            // RemoveGroupFromUploadQueue, are still counted in the fake's Calls.
            var caller = Fake<ICommFuncCallerEx>.Create(
                ("GetTransactionGroupRecordCounts", _ => new Dictionary<string, int>()),
                ("GetNextTransactionGroup", _ => timesQueued-- > 0 ? group : null),
                ("BuildMobileComm", a => Build((Stream)a[0], (MobileTransactionContext)a[1])),
                ("UpdateMobileTransactionObjects", _ => true),
                ("MoveVTransToProcessed", a => CommFunc.MoveVTransToProcessed((MobileTransactionContext)a[0])),
                ("GetRestApiBaseUrl", _ => "https://vault.test"),
                ("ConstructRestApiRequestFromUrl", a => new HttpRequestMessage((HttpMethod)a[0], (string)a[1])),
                ("get_Version", _ => "24.1"),
                ("RefreshSessionForOnline", _ => Task.FromResult(sessionRenews)),
                ("ClearSession", _ => Task.CompletedTask));
            callerService = caller.Service;
            // The handler factory gives the client a fresh Answering handler that records the
            // request and then delegates to the current _answer.
            var client = new MobileTransactionUploadWebApiClientAPI(Fake<IAuthLogger>.Create().Service, callerService,
                Fake<IActivityLogWrapper>.Create().Service, Fake<ITortenexMessageManager>.Create().Service,
                () => new Answering(r => { _requests.Add(r); return _answer(r); }));
            return (new MobileTransactionUploader(callerService, Fake<IAuthLogger>.Create().Service,
                Fake<ITortenexMessageManager>.Create().Service, Fake<IActivityLogWrapper>.Create().Service, client), caller.Fake);
        }

        /// <summary>The mobile communication XML of a group (the writer of CommFunc is not under test).</summary>
        private static MobileCommunication Build(Stream stream, MobileTransactionContext context)
        {
            // The returned group holds the same ObjectSync instances as the context, so results
            // the uploader sets are visible on the test's objects.
            var comm = new MobileCommunication();
            var group = new MobileTransactions { TransactionId = "G-" + context.GroupId };
            group.Transactions.AddRange(context.OtherObjects);
            comm.TransactionGroups.Add(group);
            // A null XAttribute is skipped by the XElement constructor, so an object without
            // name__v simply has no name attribute.
            var xml = new XElement("transactions", new XElement("transaction", new XAttribute("id", group.TransactionId),
                context.OtherObjects.Select(o => new XElement("object", new XAttribute("id", o.Data["id"]), new XAttribute("type", o.SObjectType),
                    o.Data.ContainsKey("name__v") ? new XAttribute("name", o.Data["name__v"]) : null))));
            var bytes = Encoding.UTF8.GetBytes(xml.ToString());
            stream.Write(bytes, 0, bytes.Length);
            return comm;
        }

        private sealed class Answering(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
        {
            /// <summary>
            /// Answers synchronously from the supplied function; cancellation is not observed.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromResult(answer(request));
        }

        [Fact]
        public async Task Send_PostsTheGroup_MarksEachTransaction_AndFilesOnlyTheStoredOnesAsProcessed()
        {
            var stored = Inquiry("MI-0001", named: true);
            var refused = Inquiry("MI-0002", named: false);
            var group = new MobileTransactionContext { GroupId = "1" };
            group.OtherObjects.AddRange(new[] { stored, refused });
            // One pending file per transaction, named after its id, so the test can see which one
            // moved.
            foreach (var id in new[] { "MI-0001", "MI-0002" })
            {
                File.WriteAllText(Path.Combine(_folder, "vtrans", $"tx_{id}.xml"), "<t/>");
            }
            var (uploader, caller) = Uploader(group);

            // Send returns the number of objects that failed, here only the unnamed one.
            int errors = await uploader.Send(CancellationToken.None, SyncType.Sync);

            Assert.Equal(1, errors);
            var request = Assert.Single(_requests);
            // The upload path is appended to the base URL from GetRestApiBaseUrl.
            Assert.Equal("https://vault.test/api/v1/transactions/upload", request.RequestUri.ToString());
            // The deviceId header carries the id from the faked download client.
            Assert.Equal("device-7", request.Headers.GetValues("deviceId").Single());
            Assert.True(stored.Success && stored.ResponseReceived);
            Assert.Equal("VMI-0001", stored.VaultId);
            Assert.False(refused.Success);
            // Each error entry is the object type, the record id and the server's message.
            Assert.Equal(new[] { "medical_inquiry__v", "MI-0002", "name required" }, Assert.Single(refused.Errors));
            Assert.True(File.Exists(Path.Combine(_folder, "processed", "tx_MI-0001.xml")));
            Assert.True(File.Exists(Path.Combine(_folder, "vtrans", "tx_MI-0002.xml")));
            // The group leaves the queue exactly once even though one of its objects was refused.
            Assert.Equal(1, caller.Calls["RemoveGroupFromUploadQueue"]);
        }

        [Fact]
        public async Task Send_PollsAnUnfinishedJob_UntilTheServerHasStoredIt()
        {
            // Maps each job id to the completed body that a later poll returns.
            var jobs = new Dictionary<string, string>();
            _answer = r =>
            {
                // A POST computes the finished answer with Store but replies 202 with jobStatus
                // INCOMPLETE, so the client has to poll.
                if (r.Method == HttpMethod.Post)
                {
                    var done = Store(r).Content.ReadAsStringAsync().Result;
                    string jobId = JsonConvert.DeserializeObject<MobileTransactionUploadResponse>(done).Data.JobId;
                    jobs[jobId] = done;
                    var pending = new { status = "SUCCESS", data = new { jobId, jobStatus = "INCOMPLETE" } };
                    return new HttpResponseMessage(HttpStatusCode.Accepted) { Content = new StringContent(JsonConvert.SerializeObject(pending)) };
                }
                // A GET looks up the last URL segment as the job id; an unknown id gets 404.
                return jobs.TryGetValue(r.RequestUri.Segments.Last(), out var body)
                    ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) }
                    : new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent("{}") };
            };
            var stored = Inquiry("MI-0004", named: true);
            var group = new MobileTransactionContext { GroupId = "3" };
            group.OtherObjects.Add(stored);
            var (uploader, _) = Uploader(group);

            // No errors, and the second request is the GET poll for the job.
            Assert.Equal(0, await uploader.Send(CancellationToken.None, SyncType.Sync));
            Assert.Equal(HttpMethod.Get, _requests[1].Method);
            Assert.Equal("/api/v1/transactions/upload/" + jobs.Keys.Single(), _requests[1].RequestUri.AbsolutePath);
            Assert.Equal("VMI-0004", stored.VaultId);
        }

        [Theory]
        [InlineData(HttpStatusCode.Unauthorized)]   // the session cannot be renewed: the group stays queued
        [InlineData(HttpStatusCode.Conflict)]       // the server's own failure body is read: no retry
        [InlineData(HttpStatusCode.ServiceUnavailable)] // not a retry error here: one attempt
        public async Task Send_OnAFailedPost_StopsWithMinusOne_AndKeepsTheGroup(HttpStatusCode status)
        {
            // Every request fails with the given status and a FAILURE body naming the HTTP method.
            _answer = r => new HttpResponseMessage(status) { Content = new StringContent("{\"status\":\"FAILURE\",\"message\":\"" + r.Method + "\"}") };
            var group = new MobileTransactionContext { GroupId = "2" };
            group.OtherObjects.Add(Inquiry("MI-0003", named: true));
            var (uploader, caller) = Uploader(group);

            // -1 means Send stopped on the failed post; the single request shows there was neither
            // a retry nor a poll.
            Assert.Equal(-1, await uploader.Send(CancellationToken.None, SyncType.Sync));
            Assert.Single(_requests);
            // Neither the queue removal nor the file move happened, so the group can be sent again
            // later.
            Assert.False(caller.Calls.ContainsKey("RemoveGroupFromUploadQueue"));
            Assert.False(caller.Calls.ContainsKey("MoveVTransToProcessed"));
        }

        [Fact]
        public async Task Send_OnNotFoundAfterARenewedSession_TriesTheGroupOnceMore_ThenStopsAndKeepsIt()
        {
            // Every request gets 404 with an empty JSON body.
            _answer = r => new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent("{}") };
            var group = new MobileTransactionContext { GroupId = "4" };
            group.OtherObjects.Add(Inquiry("MI-0005", named: true));
            // The session renews and the group would be handed out up to five times.
            var (uploader, caller) = Uploader(group, sessionRenews: true, timesQueued: 5);

            Assert.Equal(-1, await uploader.Send(CancellationToken.None, SyncType.Sync));
            // The first post plus one retry after the renewal; Send stops there although the queue
            // still holds the group.
            Assert.Equal(2, _requests.Count);
            Assert.False(caller.Calls.ContainsKey("RemoveGroupFromUploadQueue"));
        }
    }
}
