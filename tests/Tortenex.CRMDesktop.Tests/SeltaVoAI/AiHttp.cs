/*
 * Gives the AI tests an HTTP handler that records each request with its body and answers through a
 * callback. A helper builds the generated OpenAPI client on the real Kiota adapter, with anonymous
 * authentication and a fixed base URL, sending through that handler.
 */
using System.Net;
using System.Text;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Http.HttpClientLibrary;
using SeltaVo.AI.OpenAPI;

namespace Tortenex.CRMDesktop.Tests.SeltaVoAI
{
    /// <summary>Answers every request on this machine from the request itself, through a callback.</summary>
    internal class AnswerHandler : HttpMessageHandler
    {
        private readonly Func<HttpRequestMessage, string, HttpResponseMessage> _answer;
        /// <summary>
        /// Kept in send order, so tests index it by call.
        /// </summary>
        public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();

        public AnswerHandler(Func<HttpRequestMessage, string, HttpResponseMessage> answer) => _answer = answer;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The body is read before answering so the callback can branch on it and the record
            // keeps its text; a request without content records an empty string.
            var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
            Requests.Add((request, body));
            return _answer(request, body);
        }

        /// <summary>
        /// Wraps JSON text in a UTF-8 application/json response, status 200 unless another is
        /// given.
        /// </summary>
        public static HttpResponseMessage Json(string json, HttpStatusCode status = HttpStatusCode.OK) =>
            new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
    }

    internal static class AiHttp
    {
        public const string BaseUrl = "https://vault.test";

        /// <summary>The generated client over the real Kiota HttpClient adapter, sending through the handler.</summary>
        public static OpenAPIClient Client(AnswerHandler handler) =>
            new(new HttpClientRequestAdapter(new AnonymousAuthenticationProvider(), httpClient: new HttpClient(handler)) { BaseUrl = BaseUrl });
    }
}
