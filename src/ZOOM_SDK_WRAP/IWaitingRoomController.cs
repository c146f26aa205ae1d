/*
 * Holds a native meeting-service pointer for the waiting-room controller, null until
 * SetInternalService stores it and never freed here.
 */
namespace ZOOM_SDK_WRAP
{
	public partial class IWaitingRoomController
	{
        unsafe private ZOOMSDK.IMeetingService* m_pInternalMeetingService;

        public IWaitingRoomController()
        {
        }

        unsafe public void SetInternalService(ZOOMSDK.IMeetingService* pMeeting)
        {
            m_pInternalMeetingService = pMeeting;
        }
    }
}
