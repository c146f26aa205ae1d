// Stand-in for the native Zoom Windows SDK (sdk.dll and its C++ headers), a device-like native SDK that no registry
// serves: the native types that the managed wrapper (018_ZOOMSDKWRAP, namespace ZOOM_SDK_WRAP) names. The wrapper only
// keeps pointers to the SDK's service objects, so these are opaque native types with no members: nothing here starts,
// joins or hosts a meeting. HWND__ is the native window-handle type that the C++/CLI wrapper exposes its pointers as.

public struct HWND__
{
}

namespace ZOOMSDK
{
    /// <summary>The SDK's meeting service (native interface; opaque here).</summary>
    public struct IMeetingService
    {
    }

    /// <summary>The SDK's annotation controller (native interface; opaque here).</summary>
    public struct IAnnotationController
    {
    }

    /// <summary>One participant's information object in the SDK (native interface; opaque here).</summary>
    public struct IUserInfo
    {
    }

    /// <summary>The SDK's fixed list of native interface pointers (native template; opaque here).</summary>
    public struct FixedIListPtrAdapter<T> where T : unmanaged
    {
    }

    /// <summary>Remote-control states that the SDK reports (meeting_remote_ctrl_interface.h).</summary>
    public enum RemoteControlStatus
    {
        Remote_Control_None,
        Remote_Control_I_Can_Request_Control_Who,
        Remote_Control_I_Can_Control_Who_Begin,
        Remote_Control_I_Can_Control_Who_End,
        Remote_Control_I_Be_Controlled_By_Who_Begin,
        Remote_Control_I_Be_Controlled_By_Who_End,
        Remote_Control_I_Can_Not_Control_Who,
        Remote_Control_I_Be_Controlled_Request_Timeout,
        Remote_Control_I_Request_Control_Denied,
        Remote_Control_I_Request_Control_Approved
    }

    /// <summary>Kinds of shared content that the SDK reports (meeting_sharing_interface.h).</summary>
    public enum ShareType
    {
        SHARE_TYPE_UNKNOWN,
        SHARE_TYPE_AS,
        SHARE_TYPE_DS,
        SHARE_TYPE_WB,
        SHARE_TYPE_AIRHOST,
        SHARE_TYPE_CAMERA,
        SHARE_TYPE_DATA,
        SHARE_TYPE_VIDEO_FILE
    }
}
