/*
 * Forwards four native toolbar button callbacks as managed events. Each callback snapshots
 * eventHandler, creates a new empty args object of a button-specific type, and invokes the
 * snapshot if any handler is subscribed. IUiController only stores the native meeting-service
 * pointer passed to SetInternalService.
 */
using System;

namespace ZOOM_SDK_WRAP
{
	/// <summary>
	/// Empty args types: the button identity is carried only by the runtime type.
	/// </summary>
	public class  InviteBtnClickedEventArgs : EventArgs
	{
	}
	public class  StartShareBtnClickedEventArgs : EventArgs
	{
	}
	public class  EndMeetingBtnClickedEventArgs : EventArgs
	{
	}
	public class  ParticipantListBtnClickedEventArgs : EventArgs
	{
	}

		/// <summary>
		/// Toolbar button callbacks all go through one eventHandler; subscribers switch on the args
		/// type.
		/// </summary>
		public class  MeetingUiCtrlEvent4Reflection : IMeetingUIControllerEvent
		{
			/// <summary>
			/// This is one multicast event, so every subscriber receives every button click and
			/// must filter by args type, for example by testing e is EndMeetingBtnClickedEventArgs.
			/// </summary>
			public event EventHandler eventHandler;
			
			public virtual void onInviteBtnClicked()
			{
				// Reading the field once means a concurrent unsubscribe between the check and the
				// call cannot leave a null delegate to invoke.
				EventHandler handler = eventHandler;
                InviteBtnClickedEventArgs e = new InviteBtnClickedEventArgs();
				
				if (null != handler)
				{
					handler(this, e);
				}
				return;
			}
			
			public virtual void onStartShareBtnClicked()
			{
				EventHandler handler = eventHandler;
				StartShareBtnClickedEventArgs e = new StartShareBtnClickedEventArgs();
				
				if (null != handler)
				{
					handler(this, e);
				}
				return;
			}
			
			public virtual void onEndMeetingBtnClicked()
			{
				EventHandler handler = eventHandler;
                EndMeetingBtnClickedEventArgs e = new EndMeetingBtnClickedEventArgs();
				
				if (null != handler)
				{
					handler(this, e);
				}
				return;
			}
			
			public virtual void onParticipantListBtnClicked()
			{
				EventHandler handler = eventHandler;
                ParticipantListBtnClickedEventArgs e = new ParticipantListBtnClickedEventArgs();
				
				if (null != handler)
				{
					handler(this, e);
				}
				return;
			}
		}

		
	public partial class IUiController
	{
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        public IUiController()
        {
        }

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            // Replaces any earlier pointer without a null check; the constructor leaves the field
            // null until this runs.
            m_pInternalMeetingService = pMeeting;
        }
    }

}
