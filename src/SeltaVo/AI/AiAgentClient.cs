using CommonServiceLocator;
using Markdig;
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Kiota.Http.HttpClientLibrary;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.AI.OpenAPI.Api.V1.Ai.Item.ChatHistory.Item.Messages;
using SeltaVo.AI.OpenAPI.Models;
using SeltaVo.Service;
using SeltaVo.Sync;

namespace SeltaVo.AI;

/// <summary>
/// Wrapper client for the AI agent service
/// </summary>
public class AiAgentClient : IAiAgentClient
{
    /// <summary>
    /// Authenticated client for the OpenAPI service
    /// </summary>
    private OpenAPI.OpenAPIClient _client;

    /// <summary>
    /// Request adapter for the OpenAPI service
    /// </summary>
    private HttpClientRequestAdapter _requestAdapter;

    /// <summary>
    /// Wrapper client for the AutoSync WebAPI
    /// </summary>
    private IAutoSyncDownloadWebApiClient _autoSyncClient;

    /// <summary>
    /// Wrapper client for the logger
    /// </summary>
    private ILogWrapper _logger;

    /// <summary>
    /// List of pres ids on the CLM detail page
    /// </summary>
    private List<string> _presIds = new List<string>();

    /// <summary>
    /// A UTC timestamp updated in UpdateListOfClmPresentationIds and sent as X-Content-Last-Modified on every chat request
    /// </summary>
    private string _clmModifiedTime;

    /// <summary>
    /// Constructor for the AiAgentClient
    /// </summary>
    public AiAgentClient()
    {
        var authProvider = new VaultAuthenticationProvider();
        _requestAdapter = new HttpClientRequestAdapter(authProvider);
        _client = new OpenAPI.OpenAPIClient(_requestAdapter);
        _autoSyncClient = ServiceLocator.Current.GetInstance<IAutoSyncDownloadWebApiClient>();
        _logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
    }

    /// <summary>
    /// Store an updated list of presentation ids currently rendered on the CLM detail page for use by the
    /// backend retrieval tool. Records a UTC timestamp to send as X-Content-Last-Modified on every chat request.
    /// </summary>
    /// <param name="presIds">The latest list of presentation ids for this CLM document set</param>
    public void UpdateListOfClmPresentationIds(List<string> presIds)
    {
        // Stores a copy of the list, so later changes to the caller's list do not change what is
        // reported to the server.
        _presIds = new List<string>(presIds);
        // The "R" format gives a value like "Tue, 03 Jun 2025 14:05:09 GMT", which is suitable as
        // an HTTP date header.
        _clmModifiedTime = DateTime.UtcNow.ToString("R"); // RFC 1123 GMT
    }

    /// <summary>
    /// Signals the backend to inject a site description for the given tab into the AI system prompt.
    /// </summary>
    /// <param name="tab">The current media tab</param>
    /// <returns>View name list containing the tab's site URL, or null if the tab has no injected site</returns>
    private static List<string>? GetUrlForTab(MediaTabName tab)
    {
        string? url = tab switch
        {
            MediaTabName.Presentations     => "com.tortenex.vaultcrm://media/clm_presentation__v/presentations",
            MediaTabName.MeetingMaterials  => "com.tortenex.vaultcrm://media/clm_presentation__v/meeting-materials",
            MediaTabName.MyPresentations   => "com.tortenex.vaultcrm://media/clm_presentation__v/my-presentations",
            MediaTabName.Websites          => "com.tortenex.vaultcrm://media/clm_presentation__v/websites",
            MediaTabName.Favorites         => "com.tortenex.vaultcrm://media/clm_presentation__v/favorites",
            MediaTabName.Recents           => "com.tortenex.vaultcrm://media/clm_presentation__v/recents",
            MediaTabName.Training          => "com.tortenex.vaultcrm://media/clm_presentation__v/training",
            MediaTabName.AgentTab          => "com.tortenex.vaultcrm://media/clm_presentation__v/media-agent",
            _ => null
        };
        // Tabs with no mapped site return null rather than an empty list, which leaves
        // CurrentViews unset on the request.
        return url != null ? [url] : null;
    }

