/*
 * Defines the asynchronous contract for an AI chat client: sending a chat message or running a
 * rule within a conversation and media tab, listing conversation summaries, paging earlier
 * messages, and deleting or titling conversations.
 */
namespace SeltaVo.AI;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface IAiAgentClient
{
    public void UpdateListOfClmPresentationIds(List<string> presIds);
    
    public Task<IReadOnlyList<MediaAiChatResult>> MediaAiChatAsync(string conversationId, string chatMessage, MediaTabName tab, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the same result type as MediaAiChatAsync but takes a rule id in place of chat text.
    /// </summary>
    public Task<IReadOnlyList<MediaAiChatResult>> MediaAiAgentRuleAsync(string conversationId, string ruleId, MediaTabName tab, CancellationToken cancellationToken = default);
    
    public Task<List<AiConversationSummary>> GetChatHistoryAsync(CancellationToken cancellationToken = default);
    
    public Task<List<AiChatMessage>> GetMessagesBeforeAsync(string conversationId, DateTimeOffset? before, CancellationToken cancellationToken = default);
    
    public Task DeleteConversationAsync(string conversationId, CancellationToken cancellationToken = default);
    
    public Task<string> GetConversationTitleAsync(
        string conversationId,
        CancellationToken cancellationToken = default
    );
}

/// <summary>
/// Unknown is member zero, so it is the default value of an unset tab.
/// </summary>
public enum MediaTabName
{
    Unknown,
    Presentations,
    MeetingMaterials,
    MyPresentations,
    Websites,
    Favorites,
    Recents,
    Training,
    AgentTab
}
