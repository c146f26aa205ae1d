/*
 * Names three audio choices; members get implicit values 0, 1 and 2 in declaration order.
 */
namespace DataModelsShared.RemoteMeeting;

public enum AudioOption
{
  both,
  telephony,
  voip
}