    /// <summary>
    /// Send message to AI agent service used in CLM media mode and return parsed response text.
    /// Handles client-side tool calls by sending results back before returning the final response.
    /// </summary>
    /// <param name="conversationId">Id for the entire conversation</param>
    /// <param name="chatMessage">Message to send</param>
    /// <param name="tab">The current media tab at the time the message is sent, determines system prompt site context</param>
    /// <param name="cancellationToken">Token to cancel Ai loading upon exiting CLM screen</param>
    /// <returns>Serialized array of MediaAiChatResult, each representing a chatbot sub-turn (text and/or a presentation suggestion to open)</returns>
    public async Task<IReadOnlyList<MediaAiChatResult>> MediaAiChatAsync(string? conversationId, string? chatMessage, MediaTabName tab, CancellationToken cancellationToken = default)
    {
        // Makes sure X-Content-Last-Modified always has a value even if
        // UpdateListOfClmPresentationIds has not run yet. Any later call to that method replaces
        // the value.
        if (_clmModifiedTime.IsNothing()) // just save in case
        {
            _clmModifiedTime = DateTime.UtcNow.ToString("R");
        }

        var _sessionManager = ServiceLocator.Current.GetInstance<SessionContextProvider>();
        // The base address is read from the current session on every call, since the adapter is
        // built once in the constructor before the session address is known here.
        _requestAdapter.BaseUrl = _sessionManager.AuthContext.RestApiParams.BaseApiAddress;

        // Each request gets a fresh Guid as its Id, while ConversationId ties the turns together.
        // A null conversationId is passed through as it is.
        var request = new MobileChatRequest
        {
            Id = Guid.NewGuid().ToString(),
            ConversationId = conversationId,
            Message = chatMessage,
            CurrentViews = GetUrlForTab(tab),
            ClientPlatform = AbstractChatRequest_client_platform.WINDOWS,
        };

        return await SendMediaChatRequest(request, cancellationToken);
    }

    /// <summary>
    /// Send predefined action to AI agent service used in CLM media mode and return parsed response text.
    /// </summary>
    /// <param name="conversationId">Id for the entire conversation</param>
    /// <param name="ruleId">Id for the agent rule used to generate response</param>
    /// <param name="tab">The current media tab at the time the message is sent, determines system prompt site context</param>
    /// <param name="cancellationToken">Token to cancel Ai loading upon exiting CLM screen</param>
    /// <returns>Serialized array of MediaAiChatResult, each representing a chatbot sub-turn (text and/or a presentation suggestion to open)</returns>
    public async Task<IReadOnlyList<MediaAiChatResult>> MediaAiAgentRuleAsync(string conversationId, string ruleId, MediaTabName tab, CancellationToken cancellationToken = default)
    {
        if (_clmModifiedTime.IsNothing()) // just save in case
        {
            _clmModifiedTime = DateTime.UtcNow.ToString("R");
        }

        var _sessionManager = ServiceLocator.Current.GetInstance<SessionContextProvider>();
        _requestAdapter.BaseUrl = _sessionManager.AuthContext.RestApiParams.BaseApiAddress;

        // Message is left null and AgentRule is set so the server runs the predefined media agent
        // action instead of answering free text.
        var request = new MobileChatRequest
        {
            Id = Guid.NewGuid().ToString(),
            ConversationId = conversationId,
            CurrentViews = GetUrlForTab(tab),
            Message = null,
            ClientPlatform = AbstractChatRequest_client_platform.WINDOWS,
            AgentRule = new AgentRuleDefinition
            {
                Id = ruleId,
                AgentRuleType = AgentRuleDefinition_agent_rule_type.Media_agent_action__v
            }
        };

        return await SendMediaChatRequest(request, cancellationToken);
    }

