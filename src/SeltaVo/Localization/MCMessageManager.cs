/*
 * Returns the two "Multichannel" category strings, each read calling the catalog lookup with its
 * key and default English text.
 */
using SeltaVo.Settings;

namespace SeltaVo.Localization
{
    public static class MCMessageManager
    {
        public static string MccpPlanMessage => MessageManager.getMessageCatalogWithDefault("MCCP_PLAN", "Multichannel", "Plan");

        public static string MccpTitleMessage => MessageManager.getMessageCatalogWithDefault("MCCP_TITLE", "Multichannel", "My Plan");
    }
}
