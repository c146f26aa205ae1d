using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace ClmPlayer.Model
{
    public class ParticipantLeaveNotification : INotificationData
    {
        public string UserName { get; }
        public string Message { get; }

        public string TitleText
        {
            get { return UserName; }
        }
        public string MessageText
        {
            get { return Message; }
        }

        public string ImageSource { get; } = $"ms-appx:///CRMDesktopResources/CLMPLayer/Assets/Person.svg";

        public ParticipantLeaveNotification(string userName, IMessageService messageService)
        {
            this.UserName = userName;

            // The fallback template is used when the catalog has no entry; the {0} placeholder is
            // filled with an empty string below.
            var message = messageService.GetMessageText(MessageCatalogConstants.MSG_PARTICIPANT_LEAVE_NOTIFICATION,
                                                       MessageCatalogConstants.MSG_CAT_CLM,
                                                       $"{{0}} has left.");

            // Message does not contain user name. This is meant to fit the design
            // that was decided. Note that this is English UI text.
            Message = string.Format(message, string.Empty);
        }
    }
}