    /// <summary>
    /// Shared response handling for media AI chat — handles tool calls and error cases
    /// </summary>
    /// <param name="request">The chat request to send</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Parsed chod response</returns>
    private async Task<IReadOnlyList<MediaAiChatResult>> SendMediaChatRequest(MobileChatRequest request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await SendChatAsync(request, cancellationToken);

            if (response == null)
            {
                return new[] { new MediaAiChatResult(Localization.CrmAIMessageManager.IssueOccurredMessage) };
            }

            // Flattens the tool calls from every result into one list, and a result with no output
            // or no tool calls adds nothing. If Results is null, toolCalls is null, and the code
            // falls through to the plain parse path below.
            var toolCalls = response.Results
                ?.SelectMany(r => r.Output?.ToolCalls ?? Enumerable.Empty<MobileToolCall>())
                .ToList();

            // No client actions to handle, return immediately
            if (toolCalls == null || toolCalls.Count == 0)
            {
                return MediaAiChatResult.ParseResponse(response);
            }

            var toolResponses = new List<MobileToolResponse>();

            foreach (var call in toolCalls)
            {
                // Only the "get_available_content" tool is answered here, and any other tool name
                // is skipped without a reply. When several such calls arrive, each one gets its
                // own response carrying its own call Id.
                if (call.Name == "get_available_content")
                {
                    // Sends the presentation ids last stored by UpdateListOfClmPresentationIds as
                    // a JSON array of strings. If no list was ever stored, this sends an empty
                    // array instead of failing.
                    UntypedNode content = new UntypedArray(_presIds.Select(id => (UntypedNode)new UntypedString(id)));

                    toolResponses.Add(new MobileToolResponse
                    {
                        Id = call.Id,
                        ToolName = call.Name,
                        Content = content
                    });
                }
            }

            // Type to handle not implemented
            if (toolResponses.Count == 0)
            {
                // Tool calls arrived but none of them was answered, so the first response is
                // parsed as it stands and no tool-result request is sent.
                return MediaAiChatResult.ParseResponse(response);
            }

            // The conversation id comes from the response metadata, not from the caller's
            // argument. A new conversation started with a null id therefore still continues in the
            // conversation the server created.
            var toolResultRequest = new MobileToolResultRequest
            {
                ConversationId = response.Metadata?.ConversationId,
                ToolResponses = toolResponses,
            };

            // Only one round of tool results is sent. If the continued response asks for more
            // tools, those calls are left to ParseResponse and are not answered.
            var continuedResponse = await SendToolResponseAsync(toolResultRequest, cancellationToken);

            if (continuedResponse == null)
            {
                return new[] { new MediaAiChatResult(Localization.CrmAIMessageManager.IssueOccurredMessage) };
            }

            return MediaAiChatResult.ParseResponse(continuedResponse);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _logger.Info("Chat request cancelled");
        }
        catch (IrregularFinishErrorResponse ex)
        {
            _logger.Error($"AI generation interrupted: {ex.Message} (finish_reason: {ex.FinishReason})");
        }
        catch (Microsoft.Kiota.Abstractions.ApiException ex)
        {
            _logger.Error($"Chat request failed with status {ex.ResponseStatusCode}");
        }

