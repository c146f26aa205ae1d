/*
 * Names permission kinds with explicit values 0 to 7, so reordering members keeps each number.
 */
namespace MelneDor.HostApp.Applications.Models;

public enum PermissionType
{
  ENTER_EXIT_CHIME = 0,

  EXPERIENCE_RATING = 1,

  PRIVATE_CHAT = 2,

  HOST_BROWSER_CLIENT_ENABLED = 3,

  HOST_WEBVIEW2 = 4,

  CHAT = 5,

  REQUIRE_PASSWORD = 6,

  ONLINE_ALLOW_ATTENDEES_SHARE = 7,
}
