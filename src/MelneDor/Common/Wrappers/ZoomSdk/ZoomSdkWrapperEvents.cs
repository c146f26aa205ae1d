using System;
using DataModelsShared.RemoteMeeting;
using Newtonsoft.Json;
using ZOOM_SDK_WRAP;

namespace MelneDor.Common.Wrappers.ZoomSdk
{
    // The SDK callbacks of ZoomSdkWrapper that its other part subscribes (authentication, video, participants): each
    // turns the wrapper's event args into the IZoomSdkWrapper event that the meeting service listens to.
    public partial class ZoomSdkWrapper
    {
        /// <summary>
        /// Each handler here catches and logs its own exceptions, so none escapes back into the SDK
        /// that called it.
        /// </summary>
        private void AuthEvent_eventHandler(object sender, EventArgs e)
        {
            try
            {
                if (e is AuthenticationReturnEventArgs authArgs)
                {
                    // The result is logged and passed on by its enum name. Only AUTHRET_SUCCESS
                    // counts as success.
                    var authResult = (AuthResult)authArgs.result;
                    _logger.Info($"Zoom authentication returned: {authResult}");
                    var success = authResult == AuthResult.AUTHRET_SUCCESS;
                    OnAuthorizationComplete?.Invoke(SdkResponse.Create(success, authResult.ToString()));
                }
                else
                {
                    _logger.Info($"Unknown AuthEvent_eventHandler Event Arg received.  Type of: {e?.GetType()}");
                }
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }

        private void VideoEvent_eventHandler(object sender, EventArgs e)
        {
            try
            {
                if (e is VideoStatusNotifyEventArgs videoArgs)
                {
                    // The status is passed on as its enum name and the user id as a string.
                    var status = ((VideoStatus)videoArgs.status).ToString();
                    _logger.Info($"Video Status changed. Status: {status} userid: {videoArgs.userID}");
                    OnVideoStatusNotifyEvent?.Invoke(status, videoArgs.userID.ToString());
                }
                else
                {
                    _logger.Info($"Unhandled VideoEvent_eventHandler Event Arg received.  Type of: {e?.GetType()}");
                }
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }

        private void ParticipantsEvent_eventHandler(object sender, EventArgs e)
        {
            try
            {
                if (e is UserNotifyEventArgs userArgs)
                {
                    _logger.Info($"Participants {(userArgs.bJoin ? "joined" : "left")}: {userArgs.strUserList}");
                    UserNotificationArgs userList = null;
                    // Bad JSON is caught here, so an unreadable list only drops this notification
                    // instead of being logged as an error.
                    try
                    {
                        userList = userArgs.strUserList == null ? null : JsonConvert.DeserializeObject<UserNotificationArgs>(userArgs.strUserList);
                    }
                    catch (JsonException)
                    {
                        // The list could not be read; nobody is reported.
                    }

                    // A null string, unreadable JSON or a missing list raises no event.
                    if (userList?.userStatusList == null)
                    {
                        return;
                    }

                    // One event is raised per listed user, all with the same join flag.
                    foreach (UserStatus user in userList.userStatusList)
                    {
                        OnUserNotifyEvent?.Invoke(userArgs.bJoin, user.username, user.userid, user.ishost.ToString(), user.audioType);
                    }
                }
                else if (e is LowOrRaiseHandStatusChangedArgs handArgs)
                {
                    // bLow true maps to "lower", false to "raise".
                    var status = handArgs.bLow ? "lower" : "raise";
                    _logger.Info($"Raise hand status changed. userid: {handArgs.userID} status: {status}");
                    OnRaiseHandStatusChangedNotifyEvent?.Invoke(handArgs.userID, status);
                }
                else if (e is HostChangedEventArgs hostArgs)
                {
                    // A host change is only logged; no event is raised.
                    _logger.Info($"Host changed to userid: {hostArgs.userID}");
                }
                else
                {
                    _logger.Info($"Unhandled ParticipantsEvent_eventHandler Event Arg received.  Type of: {e?.GetType()}");
                }
            }
            catch (Exception x)
            {
                _logger.Error(x);
            }
        }
    }
}
