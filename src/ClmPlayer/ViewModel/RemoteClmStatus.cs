/*
 * Connection states; Connected is 0 and so the default value.
 */
namespace ClmPlayer.ViewModel;

public enum RemoteClmStatus
{
    Connected,
    NoInternetConnection,
    InactivityTimeout
}
