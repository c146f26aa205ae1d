using System;
using System.Collections.Generic;
using SeltaVo.AI;

namespace Tortenex.CrmDesktop.ViewModels.Models.AI;

/// <summary>
/// A plain copy of one conversation (ConversationViewModel.ToModel), made to be written to the
/// chat-history cache.
/// </summary>
public class ConversationModel
{
    public string ConversationId { get; set; }

    public string Title { get; set; }

    public List<ConversationMessageModel> Messages { get; set; } = new List<ConversationMessageModel>();
}

/// <summary>
/// One chat message of a conversation, as its chat item holds it.
/// </summary>
public class ConversationMessageModel
{
    public string Id { get; set; }

    public AiChatMessageRole Role { get; set; }

    public string Text { get; set; }

    public DateTimeOffset DateTimeStamp { get; set; }
}
