/*
 * Supplies the user-facing Align error texts. Each one is read from the message catalog by key and
 * Align category, with an English fallback text passed to the lookup. The properties are static
 * and look the text up again on every read rather than caching it.
 */
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Align
{
    public class TerritoryErrors
    {
        /// <summary>
        /// VMTerritoryProject.GetData shows this text when a project request fails for any reason
        /// other than cancellation.
        /// </summary>
        public static string UnableToLoadPageMsg
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_COMMUNICATION_ERROR, MessageCatalogConstants.MSG_CAT_ALIGN, "Vault CRM cannot communicate with Tortenex Align. Please contact your Vault CRM System Administrator to resolve.");
            }
        }

        public static string CannotSaveAccountFeedback
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_ACCT_FEEDBACK_SAVE_ERROR, MessageCatalogConstants.MSG_CAT_ALIGN, "Feedback for the following accounts could not be saved:");
            }
        }

        public static string CannotSaveGeographyFeedback
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_GEO_FEEDBACK_SAVE_ERROR, MessageCatalogConstants.MSG_CAT_ALIGN, "Feedback for the following geographies could not be saved:");
            }
        }

    }
}
