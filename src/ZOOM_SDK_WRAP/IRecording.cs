/*
 * Forwards two native recording notifications to one managed event: a status change and a change
 * in recording privilege. The args type tells a subscriber which one fired. The controller only
 * keeps the native meeting-service pointer it is handed.
 */
using System;
using System.Runtime.InteropServices;


namespace ZOOM_SDK_WRAP
{
    public class RecordingStatusNotifyEventArgs : EventArgs
    {
        public int status;
    }

    public class RecordPrivledgeChangedEventArgs : EventArgs
    {
        public bool bCanRec;
    }

    public class MeetingRecordingEvent4Reflection : IMeetingRecordingCtrlEvent
    {
        public event EventHandler eventHandler;

        public virtual void onRecordingStatusChange(RecordingStatus status)
        {
            EventHandler handler = eventHandler;
            RecordingStatusNotifyEventArgs e = new RecordingStatusNotifyEventArgs();
            // The enum is flattened to its underlying integer, so subscribers must compare against
            // (int)RecordingStatus values or cast it back.
            e.status = (int)status;

            if (null != handler)
            {
                handler(this, e);
            }
            return;
        }

        public virtual void onRecordPrivilegeChanged([MarshalAs(UnmanagedType.U1)] bool bCanRec)
        {
            EventHandler handler = eventHandler;
            RecordPrivledgeChangedEventArgs e = new RecordPrivledgeChangedEventArgs();
            e.bCanRec = bCanRec;

            if (null != handler)
            {
                handler(this, e);
            }
            return;
        }
    }

    public class IRecordingController
    {
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        public IRecordingController()
        {
        }

        /// <summary>
        /// Replaces any earlier pointer; nothing here checks it for null or frees the old one.
        /// </summary>
        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }
    }
}
