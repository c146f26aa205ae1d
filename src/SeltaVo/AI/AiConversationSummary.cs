using SeltaVo.AI.OpenAPI.Models;

namespace SeltaVo.AI;

/// <summary>
/// A lightweight summary of an AI conversation, used for history.
/// </summary>
public class AiConversationSummary
{
    /// <summary>
    /// The unique ID of the conversation.
    /// </summary>
    public string? Id { get; }
    /// <summary>
    /// The title of the conversation.
    /// </summary>
    public string? Title { get; }
    /// <summary>
    /// The time the last message was sent in this conversation, if known.
    /// </summary>
    public DateTimeOffset? LastMessageAt { get; }

    /// <summary>
    /// Copies the server summary field by field; null fields stay null.
    /// </summary>
    internal AiConversationSummary(ConversationSummary summary)
    {
        Id = summary.Id;
        Title = summary.Title;
        LastMessageAt = summary.LastMessageAt;
    }
}
