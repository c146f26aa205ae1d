/*
 * Flat record of one participant's state: identity strings plus boolean flags for host, video,
 * mute, self, waiting room, raised hand, phone-only and caption sending.
 */
namespace DataModelsShared.RemoteMeeting;

public class UserStatus
{
  public string? username { get; set; }
  public string? userid { get; set; }
  /// <summary>
  /// A bool left unset defaults to false, so it reads as not host.
  /// </summary>
  public bool ishost { get; set; }
  public bool isVideoOn { get; set; }
  public bool isAudioMuted { get; set; }
  public string? audioType { get; set; }
  public bool isMySelf { get; set; }
  public bool isInWaitingRoom { get; set; }
  public bool isRaiseHand { get; set; }
  public string? userRole { get; set; }
  public bool isPurePhoneUser { get; set; }
  public bool isClosedCaptionSender { get; set; }
}
