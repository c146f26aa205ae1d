/*
 * Forwards native lock-share status changes to a managed event and defines the args types for
 * sharing notifications. The sharing controller receives the native meeting-service pointer either
 * through its constructor or through SetInternalService, which overwrites it.
 */
using System;
using System.Runtime.InteropServices;

namespace ZOOM_SDK_WRAP
{
	public class  SharingStatusNotifyEventArgs : EventArgs
	{
		public int status;
		public UInt64 userID;
	}
		
	public class  LockShareStatusChangedArgs : EventArgs
	{
		public  bool status;
	}

    unsafe public class ShareContentNotificationArgs : EventArgs
    {
        /// <summary>
        /// Raw native window handle; the args class is marked unsafe so that it can hold this
        /// pointer field.
        /// </summary>
        public HWND__* hwndSharedApp;
        public string monitorID;
        public ZOOMSDK.ShareType shareType;
    }

    public class  MeetingShareEvent4Reflection : IMeetingShareCtrlEvent
		{
			public event EventHandler eventHandler;
			
			public virtual void onLockShareStatusChanged([MarshalAs(UnmanagedType.U1)] bool status)
			{
				EventHandler handler = eventHandler;
                LockShareStatusChangedArgs e = new LockShareStatusChangedArgs();
                e.status = status;

                if (null != handler)
				{
					handler(this, e);
				}
				return;
			}
		}

    

    public partial class ISharingController
    {
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        unsafe public ISharingController(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }

        /// <summary>
        /// Leaves the pointer null until SetInternalService is called.
        /// </summary>
        public ISharingController()
        {
        }

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }
    }
}