        // Every handled failure ends here, so the caller always gets a single-item list holding
        // the localized issue message and never an exception for these cases.
        return new[] { new MediaAiChatResult(Localization.CrmAIMessageManager.IssueOccurredMessage) };
    }

    /// <summary>
    /// Send a tool result back to the backend to continue generation after executing a client-side action
    /// </summary>
    /// <param name="request">The tool result request to send</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Response from the backend after executing the tool results</returns>
    private async Task<MobileChatResponse?> SendToolResponseAsync(MobileToolResultRequest request, CancellationToken cancellationToken)
    {
        // The device id comes from the sync client's cache or database; it is registered with the
        // server only when none is stored yet, and stored once registered.
        var deviceId = await _autoSyncClient.GetDeviceIDAsync(writeToDB: true, retryOnFailure: true, forceRefresh: false, cancelToken: cancellationToken);
        bool isDocModel = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
        return await _client.Api.V1.Ai.ToolResult.PostAsync(request, config =>
        {
            // These headers match the ones in SendChatAsync, so the tool-result call is sent with
            // the same document-model flag, content timestamp and device id as the chat it
            // continues.
            config.Headers.Add("X-Vault-Document-Model", isDocModel ? "true" : "false");
            config.Headers.Add("X-Content-Last-Modified", _clmModifiedTime);
            config.Headers.Add("X-Device-ID", deviceId);
        }, cancellationToken);
    }

    /// <summary>
    /// Send chat message to Ai service and do not process client tool calls
    /// </summary>
    /// <param name="request">The chat request to send</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Response from the backend or client action request</returns>
    private async Task<MobileChatResponse?> SendChatAsync(MobileChatRequest request, CancellationToken cancellationToken)
    {
        var deviceId = await _autoSyncClient.GetDeviceIDAsync(writeToDB: true, retryOnFailure: true, forceRefresh: false, cancelToken: cancellationToken);
        bool isDocModel = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
        var response = await _client.Api.V2.Ai.Chat.PostAsync(request, config =>
        {
            config.Headers.Add("X-Vault-Document-Model", isDocModel ? "true" : "false");
            config.Headers.Add("X-Content-Last-Modified", _clmModifiedTime);
            config.Headers.Add("X-Device-ID", deviceId);
        }, cancellationToken);
        return response;
    }

    /// <summary>
    /// Get user chat history
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of conversation summaries</returns>
    public async Task<List<AiConversationSummary>> GetChatHistoryAsync(CancellationToken cancellationToken = default)
    {
        var _sessionManager = ServiceLocator.Current.GetInstance<SessionContextProvider>();
        _requestAdapter.BaseUrl = _sessionManager.AuthContext.RestApiParams.BaseApiAddress;
        try
        {
            var docType = GetDocType();
            // An empty or missing conversation list becomes an empty list, while an API error
            // returns null, so callers must handle both.
            var response = await _client.Api.V1.Ai[docType.ToString()].ChatHistory.GetAsync(cancellationToken: cancellationToken);
            return response?.Conversations?.Select(c => new AiConversationSummary(c)).ToList() ?? new List<AiConversationSummary>();
        }
        catch (Microsoft.Kiota.Abstractions.ApiException e)
        {
            _logger.Error($"Chat history request failed with status {e.ResponseStatusCode}");
            return null;
        }
    }

    /// <summary>
    /// Get messages for specific conversation
    /// </summary>
    /// <param name="conversationId">The conversation to retrieve messages from</param>
    /// <param name="before">The earliest loaded message timestamp; returns the previous 20 messages. Pass null for the most recent page.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Paginated list of messages</returns>
    public async Task<List<AiChatMessage>> GetMessagesBeforeAsync(string conversationId, DateTimeOffset? before, CancellationToken cancellationToken = default)
    {
        var _sessionManager = ServiceLocator.Current.GetInstance<SessionContextProvider>();
        _requestAdapter.BaseUrl = _sessionManager.AuthContext.RestApiParams.BaseApiAddress;
        try
        {
            var docType = GetDocType();
            // Pages of 20 come back older than before. For example, passing the timestamp of the
            // oldest message shown loads the 20 messages just before it.
            var response = await _client.Api.V1.Ai[docType.ToString()].ChatHistory[conversationId].Messages.GetAsync(
                config =>
                {
                    config.QueryParameters.Before = before;
                    config.QueryParameters.Limit = 20;
                }, cancellationToken);
            return response?.Messages?.Select(m => new AiChatMessage(m)).ToList() ?? new List<AiChatMessage>();
        }
        catch (Microsoft.Kiota.Abstractions.ApiException e)
        {
            _logger.Error($"Messages request failed with status {e.ResponseStatusCode}");
            return null;
        }
    }

    /// <summary>
    /// Delete a conversation from user history
    /// </summary>
    /// <param name="conversationId">The conversation to delete</param>
    /// <param name="cancellationToken">Cancellation token</param>
    public async Task DeleteConversationAsync(string conversationId, CancellationToken cancellationToken = default)
    {
        var _sessionManager = ServiceLocator.Current.GetInstance<SessionContextProvider>();
        _requestAdapter.BaseUrl = _sessionManager.AuthContext.RestApiParams.BaseApiAddress;
        try
        {
            var docType = GetDocType();
            // Deletion goes through POST on the conversation resource. Failures are only logged,
            // so the caller cannot tell whether the delete succeeded.
            await _client.Api.V1.Ai[docType.ToString()].ChatHistory[conversationId].PostAsync(cancellationToken: cancellationToken);
        }
        catch (Microsoft.Kiota.Abstractions.ApiException e)
        {
            _logger.Error($"Delete conversation request failed with status {e.ResponseStatusCode}");
        }
    }

    /// <summary>
    /// Get user chat history title on its own
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Title of conversation</returns>
    public async Task<string?> GetConversationTitleAsync(string conversationId, CancellationToken cancellationToken = default)
    {
        var _sessionManager = ServiceLocator.Current.GetInstance<SessionContextProvider>();
        _requestAdapter.BaseUrl = _sessionManager.AuthContext.RestApiParams.BaseApiAddress;
        try
        {
            var docType = GetDocType();
            // Fetches the whole history and looks up the title by id. An unknown id, a missing
            // title or an API error all return null.
            var response = await _client.Api.V1.Ai[docType.ToString()].ChatHistory.GetAsync(cancellationToken: cancellationToken);
            return response?.Conversations?.FirstOrDefault(c => c.Id == conversationId)?.Title;
        }
        catch (Microsoft.Kiota.Abstractions.ApiException e)
        {
            _logger.Error($"Get conversation title request failed with status {e.ResponseStatusCode}");
            return null;
        }
    }

    private ClmDocType GetDocType()
    {
        bool isDocModel = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
        // The document-model setting picks the path segment used for every history call, so
        // history listing and lookups follow the current configuration.
        return isDocModel ? ClmDocType.CLM_DOC_CONTENT : ClmDocType.CLM_CONTENT;
    }
}
