/*
 * Converts native participant notifications into one managed event: users joining or leaving, a
 * host change, a hand raised or lowered, and a renamed user. The args type tells which
 * notification fired, and join and leave share one args type that only its flag tells apart. The
 * controller only records the native meeting-service pointer it is given.
 */
using System;
using System.Runtime.InteropServices;

namespace ZOOM_SDK_WRAP
{
    public class UserNotifyEventArgs : EventArgs
    {
        public bool bJoin;
        /// <summary>
        /// Passed through as the native side supplied it; nothing here splits or parses the list.
        /// </summary>
        public string strUserList;
    }

    public class HostChangedEventArgs : EventArgs
    {
        public UInt64 userID;
    }

    public class LowOrRaiseHandStatusChangedArgs : EventArgs
    {
        public bool bLow;
        public UInt64 userID;
    }

    public class UserNameCHangedEventArgs : EventArgs
    {
        public UInt64 userID;
        public string userName;
    }

    public class MeetingParticipantsEvent4Reflection : IMeetingParticipantsCtrlEvent
    {
        public event EventHandler eventHandler;

        public virtual void onUserJoin(string strUserList)
        {
            UserNotifyEventArgs e = new UserNotifyEventArgs();
            // onUserLeft uses the same args type, so this flag is a subscriber's only way to tell
            // a join from a leave.
            e.bJoin = true;
            e.strUserList = strUserList;
            EventHandler handler = eventHandler;
            
            if (null != handler)
            {
                handler(this, e);
            }
            return;
        }

        public virtual void onUserLeft(string strUserList)
        {
            UserNotifyEventArgs e = new UserNotifyEventArgs();
            e.bJoin = false;
            e.strUserList = strUserList;
            EventHandler handler = eventHandler;
            if (null != handler)
            {
                handler(this, e);
            }
            return;
        }

        public virtual void onHostChangeNotification(UInt64 userID)
        {
            EventHandler handler = eventHandler;
            HostChangedEventArgs e = new HostChangedEventArgs();
            e.userID = userID;
            if (null != handler)
            {
                handler(this, e);
            }

            return;
        }

        /// <summary>
        /// bLow is marshaled as a one-byte boolean rather than the four-byte default.
        /// </summary>
        public virtual void onLowOrRaiseHandStatusChanged([MarshalAs(UnmanagedType.U1)] bool bLow, UInt64 userID)
        {
            LowOrRaiseHandStatusChangedArgs e = new LowOrRaiseHandStatusChangedArgs();
            e.bLow = bLow;
            e.userID = userID;

            EventHandler handler = eventHandler;

            if (null != handler)
            {
                handler(this, e);
            }

            return;
        }

        unsafe public virtual void onUserNameChanged(uint userId, char * userName)
        {
            UserNameCHangedEventArgs e = new UserNameCHangedEventArgs();
            // The 32-bit id widens without loss into the 64-bit field.
            e.userID = userId;
            // Copies the characters up to the first null character into a managed string, so the
            // event args do not depend on the native buffer after this call.
            e.userName = new string(userName);

            EventHandler handler = eventHandler;

            if (null != handler)
            {
                handler(this, e);
            }

            return;
        }
    }

    public partial class IParticipantsController
    {
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        unsafe private ZOOMSDK.FixedIListPtrAdapter<ZOOMSDK.IUserInfo> * m_participantsList;

        public IParticipantsController()
        {
        }
        
        /// <summary>
        /// Stores the pointer without taking ownership; it stays null until this is called.
        /// </summary>
        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }
    }
}
