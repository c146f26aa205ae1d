using System.Collections.Generic;

namespace ClmPlayer.Utils;

/// <summary>
/// What has been viewed during the current call (one instance for the app): the sub-presentations and key messages
/// marked viewed, by id, until ClearHistory starts a new call.
/// </summary>
public class CallKeyMessageTracker : ICallKeyMessageTracker
{
    private readonly HashSet<string> _viewedSubPresentations = new();
    private readonly HashSet<string> _viewedKeyMessages = new();
    private readonly object _lock = new();

    public bool IsSubPresViewed(string presId)
    {
        if (presId == null)
        {
            return false;
        }

        lock (_lock)
        {
            return _viewedSubPresentations.Contains(presId);
        }
    }

    public void MarkSubPresAsViewed(string presId)
    {
        if (presId == null)
        {
            return;
        }

        lock (_lock)
        {
            _viewedSubPresentations.Add(presId);
        }
    }

    public bool IsKeyMsgViewed(string keyMsgId)
    {
        if (keyMsgId == null)
        {
            return false;
        }

        lock (_lock)
        {
            return _viewedKeyMessages.Contains(keyMsgId);
        }
    }

    public void MarkKeyMsgAsViewed(string keyMsgId)
    {
        if (keyMsgId == null)
        {
            return;
        }

        lock (_lock)
        {
            _viewedKeyMessages.Add(keyMsgId);
        }
    }

    public void ClearHistory()
    {
        lock (_lock)
        {
            _viewedSubPresentations.Clear();
            _viewedKeyMessages.Clear();
        }
    }
}
