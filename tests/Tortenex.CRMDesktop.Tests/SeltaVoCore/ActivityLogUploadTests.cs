/*
 * Runs ActivityLogUploadHandler over a real HttpClient whose VaultHandler records each body and
 * answers through a callback. The session, logger, message manager and log-file wrapper are
 * doubles. The tests check that a confirmed upload sends the log text and cleans the file once,
 * that an unconfirmed reply leaves the log, and that 503 replies are retried until one succeeds.
 */
using System.Net;
using System.Net.Http;
using SeltaVo.Auth;
using SeltaVo.Service;
using SeltaVo.Settings;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// Activity-log upload through the real handler and a real HttpClient whose handler answers from the request
    /// (path, device header, body); the sign-in session, logger and the log file's wrapper are doubles.
    /// </summary>
    public class ActivityLogUploadTests
    {
        /// <summary>
        /// Records each request's body in send order before the callback answers.
        /// </summary>
        private sealed class VaultHandler(Func<HttpRequestMessage, string, HttpResponseMessage> answer) : HttpMessageHandler
        {
            public List<string> Bodies { get; } = new();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var body = await request.Content!.ReadAsStringAsync(cancellationToken);
                Bodies.Add(body);
                return answer(request, body);
            }
        }

        private static (ActivityLogUploadHandler Handler, Fake<IActivityLogWrapper> Log) Create(HttpMessageHandler http)
        {
            TaskExt.SetUnitTest();
            var session = Fake<ICommFuncCallerEx>.Create(
                ("GetRestApiBaseUrl", a => "https://vault.invalid"),
                ("GetSyncId", a => "sync-1"),
                ("ConstructRestApiRequestFromUrl", a => new HttpRequestMessage((HttpMethod)a[0], (string)a[1])),
                ("IsRetryError", a => (int)a[0] == 503)).Service;
            var log = Fake<IActivityLogWrapper>.Create(
                ("GetActivityLogsFromTxtFile", a => Task.FromResult("\nlogin;ok\nsync;ok")),
                ("CleanUpActivityLog", a => Task.FromResult(true)));
            var handler = new ActivityLogUploadHandler(session, Fake<IAuthLogger>.Create().Service,
                Fake<ITortenexMessageManager>.Create().Service, log.Service, http);
            return (handler, log.Fake);
        }

        /// <summary>
        /// Confirms with SUCCESS only at the activity-log path and only when a device header is
        /// sent; anything else gets 404.
        /// </summary>
        private static HttpResponseMessage Answer(HttpRequestMessage request, string body) =>
            request.RequestUri!.AbsolutePath == "/api/v2/transactions/log/activity" && request.Headers.Contains("device")
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"responseStatus\":\"SUCCESS\"}") }
                : new HttpResponseMessage(HttpStatusCode.NotFound);

        [Fact]
        public async Task Sends_the_log_as_text_and_cleans_it_after_success()
        {
            var http = new VaultHandler(Answer);
            var (handler, log) = Create(http);

            Assert.True(await handler.Upload());
            Assert.Equal(new[] { "login;ok\nsync;ok" }, http.Bodies);
            Assert.Equal(1, log.Calls.GetValueOrDefault("CleanUpActivityLog"));
        }

        [Fact]
        public async Task Keeps_the_log_when_the_server_does_not_confirm()
        {
            // A 200 whose body lacks SUCCESS counts as failure, so the log is not cleaned.
            var http = new VaultHandler((r, b) => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("FAILURE") });
            var (handler, log) = Create(http);

            Assert.False(await handler.Upload());
            Assert.Equal(0, log.Calls.GetValueOrDefault("CleanUpActivityLog"));
        }

        [Fact]
        public async Task Retries_a_busy_server_then_succeeds()
        {
            var calls = 0;
            // Calls 1 and 2 get 503 and call 3 the normal answer, so two retries follow the first
            // attempt, each sending the same body.
            var http = new VaultHandler((r, b) => ++calls < 3 ? new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) : Answer(r, b));
            var (handler, _) = Create(http);

            Assert.True(await handler.Upload());
            Assert.Equal(2, handler.GetRetryCount());
            Assert.All(http.Bodies, b => Assert.Equal("login;ok\nsync;ok", b));
        }
    }
}
