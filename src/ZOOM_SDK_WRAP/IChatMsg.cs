/*
 * Raises native chat messages as managed events. onChatMsg wraps the text in
 * ChatMsgNotifyEventArgs and invokes a snapshot of eventHandler. IChatController only keeps the
 * meeting-service pointer set through SetInternalService.
 */
using System;

namespace ZOOM_SDK_WRAP
{
    public class ChatMsgNotifyEventArgs : EventArgs
    {
        public string strMsg = null;
    }

    /// <summary>
    /// Chat messages arrive as one string and are forwarded unparsed; with no subscriber the
    /// callback just returns.
    /// </summary>
    public class MeetingChatEvent4Reflection : IMeetingChatCtrlEvent
    {
        public event EventHandler eventHandler;

        public virtual void onChatMsg(string strMsg)
        {
            // The local copy keeps the null check and the call on the same delegate even if
            // subscribers change concurrently.
            EventHandler handler = eventHandler;
            ChatMsgNotifyEventArgs e = new ChatMsgNotifyEventArgs();
            e.strMsg = strMsg;

            if (null != handler)
            {
                handler(this, e);
            }
            return;
        }
    }

    public partial class IChatController
    {
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        public IChatController()
        {
        }

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }
    }
}
