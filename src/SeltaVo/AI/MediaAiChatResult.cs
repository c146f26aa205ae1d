/*
 * Turns AI chat replies, either a live server response or a stored chat message, into display
 * results that each hold one text segment with its citations and the message metadata. Both
 * factories run the text through MediaAiMarkdownParser to split it into (text, citations)
 * segments, then build one result per segment in the same order. Only the first segment goes
 * through title extraction, so only the first result can carry a conversation title. A separate
 * internal constructor wraps a lone error string with no citations.
 */
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.AI.OpenAPI.Models;

namespace SeltaVo.AI
{
    /// <summary>
    /// Simple result from a MediaAi search
    /// </summary>
    public class MediaAiChatResult
    {
        /// <summary>
        /// Tokenized response strings for streaming display
        /// </summary>
        public List<string> Texts { get; }

        /// <summary>
        /// Citations
        /// </summary>
        public List<MediaAiCitation> Citations { get; }

        /// <summary>
        /// Chat Id of the result
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Agent of the result
        /// </summary>
        public string Agent { get; }

        /// <summary>
        /// Conversation Id of the result
        /// </summary>
        public string ConversationId { get; }

        /// <summary>
        /// Title of the conversation
        /// </summary>
        public string ConversationTitle { get; }


        /// <summary>
        /// Error result: only the text is kept, and Id, Agent and the conversation fields are left
        /// unset.
        /// </summary>
        internal MediaAiChatResult(string errorString)
        {
            Texts = [errorString];
            Citations = [];
        }

        private MediaAiChatResult(string text, List<MediaAiCitation> citations, string id, string agent, string conversationId, string conversationTitle)
        {
            Texts = [text];
            Citations = citations;
            Id = id;
            Agent = agent;
            ConversationId = conversationId;
            ConversationTitle = conversationTitle;
        }

        /// <summary>
        /// Converts the server response to app objects
        /// </summary>
        internal static IReadOnlyList<MediaAiChatResult> ParseResponse(MobileChatResponse response)
        {
            // Each call builds its own parser, which builds its own markdown pipeline.
            var parser = new MediaAiMarkdownParser();
            var allSegments = new List<(string Text, List<MediaAiCitation> Citations)>();
            // A null Results list gives no iterations, and null or empty output texts are skipped.
            // Segments from all the remaining results are joined in result order.
            foreach (var text in response.Results?.Select(r => r.Output?.Text).Where(t => !string.IsNullOrEmpty(t)) ?? [])
            {
                allSegments.AddRange(parser.ParseSegments(text!));
            }

            // With no usable text, an empty list is returned instead of an error result.
            if (allSegments.Count == 0)
            {
                return [];
            }

            // Metadata may be null, so these values can be null. They are copied onto every result
            // built from this response.
            var messageId = response.Metadata?.Id;
            var agent = response.Metadata?.Agent;
            var conversationId = response.Metadata?.ConversationId;
            var parsed = new List<MediaAiChatResult>();
            var isFirst = true;
            foreach (var (text, citations) in allSegments)
            {
                var actualText = text;
                string? conversationTitle = null;

                // Only the first segment is checked for a title. For example, three segments give
                // a possible title on result 0 and a null title on results 1 and 2.
                if (isFirst)
                {
                    (actualText, conversationTitle) = parser.ExtractConversationTitle(actualText);
                    isFirst = false;
                }

                parsed.Add(new MediaAiChatResult(actualText, citations, messageId, agent, conversationId, conversationTitle));
            }
            return parsed;
        }

        /// <summary>
        /// Converts a stored chat message back into MediaAiChatResult(s).
        /// Display wins over Message when present.
        /// </summary>
        /// <param name="message">The stored chat message.</param>
        internal static IReadOnlyList<MediaAiChatResult> ParseChatMessage(ChatMessage message)
        {
            var parser = new MediaAiMarkdownParser();
            // Display is used when IsSomething(true) accepts it. Otherwise Message is used, and a
            // null Message becomes an empty string, matching AiChatMessage.Text.
            var sourceText = message.Display.IsSomething(true) ? message.Display! : message.Message ?? string.Empty;
            var segments = parser.ParseSegments(sourceText);

            var parsed = new List<MediaAiChatResult>();
            var isFirst = true;
            foreach (var (text, citations) in segments)
            {
                var actualText = text;
                string? conversationTitle = null;

                if (isFirst)
                {
                    (actualText, conversationTitle) = parser.ExtractConversationTitle(actualText);
                    isFirst = false;
                }

                // A stored message supplies only its Id, so the agent and conversation id stay
                // null.
                parsed.Add(new MediaAiChatResult(actualText, citations, message.Id, null, null, conversationTitle));
            }
            return parsed;
        }
    }
}
