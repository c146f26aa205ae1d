/*
 * Runs AiAgentClient against the AnswerHandler. Client registers the log, event, session,
 * device-id and CLM-setting doubles in an Autofac locator, signs in a session, then swaps the
 * client's private request adapter and generated client for ones that send through the handler.
 * Each test reads back the handler's recorded requests to check headers and JSON bodies and how a
 * tool call is answered with a follow-up request. It also checks how server failures turn into the
 * fixed Issue text and which history path the document-model setting picks. The locator is
 * process-wide, so these tests share the ServiceLocatorCollection.
 */
using System.Net;
using System.Reflection;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using Microsoft.Kiota.Http.HttpClientLibrary;
using Prism.Events;
using SeltaVo.AI;
using SeltaVo.AI.OpenAPI;
using SeltaVo.Service;
using SeltaVo.Sync;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoAI
{
    /// <summary>
    /// The AI agent client as the program joins it: session, device id and document-model setting
    /// from the service locator, the real Vault authentication provider, Kiota adapter and
    /// serialization, with the HTTP handler answering on this machine.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AiAgentClientTests
    {
        /// <summary>
        /// The single text a call returns in place of an answer when the server replies with an
        /// error status.
        /// </summary>
        private const string Issue = "Sorry, an issue has occurred. Please retry, or contact your admin if the error persists.";
        /// <summary>
        /// Read by the CLM-setting double each time the client asks, so a test sets it before
        /// calling; left false, it yields the "false" X-Vault-Document-Model header.
        /// </summary>
        private bool _docModel;

        private AiAgentClient Client(AnswerHandler handler)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new LogWrapper()).As<ILogWrapper>();
            builder.RegisterInstance(new EventAggregator()).As<IEventAggregator>();
            builder.RegisterInstance(new SessionContextProvider()).AsSelf();
            builder.RegisterInstance(Fake<IAutoSyncDownloadWebApiClient>.Create(("GetDeviceIDAsync", _ => Task.FromResult("dev-1"))).Service);
            builder.RegisterInstance(Fake<IClmConfigService>.Create(("IsClmDocumentModelEnabled", _ => _docModel)).Service);
            var locator = new AutofacServiceLocator(builder.Build());
            // Set before any client call, since the session, device id and document-model setting
            // are taken from this locator.
            ServiceLocator.SetLocatorProvider(() => locator);
            locator.GetInstance<SessionContextProvider>().AuthContext.Overlay(
                AuthContext.Create("https://myvault.test/ui", "sess-1", "ann", "u1", "https://ai.test/", null, null, null), true);

            var client = new AiAgentClient();
            // The client builds its adapter over a default HttpClient; the test hands it one that
            // sends through the handler.
            var adapter = new HttpClientRequestAdapter(new VaultAuthenticationProvider(), httpClient: new HttpClient(handler));
            // These names must match the client's private fields. If one is renamed, GetField
            // returns null and SetValue throws, failing every test here.
            typeof(AiAgentClient).GetField("_requestAdapter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, adapter);
            typeof(AiAgentClient).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, new OpenAPIClient(adapter));
            return client;
        }

        [Fact]
        public async Task ToolCallForContentIsAnsweredWithThePresentationIdsAndTheContinuedAnswerReturned()
        {
            // The chat answer holds only tool calls, so the client must post a tool result before
            // it has text; the follow-up answer holds the text and one citation line.
            var handler = new AnswerHandler((req, body) => req.RequestUri.AbsolutePath switch
            {
                "/api/v2/ai/chat" => AnswerHandler.Json("{\"metadata\":{\"conversation_id\":\"c-new\"},\"results\":[{\"output\":{\"tool_calls\":[" +
                    "{\"id\":\"t1\",\"name\":\"get_available_content\"},{\"id\":\"t2\",\"name\":\"open_camera\"}]}}]}"),
                "/api/v1/ai/tool-result" => AnswerHandler.Json("{\"metadata\":{\"id\":\"m2\",\"conversation_id\":\"c-new\"},\"results\":[{\"output\":{\"text\":\"Try this deck\\n- [\\\"p2\\\", Deck](com.tortenex.vaultcrm://media/clm_presentation__v/doc/p2)\"}}]}"),
                _ => new HttpResponseMessage(HttpStatusCode.NotFound)
            });
            var client = Client(handler);
            // These ids become the content sent back for the get_available_content call.
            client.UpdateListOfClmPresentationIds(new List<string> { "p1", "p2" });

            // No conversation id is passed, so the c-new the server assigns is carried into the
            // tool result and the returned result.
            var results = await client.MediaAiChatAsync(null, "what fits?", MediaTabName.Presentations);

            var result = results.Single();
            Assert.Equal("Try this deck", result.Texts.Single());
            Assert.Equal("p2", result.Citations.Single().Id);
            Assert.Equal("c-new", result.ConversationId);

            var (chat, chatBody) = handler.Requests[0];
            Assert.Equal("https://ai.test/api/v2/ai/chat", chat.RequestUri.ToString());
            Assert.Equal("sess-1", chat.Headers.GetValues("X-Vault-Session").Single());
            Assert.Equal("https://myvault.test", chat.Headers.GetValues("X-Vault-Endpoint").Single());
            Assert.Equal("dev-1", chat.Headers.GetValues("X-Device-ID").Single());
            Assert.Equal("false", chat.Headers.GetValues("X-Vault-Document-Model").Single());
            // The Presentations tab is sent as the presentations view the user is on.
            Assert.Contains("\"current_views\":[\"com.tortenex.vaultcrm://media/clm_presentation__v/presentations\"]", chatBody);
            Assert.Contains("\"client_platform\":\"WINDOWS\"", chatBody);

            var (toolResult, toolBody) = handler.Requests[1];
            Assert.Equal("/api/v1/ai/tool-result", toolResult.RequestUri.AbsolutePath);
            Assert.Contains("\"conversation_id\":\"c-new\"", toolBody);
            Assert.Contains("\"content\":[\"p1\",\"p2\"]", toolBody);
            Assert.Contains("\"id\":\"t1\"", toolBody);
            // open_camera is a tool the client does not answer, so t2 is left out of the tool
            // result and no third request follows.
            Assert.DoesNotContain("t2", toolBody);
            Assert.Equal(2, handler.Requests.Count);
        }

        [Fact]
        public async Task ServerFailuresBecomeTheIssueMessageAndUnknownToolsAreNotAnswered()
        {
            // Captured by the handler's callback, so changing it between calls switches the reply:
            // 500, then 422, then 200.
            var status = HttpStatusCode.InternalServerError;
            var handler = new AnswerHandler((_, _) => status == HttpStatusCode.OK
                ? AnswerHandler.Json("{\"results\":[{\"output\":{\"text\":\"Plain answer\",\"tool_calls\":[{\"id\":\"t9\",\"name\":\"open_camera\"}]}}]}")
                : AnswerHandler.Json("{\"message\":\"stopped\",\"finish_reason\":\"length\"}", status));
            var client = Client(handler);

            Assert.Equal(Issue, (await client.MediaAiAgentRuleAsync("c1", "rule-1", MediaTabName.Unknown)).Single().Texts.Single());
            status = HttpStatusCode.UnprocessableEntity;
            Assert.Equal(Issue, (await client.MediaAiChatAsync("c1", "hi", MediaTabName.AgentTab)).Single().Texts.Single());
            status = HttpStatusCode.OK;
            // A 200 answer with text and an unknown tool call returns the text without posting a
            // tool result, which keeps the count at three requests.
            Assert.Equal("Plain answer", (await client.MediaAiChatAsync("c1", "hi", MediaTabName.AgentTab)).Single().Texts.Single());

            Assert.Equal(3, handler.Requests.Count);
            // An agent-rule request names the rule by id and, for the Unknown tab, sends no
            // current view.
            Assert.Contains("\"agent_rule\":{\"agent_rule_type\":\"media_agent_action__v\",\"id\":\"rule-1\"}", handler.Requests[0].Body);
            Assert.DoesNotContain("current_views", handler.Requests[0].Body);
        }

        [Fact]
        public async Task HistoryCallsFollowTheDocumentModelSettingAndErrorsGiveNull()
        {
            // With the document model on, history calls go under CLM_DOC_CONTENT; any other path
            // gets 400.
            _docModel = true;
            var handler = new AnswerHandler((req, _) => req.RequestUri.AbsolutePath switch
            {
                "/api/v1/ai/CLM_DOC_CONTENT/chat-history" => AnswerHandler.Json("{\"conversations\":[{\"id\":\"c1\",\"title\":\"First\"},{\"id\":\"c2\",\"title\":\"Second\"}]}"),
                "/api/v1/ai/CLM_DOC_CONTENT/chat-history/c2" => new HttpResponseMessage(HttpStatusCode.OK),
                _ => new HttpResponseMessage(HttpStatusCode.BadRequest)
            });
            var client = Client(handler);

            Assert.Equal(new[] { "c1", "c2" }, (await client.GetChatHistoryAsync()).Select(c => c.Id));
            // "Second" is the title the history list pairs with c2; c3, absent from that list,
            // gives null.
            Assert.Equal("Second", await client.GetConversationTitleAsync("c2"));
            Assert.Null(await client.GetConversationTitleAsync("c3"));
            await client.DeleteConversationAsync("c2");
            Assert.Equal(HttpMethod.Post, handler.Requests.Last().Request.Method);
            // The messages path is not mapped, so its 400 reply gives null rather than an
            // exception.
            Assert.Null(await client.GetMessagesBeforeAsync("c2", null));
        }
    }
}
