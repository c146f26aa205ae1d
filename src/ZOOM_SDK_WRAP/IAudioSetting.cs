/*
 * Turns the two native audio callbacks into managed events. Each call wraps its string argument in
 * a new EventArgs object and raises it to whatever handlers are subscribed at that moment.
 * IAudioController only stores the native meeting-service pointer passed to SetInternalService.
 */
using System;


namespace ZOOM_SDK_WRAP
{
    public class AudioStatusNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the status list string exactly as the callback received it, unparsed.
        /// </summary>
        public string strAudioStatusList;
    }

    public class UserActiveAudioChangeEventArgs : EventArgs
    {
        public string strUserList = null;
    }

    /// <summary>
    /// Both audio callbacks share one eventHandler, so subscribers tell them apart by the runtime
    /// type of the EventArgs.
    /// </summary>
    public class MeetingAudioEvent4Reflection : IMeetingAudioCtrlEvent
    {
        public event EventHandler eventHandler;

        public virtual void onUserAudioStatusChange(string strAudioStatusList)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            EventHandler handler = eventHandler;
            AudioStatusNotifyEventArgs e = new AudioStatusNotifyEventArgs();
            e.strAudioStatusList = strAudioStatusList;

            if (null != handler)
            {
                handler(this, e);
            }
            return;
        }

        public virtual void onUserActiveAudioChange(string strUserList)
        {
            EventHandler handler = eventHandler;
            UserActiveAudioChangeEventArgs e = new UserActiveAudioChangeEventArgs();
            e.strUserList = strUserList;
            if (null != handler)
            {
                handler(this, e);
            }
            return;
        }
    }

    public partial class IAudioController
    {
        /// <summary>
        /// Null until SetInternalService is called, because the constructor leaves it unset.
        /// </summary>
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        public IAudioController()
        {
        }

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            // Replaces any earlier pointer without a null check, so passing null clears it.
            m_pInternalMeetingService = pMeeting;
        }
    }
}
