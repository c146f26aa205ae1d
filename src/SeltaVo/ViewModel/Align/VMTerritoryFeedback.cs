/*
 * Derives Align feedback flags from the shared AlignFeedbackMode setting.
 */
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Align
{
    public class VMTerritoryFeedback
    {
        public static bool UseAlignWebView => TortenexSettings.AlignFeedbackMode == 1 || TortenexSettings.AlignFeedbackMode == 2;

        /// <summary>
        /// Requires mode 1 or above plus a non-empty integration id.
        /// </summary>
        public static bool IsTerritoryFeedbackEnabled => TortenexSettings.AlignFeedbackMode >= 1
            && !string.IsNullOrEmpty(TortenexSettings.AlignVaultIntegrationId);
    }
}
