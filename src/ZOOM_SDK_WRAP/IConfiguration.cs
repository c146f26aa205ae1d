/*
 * Turns the native request for a meeting password and screen name into a managed event, and gives
 * the configuration controller a slot for the native meeting-service pointer.
 */
using System;

namespace ZOOM_SDK_WRAP
{
	public class  InputMeetingPasswordAndScreenNameNotificationArgs : EventArgs
	{
		public RequiredInfoType type;
	}

		public class  MeetingConfigurationEvent4Reflection : IMeetingConfigurationEvent
		{
			public event EventHandler eventHandler;
			
			public virtual void onInputMeetingPasswordAndScreenNameNotification(RequiredInfoType type)
			{
				EventHandler handler = eventHandler;
                InputMeetingPasswordAndScreenNameNotificationArgs e = new InputMeetingPasswordAndScreenNameNotificationArgs();
				// The enum value passes through unchanged; subscribers cast the plain EventArgs
				// back to this args type to read it.
				e.type = type;
				
				
				if (null != handler)
				{
					handler(this, e);
				}
				return;
			}
			
		}



	public partial class IConfigurationController
	{
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        public IConfigurationController()
        {
        }

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }
    }

}
