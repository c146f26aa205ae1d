/*
 * Pairs a remote CLM status with whether a notification bar shows.
 */
namespace ClmPlayer.ViewModel;

public class RemoteClmStatusIndicator
{
  public bool ShouldShowNotificationBar { get; set; }

  public RemoteClmStatus Status { get; set; }
}
