/*
 * Records and queries viewed sub-presentations and key messages by id, with a history reset.
 */
namespace ClmPlayer.Utils;

public interface ICallKeyMessageTracker
{
    bool IsSubPresViewed(string presId);
    void MarkSubPresAsViewed(string presId);
    bool IsKeyMsgViewed(string keyMsgId);
    void MarkKeyMsgAsViewed(string keyMsgId);
    void ClearHistory();
}
