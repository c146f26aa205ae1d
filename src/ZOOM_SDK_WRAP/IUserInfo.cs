/*
 * Wraps a native user-info pointer, taken at construction and replaceable later, without owning or
 * freeing it.
 */
namespace ZOOM_SDK_WRAP
{
	public partial class IUserInfo
	{
		unsafe private ZOOMSDK.IUserInfo* m_pInfo;

        unsafe public void SetInternalUserInfo(ZOOMSDK.IUserInfo * userInfo)
		{
			m_pInfo = userInfo;
		}

        unsafe public IUserInfo(ZOOMSDK.IUserInfo * pUserInfo)
		{
			m_pInfo = pUserInfo;
		}
	}
}
