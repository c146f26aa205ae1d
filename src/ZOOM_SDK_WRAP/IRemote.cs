/*
 * Passes native remote-control status notifications to a managed event, and gives the remote
 * controller a slot for the native meeting-service pointer it is handed.
 */
using System;

namespace ZOOM_SDK_WRAP
{
	public class  RemoteControlStatusEventArgs : EventArgs
	{
		public int status;
        public UInt64 userID;
	}
		
		public class  RemoteControlEvent4Reflection :IMeetingRemoteCtrlEvent
		{
			public event EventHandler eventHandler;
			
			public virtual void onRemoteControlStatus(ZOOMSDK.RemoteControlStatus status, UInt64 userId)
			{
                RemoteControlStatusEventArgs e = new RemoteControlStatusEventArgs();
				// The status enum is stored as its integer value, so subscribers must cast it back
				// to compare.
				e.status = (int)status;
				e.userID = userId;
				EventHandler handler = eventHandler;
				if (handler != null)
					handler(this, e);
				return;
			}
			
		}
	
	public class IRemoteController
	{
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        public IRemoteController()
        {
        }

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }
    }
}
