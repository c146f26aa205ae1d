/*
 * States of a remote meeting connection, plus begin and end markers for sharing within it.
 */
namespace MelneDor.HostApp.Applications.Models {
    public enum RemoteMeetingStatus {
        Connecting,
        Connected,
        Failed,
        Ended,
        WaitingForHost,
        InWaitingRoom
    }

    public enum RemoteSharingStatus {
        SharingBegin,
        SharingEnd
    }
}
