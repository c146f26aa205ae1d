/*
 * Holds one AI chat conversation as an ordered list of chat items for the UI. History loaded from
 * the server is merged in by AddMessages. A live exchange is added by AddUserMessage followed by
 * AddMediaResponse, which share the pending prompt to time-stamp the answer. Transient thinking
 * and retry rows are added and removed around requests. Citation checks and slide status updates
 * are passed on to every media answer item.
 */
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Microsoft.UI.Dispatching;
using ReactiveUI;
using MelneDor.Common.Applications.Infrastructure;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;

namespace Tortenex.CrmDesktop.ViewModels.Models.AI;

public class ConversationViewModel : ReactiveObject
{
    #region Members

    /// <summary>
    /// A new GUID string is used until an id is assigned.
    /// </summary>
    private string _conversationId = Guid.NewGuid().ToString();
    private string _title;
    private bool _isSummarizing;
    /// <summary>
    /// Static, so one instance is shared by every conversation. Its timestamp is set once, when the
    /// type is first used.
    /// </summary>
    private static readonly ThinkingChatItem _thinkingItem = new ();
    /// <summary>
    /// Tracks the single retry row, so AddRetryItem adds at most one and RemoveRetryItem knows
    /// which row to drop.
    /// </summary>
    private RetryChatItem _retryItem;
    /// <summary>
    /// Set by AddUserMessage and consumed by the next AddMediaResponse, which then clears it.
    /// </summary>
    private UserPromptItem _pendingUserMessage;

    #endregion

    #region Properties

    public string ConversationId
    {
        get => _conversationId;
        set => this.RaiseAndSetIfChangedTS(ref _conversationId, value);
    }

    public string Title
    {
        get => _title;
        set
        {
            // Line breaks become spaces so the title stays on one line. A null value stays null.
            var parsedTitle = value?.ReplaceLineEndings(" ");
            this.RaiseAndSetIfChangedTS(ref _title, parsedTitle);
        }
    }

    /// <summary>
    /// True while the server is still making the conversation's title.
    /// </summary>
    public bool IsSummarizing
    {
        get => _isSummarizing;
        set => this.RaiseAndSetIfChangedTS(ref _isSummarizing, value);
    }

    public BatchObservableCollection<AiChatItem> ChatItems { get; } = new BatchObservableCollection<AiChatItem>();

    #endregion

    #region Public Methods

    public void AddThinkingItem()
    {
        if (!ChatItems.Contains(_thinkingItem))
        {
            ChatItems.Add(_thinkingItem);
        }
    }

    public void RemoveThinkingItem()
    {
        ChatItems.Remove(_thinkingItem);
    }

    public void AddRetryItem(Action retry)
    {
        if (_retryItem != null)
        {
            return;
        }

        _retryItem = new RetryChatItem(retry);
        ChatItems.Add(_retryItem);
    }

    public void RemoveRetryItem()
    {
        if (_retryItem == null)
        {
            return;
        }

        ChatItems.Remove(_retryItem);
        _retryItem = null;
    }

    public void AddMessages(IEnumerable<SeltaVo.AI.AiChatMessage> messages)
    {
        // Ids already shown, together with ids added in this call, are skipped, so loading the
        // same history twice adds nothing new.
        var existingIds = ChatItems.Select(x => x.Id).ToHashSet();

        var itemsToAdd = new List<AiChatItem>();

        foreach (var msg in messages)
        {
            if (msg.Role == SeltaVo.AI.AiChatMessageRole.User)
            {
                var userItem = new UserPromptItem
                { Text = msg.Text };

                // Without a server id, the item keeps whatever Id UserPromptItem gets by default.
                if (!String.IsNullOrEmpty(msg.Id))
                {
                    userItem.Id = msg.Id;
                }

                if (existingIds.Contains(userItem.Id))
                {
                    continue;
                }

                if (msg.CreatedAt.HasValue)
                {
                    userItem.DateTimeStamp = msg.CreatedAt.Value;
                }

                existingIds.Add(userItem.Id);
                itemsToAdd.Add(userItem);
            }
            else
            {
                // An assistant message becomes one row per media result. For message "m1" with
                // three results, the ids are m1_0, m1_1 and m1_2, stamped CreatedAt +0, +1 and +2
                // ms so they keep their order when sorted.
                int citationOffset = 0;
                foreach (var result in msg.MediaResults)
                {
                    var mediaItem = new MediaAiResponseChatItem(result);

                    if (!String.IsNullOrEmpty(msg.Id))
                    {
                        mediaItem.Id = $"{msg.Id}_{citationOffset}";
                    }

                    if (existingIds.Contains(mediaItem.Id))
                    {
                        // The offset also advances for skipped results, so the later results keep
                        // their index-based ids.
                        citationOffset++;
                        continue;
                    }

                    if (msg.CreatedAt.HasValue)
                    {
                        mediaItem.DateTimeStamp = msg.CreatedAt.Value.AddMilliseconds(citationOffset);
                    }

                    existingIds.Add(mediaItem.Id);
                    itemsToAdd.Add(mediaItem);
                    citationOffset++;
                }
            }
        }

        if (itemsToAdd.Count == 0)
        {
            return;
        }

        // The batch is sorted by timestamp and inserted at the front, ahead of all existing items,
        // which keeps the loaded history above live messages.
        itemsToAdd.Sort((a, b) => a.DateTimeStamp.CompareTo(b.DateTimeStamp));
        ChatItems.InsertRange(0, itemsToAdd);
    }

