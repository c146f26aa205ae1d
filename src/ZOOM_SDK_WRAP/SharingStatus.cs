namespace ZOOM_SDK_WRAP
{
    /// <summary>
    /// Sharing states that the SDK reports (meeting_sharing_interface.h). The numbers follow the
    /// native enum: SharingStatusNotifyEventArgs.status carries them as int and callers compare
    /// it with these members.
    /// </summary>
    public enum SharingStatus
    {
        Sharing_Self_Send_Begin,
        Sharing_Self_Send_End,
        Sharing_Other_Share_Begin,
        Sharing_Other_Share_End,
        Sharing_View_Other_Sharing,
        Sharing_Pause,
        Sharing_Resume
    }
}
