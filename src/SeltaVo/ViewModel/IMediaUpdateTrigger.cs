/*
 * Declares a post-change presentation refresh, a media-syncing flag and a chat history refresh.
 */
namespace SeltaVo.ViewModel
{
    public interface IMediaUpdateTrigger
    {
        void UpdatePresentationsAfterDataChange();
        bool IsMediaSyncing { get; }

        void RefreshChatHistory();
    }
}
