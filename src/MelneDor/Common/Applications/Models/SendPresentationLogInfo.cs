/*
 * Collects timings and one account-selection setting for a send-presentation flow under a fixed
 * platform label, and derives from that setting whether account selection is on.
 */
namespace MelneDor.Common.Applications.Models
{
    public class SendPresentationLogInfo
    {
        public readonly string Platform = "CRM Desktop Windows";
        public double RecentAccountsInitTimeInSeconds { get; set; }
        public double ShortUrlServiceRespondTimeInSeconds { get; set; }
        public string EngageLinkAccountSelectionSetting { get; set; }
        /// <summary>
        /// Account selection counts as enabled unless the trimmed setting parses as the integer 1.
        /// For example, " 1 " gives false, while null, blank, "0", "2" or non-numeric text all give
        /// true.
        /// </summary>
        public bool IsAccountSelectionEnabled
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(EngageLinkAccountSelectionSetting) &&
                    int.TryParse(EngageLinkAccountSelectionSetting.Trim(), out int accountSelectionOffEngage) &&
                    accountSelectionOffEngage == 1)
                {
                    return false;
                }
                return true;
            }
        }

        public double SendPresentationFlowTimeInSeconds { get; set; }

        public SendPresentationLogInfo(string engageLinkAccountSelectionSetting)
        {
            EngageLinkAccountSelectionSetting = engageLinkAccountSelectionSetting;
        }
    }
}
