/*
 * Handles a user action that is no longer valid because newer data has arrived. It first logs the
 * event to the activity log under "AutoSync", with the current page name and the action. It then
 * shows a warning popup whose title and text come from the message catalog, with English defaults.
 */
using System.Threading.Tasks;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using CommonServiceLocator;

namespace SeltaVo.Utils;

public class MessageUtils
{
    public static async Task DisplayPageRefreshNeeded(string userAction)
    {
        IActivityLogWrapper logger = ServiceLocator.Current.GetInstance<IActivityLogWrapper>();
        INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();

        logger.WriteToActivityLog("AutoSync", MessageCatalogConstants.MSG_COMMON_NEW_DATA_ACTION_ERROR,
                                  "Error popup displayed", navigationService.GetCurrentPageName(),
                                  userAction, string.Empty, string.Empty, string.Empty);

        string warningTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_WARNING,
                                                                          MessageCatalogConstants.MSG_CAT_COMMON, "Warning");
        string popupMessage =
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NEW_DATA_ACTION_ERROR,
                                                        MessageCatalogConstants.MSG_CAT_COMMON,
                                                        "This action is no longer available because there is an update. Please refresh the page.");
        // The returned task completes only after the popup's Show task completes, so callers
        // awaiting this method resume after that point.
        await new TortenexMessageOK(warningTitle, popupMessage).Show();
    }
}