    public void AddUserMessage(string text)
    {
        // The prompt is stamped one second before now. AddMediaResponse uses that stamp as the
        // base for the answer rows.
        var item = new UserPromptItem { Text = text, DateTimeStamp = DateTimeOffset.UtcNow.AddSeconds(-1) };
        _pendingUserMessage = item;
        ChatItems.Add(item);
    }

    public void AddMediaResponse(IReadOnlyList<SeltaVo.AI.MediaAiChatResult> results)
    {
        var existingIds = ChatItems.Select(x => x.Id).ToHashSet();

        // With no pending prompt, the answer rows are stamped from the current time instead.
        var baseTime = DateTimeOffset.UtcNow;
        if (_pendingUserMessage != null)
        {
            baseTime = _pendingUserMessage.DateTimeStamp;
            _pendingUserMessage = null;
        }

        var newChatItems = new List<AiChatItem>();

        for (int i = 0; i < results.Count; i++)
        {
            var item = new MediaAiResponseChatItem(results[i]);
            if (!String.IsNullOrEmpty(results[i].Id))
            {
                // The id is the result id plus its index in the list, e.g. r9_0 and r9_1. Results
                // are appended in order at the end, without sorting.
                item.Id = $"{results[i].Id}_{i}";
            }

            if (existingIds.Contains(item.Id))
            {
                continue;
            }

            item.DateTimeStamp = baseTime.AddMilliseconds(i);
            existingIds.Add(item.Id);
            newChatItems.Add(item);
        }

        foreach (var chatItem in newChatItems)
        {
            ChatItems.Add(chatItem);
        }
    }

    public void ValidateCitations()
    {
        foreach (var item in ChatItems.OfType<MediaAiResponseChatItem>())
        {
            item.ValidateCitations();
        }
    }

    public void UpdateCitationInfo()
    {
        foreach (var item in ChatItems.OfType<MediaAiResponseChatItem>())
        {
            item.UpdateCitationsInfo();
        }
    }

    /// <summary>
    /// A plain copy of the conversation: its id, title and the user prompts and media answers it
    /// holds. The thinking and retry items are only shown on screen and are left out.
    /// </summary>
    public ConversationModel ToModel()
    {
        return new ConversationModel
        {
            ConversationId = ConversationId,
            Title = Title,
            Messages = ChatItems.Where(x => x is UserPromptItem || x is MediaAiResponseChatItem)
                                .Select(x => new ConversationMessageModel
                                {
                                    Id = x.Id,
                                    Role = x is UserPromptItem ? SeltaVo.AI.AiChatMessageRole.User : SeltaVo.AI.AiChatMessageRole.Assistant,
                                    Text = x.Text,
                                    DateTimeStamp = x.DateTimeStamp
                                })
                                .ToList()
        };
    }

    /// <summary>
    /// The loop is handed to DispatcherHelper.CheckBeginInvokeOnUi with low dispatcher priority
    /// rather than run directly on the calling thread.
    /// </summary>
    public void UpdateSlideStatus(string presId, PresentationStatus presentationStatus, bool? isDownloading = null)
    {
        DispatcherHelper.CheckBeginInvokeOnUi(() =>
        {
            foreach (var item in ChatItems.OfType<MediaAiResponseChatItem>())
            {
                item.UpdateSlideStatus(presId, presentationStatus, isDownloading);
            }
        },
        priority: DispatcherQueuePriority.Low);
    }

    #endregion
}
