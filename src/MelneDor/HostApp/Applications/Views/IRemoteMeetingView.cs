namespace MelneDor.HostApp.Applications.Views
{
    /// <summary>
    /// The remote meeting view (RemoteMeetingView), handed to RemoteMeetingViewModel.
    /// </summary>
    public interface IRemoteMeetingView
    {
    }
}
