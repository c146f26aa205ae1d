/*
 * Exercises the generated OpenAPI client over the real Kiota adapter and AnswerHandler: the paths
 * and query strings it sends, the JSON bodies it posts, a 422 reply raised as
 * IrregularFinishErrorResponse, and tool calls read from a chat answer. The replies are then
 * turned into results by AiChatMessage and MediaAiChatResult.ParseResponse. MediaAiMarkdownParser
 * is tested on its own for how markdown splits into text segments and citations, line-end padding
 * and a title.
 */
using System.Net;
using System.Web;
using Microsoft.Kiota.Abstractions.Serialization;
using SeltaVo.AI;
using SeltaVo.AI.OpenAPI.Models;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoAI
{
    public class AiOpenApiClientTests
    {
        /// <summary>
        /// A top-level heading, a lead-in line, a list of two citation items each holding a quoted
        /// id and a name, then a closing line after a blank line.
        /// </summary>
        private const string AnswerWithCitations =
            "# Slides for you\nSee these:\n" +
            "- [\"p1\", Intro deck](com.tortenex.vaultcrm://media/clm_presentation__v/doc/p1)\n" +
            "- [\"p2\", Outro](com.tortenex.vaultcrm://media/clm_presentation__v/doc/p2)\n\nAnything else?";

        [Fact]
        public async Task HistoryPageIsFetchedWithPagingAndParsedIntoSegmentsAndCitations()
        {
            // The assistant message is serialized as a JSON string so its newlines and quotes
            // survive inside the reply.
            var handler = new AnswerHandler((req, _) => AnswerHandler.Json(
                "{\"conversation_id\":\"c1\",\"messages\":[" +
                "{\"id\":\"m1\",\"role\":\"ASSISTANT\",\"message\":" + System.Text.Json.JsonSerializer.Serialize(AnswerWithCitations) + "}," +
                "{\"id\":\"m0\",\"role\":\"USER\",\"message\":\"hi\",\"display\":\"Hello\"}]}"));
            // Sent as the before query value; parsing it back must give the same instant.
            var before = new DateTimeOffset(2025, 6, 3, 14, 5, 9, TimeSpan.Zero);

            var response = await AiHttp.Client(handler).Api.V1.Ai["CLM_CONTENT"].ChatHistory["c1"].Messages.GetAsync(c =>
            {
                c.QueryParameters.Before = before;
                c.QueryParameters.Limit = 20;
            });
            var messages = response.Messages.Select(m => new AiChatMessage(m)).ToList();

            var uri = handler.Requests.Single().Request.RequestUri;
            Assert.Equal("/api/v1/ai/CLM_CONTENT/chat-history/c1/messages", uri.AbsolutePath);
            var query = HttpUtility.ParseQueryString(uri.Query);
            Assert.Equal("20", query["limit"]);
            Assert.Equal(before, DateTimeOffset.Parse(query["before"]));

            // The answer splits at the citation list. Segment 0 has the lead-in text, both
            // citations and the heading as its title; segment 1 has the closing line and neither
            // citations nor title.
            var answer = messages[0];
            Assert.Equal(AiChatMessageRole.Assistant, answer.Role);
            Assert.Equal(2, answer.MediaResults.Count);
            Assert.Equal("See these:", answer.MediaResults[0].Texts.Single());
            Assert.Equal("Slides for you", answer.MediaResults[0].ConversationTitle);
            Assert.Equal(new[] { "p1", "p2" }, answer.MediaResults[0].Citations.Select(c => c.Id));
            Assert.Equal("Intro deck", answer.MediaResults[0].Citations[0].Name);
            Assert.Equal("Anything else?", answer.MediaResults[1].Texts.Single());
            Assert.Empty(answer.MediaResults[1].Citations);
            Assert.Null(answer.MediaResults[1].ConversationTitle);

            Assert.Equal(AiChatMessageRole.User, messages[1].Role);
            // A user message shows its display text, Hello, over the raw message, hi.
            Assert.Equal("Hello", messages[1].Text);
        }

        [Fact]
        public async Task ToolResultsAreSentAsJsonAndTheContinuedAnswerIsParsed()
        {
            // Replies "Got content" only when the posted body carries p1 and the tool_name, so the
            // parsed text proves the tool response was serialized.
            var handler = new AnswerHandler((req, body) => AnswerHandler.Json(
                "{\"metadata\":{\"id\":\"r2\",\"conversation_id\":\"c9\"},\"results\":[{\"output\":{\"text\":\"Got " +
                (body.Contains("\"p1\"") && body.Contains("\"tool_name\":\"get_available_content\"") ? "content" : "nothing") + "\"}}]}"));
            var request = new MobileToolResultRequest
            {
                ConversationId = "c9",
                ToolResponses = new List<MobileToolResponse>
                {
                    new() { Id = "t1", ToolName = "get_available_content", Content = new UntypedArray(new UntypedNode[] { new UntypedString("p1") }) }
                }
            };

            var response = await AiHttp.Client(handler).Api.V1.Ai.ToolResult.PostAsync(request);

            var (sent, body) = handler.Requests.Single();
            Assert.Equal(HttpMethod.Post, sent.Method);
            Assert.Equal("/api/v1/ai/tool-result", sent.RequestUri.AbsolutePath);
            Assert.Contains("\"conversation_id\":\"c9\"", body);
            Assert.Contains("\"id\":\"t1\"", body);
            var result = MediaAiChatResult.ParseResponse(response).Single();
            Assert.Equal("Got content", result.Texts.Single());
            Assert.Equal("c9", result.ConversationId);
            // The result's id and conversation come from the reply's metadata.
            Assert.Equal("r2", result.Id);
        }

        [Fact]
        public async Task UnprocessableAnswerThrowsTheIrregularFinishError()
        {
            var handler = new AnswerHandler((_, _) => AnswerHandler.Json(
                "{\"message\":\"cut short\",\"finish_reason\":\"length\"}", HttpStatusCode.UnprocessableEntity));

            // A 422 reply's message and finish reason are raised as this exception rather than
            // returned.
            var ex = await Assert.ThrowsAsync<IrregularFinishErrorResponse>(() =>
                AiHttp.Client(handler).Api.V2.Ai.Chat.PostAsync(new MobileChatRequest { Message = "hi" }));

            Assert.Equal("length", ex.FinishReason);
            Assert.Equal("cut short", ex.Message);
        }

        [Fact]
        public async Task ToolCallsAreReadFromTheChatAnswer()
        {
            var handler = new AnswerHandler((_, _) => AnswerHandler.Json(
                "{\"results\":[{\"output\":{\"tool_calls\":[{\"id\":\"t1\",\"name\":\"get_available_content\",\"arguments\":{}}]}}]}"));

            var response = await AiHttp.Client(handler).Api.V2.Ai.Chat.PostAsync(new MobileChatRequest { Message = "hi" });

            var call = response.Results.Single().Output.ToolCalls.Single();
            Assert.Equal(("t1", "get_available_content"), (call.Id, call.Name));
            // An answer with tool calls and no text parses to no results.
            Assert.Empty(MediaAiChatResult.ParseResponse(response));
        }
    }

    public class MediaAiMarkdownParserTests
    {
        private readonly MediaAiMarkdownParser _parser = new();

        [Fact]
        public void ListWithAnyItemThatIsNotACitationStaysInTheText()
        {
            // One plain item keeps the whole list as ordinary text, the citation item included.
            var text = "Options:\n- plain item\n- [\"p1\", Deck](com.tortenex.vaultcrm://media/clm_presentation__v/doc/p1)";

            var segment = _parser.ParseSegments(text).Single();

            Assert.Empty(segment.Citations);
            Assert.Contains("plain item", segment.Text);
        }

        [Fact]
        public void CitationListsSplitTheTextAndEmptyTextGivesNoSegments()
        {
            // A citation without a quoted id still counts, with a null Id.
            var cite = "- [Deck](com.tortenex.vaultcrm://media/clm_presentation__v/doc/p1)";

            // Each text before a citation list starts its own segment, and the blank line ends the
            // first list.
            var segments = _parser.ParseSegments($"First\n{cite}\n\nSecond\n{cite}\n");

            Assert.Equal(new[] { "First", "Second" }, segments.Select(s => s.Text));
            Assert.All(segments, s => Assert.Null(s.Citations.Single().Id));
            // Whitespace-only text gives no segments at all.
            Assert.Empty(_parser.ParseSegments("  \n"));
        }

        [Fact]
        public void LinkThatEndsALineIsPaddedButALinkInsideALineIsNot()
        {
            var padded = _parser.AppendCharacterAfterLineEndingLinks("Open [deck](https://a.test/x)\nnext [in](https://a.test/y) line");

            // The braille blank U+2800 goes after a link that ends its line, before the newline;
            // the second link has text after it and is left alone.
            Assert.Equal("Open [deck](https://a.test/x)\u2800\nnext [in](https://a.test/y) line", padded);
        }

        [Fact]
        public void OnlyALeadingTopLevelHeadingIsTheTitle()
        {
            // Only a single-# heading on the first line becomes the title and is removed from the
            // body. A ## heading or a later # heading stays in the text and gives no title.
            Assert.Equal(("Body", "My title"), _parser.ExtractConversationTitle("# My title\nBody"));
            Assert.Equal(("## Sub\nBody", null), _parser.ExtractConversationTitle("## Sub\nBody"));
            Assert.Equal(("Intro\n# Later", null), _parser.ExtractConversationTitle("Intro\n# Later"));
        }
    }
}
