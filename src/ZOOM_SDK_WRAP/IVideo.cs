/*
 * Forwards three native video notifications to one managed event: a user's video status, a
 * spotlight change for one user, and a new list of spotlighted users. The args type tells a
 * subscriber which one fired. The controller only records the native meeting-service pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace ZOOM_SDK_WRAP
{
	public class  VideoStatusNotifyEventArgs : EventArgs
	{
		public int status;
		public UInt64 userID;
	}
		
		public class  SpotlightVideoChangedEventArgs : EventArgs
		{
			public bool bSpotlight;
			public UInt64 userID;
			
		}
		
	public class  SpotlightUserlistChangedEventArgs : EventArgs
		{
			/// <summary>
			/// Kept as the single string the native side sends; nothing here splits it into ids.
			/// </summary>
			public string lstSpotlightedUserList;
			
		}
	public class  MeetingVideoEvent4Reflection : IMeetingVideoCtrlEvent
	{
		public event EventHandler eventHandler;
		
		public virtual void onUserVideoStatusChange(UInt64 userID, VideoStatus status)
		{
			// Taking a local copy of the delegate before the null check keeps a concurrent
			// unsubscribe from nulling it between the check and the call.
			EventHandler handler = eventHandler;
            VideoStatusNotifyEventArgs e = new VideoStatusNotifyEventArgs();
			// The enum is flattened to int; cast it back to VideoStatus to compare.
			e.status = (int)status;
			e.userID = userID;

			if(null != handler)
			{

				handler(this, e);
			}

			return;
		}

		public virtual void onSpotlightVideoChangeNotification([MarshalAs(UnmanagedType.U1)] bool bSpotlight, UInt64 userID)
		{
		    EventHandler handler = eventHandler;
		    SpotlightVideoChangedEventArgs e = new SpotlightVideoChangedEventArgs();
			e.bSpotlight = bSpotlight;
			e.userID = userID;

			if(null != handler)
			{
				handler(this, e);
			}
            return;
		}

		public virtual void onSpotlightedUserListChangeNotification(string lstSpotlightedUserID)
		{
		    EventHandler handler = eventHandler;
		    SpotlightUserlistChangedEventArgs e = new SpotlightUserlistChangedEventArgs();
			e.lstSpotlightedUserList = lstSpotlightedUserID;

			if(null != handler)
			{
				handler(this, e);
			}
			return;
		}
		
	}

	public partial class IVideoController
	{
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;
        public IVideoController()
        {
        }

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }
    }
}
