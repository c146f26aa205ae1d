/*
 * Supplies the prompt, header and button labels for a dialog that confirms deleting a call report.
 * Most texts come from the message catalog with English fallbacks. The header is a fixed string.
 */
using SeltaVo;
using SeltaVo.Settings;
using SeltaVo.Domain;

namespace SeltaVo.ViewModel.MySchedule
{
    public class VMDeleteCallReportConfirmation : TortenexObservableObject
    {
        public VMDeleteCallReportConfirmation()
        {
        }

        public string DialogText
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?");
            }
        }

        public string DialogHeader
        {
            get
            {
                return "Delete Call Report";
            }
        }

        public string GoBackButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public string DeleteButtonLabel
        {
            get
            {
                // Passes the key and category as literal strings instead of
                // MessageCatalogConstants, unlike the other labels.
                return MessageManager.getMessageCatalogWithDefault("DELETE", "Common", "Delete");
            }
        }
    }
}
