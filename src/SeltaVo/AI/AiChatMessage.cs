using SeltaVo.AI.OpenAPI.Models;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.AI;

/// <summary>
/// A message that appears in a AI conversation
/// </summary>
public class AiChatMessage
{
    /// <summary>
    /// The unique Id of this message
    /// </summary>
    public string? Id { get; }
    /// <summary>
    /// The text of this message
    /// </summary>
    public string? Message { get; }
    /// <summary>
    /// The display text, if different from Message.
    /// </summary>
    public string? Display { get; }
    /// <summary>
    /// The time the message was created.
    /// </summary>
    public DateTimeOffset? CreatedAt { get; }
    /// <summary>
    /// The author of this message
    /// </summary>
    public AiChatMessageRole Role { get; }
    /// <summary>
    /// Parsed results from this message.
    /// </summary>
    public IReadOnlyList<MediaAiChatResult> MediaResults { get; }
    /// <summary>
    /// The text that should be shown in the UI for this message. Display takes
    /// precedence over Message.
    /// </summary>
    public string? Text => Display.IsSomething(true) ? Display : Message;

    /// <summary>
    /// Copies the stored fields and parses the message into display results once, at construction.
    /// </summary>
    internal AiChatMessage(ChatMessage message)
    {
        Id = message.Id;
        Message = message.Message;
        Display = message.Display;
        CreatedAt = message.CreatedAt;
        // Any role value not listed, including an unset one, is treated as User.
        Role = message.Role switch
        {
            ChatMessage_role.USER => AiChatMessageRole.User,
            ChatMessage_role.ASSISTANT => AiChatMessageRole.Assistant,
            ChatMessage_role.SYSTEM => AiChatMessageRole.System,
            ChatMessage_role.TOOL => AiChatMessageRole.Tool,
            _ => AiChatMessageRole.User
        };
        MediaResults = MediaAiChatResult.ParseChatMessage(message);
    }
}
