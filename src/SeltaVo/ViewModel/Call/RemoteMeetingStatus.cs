/*
 * Status levels for a remote meeting: None, Error, Warning or Success.
 */
namespace SeltaVo.ViewModel.Call;

public enum RemoteMeetingStatus
{
    None,
    Error,
    Warning,
    Success,
}
