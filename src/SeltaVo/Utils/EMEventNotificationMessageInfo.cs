/*
 * Holds the success, error, warning and informational message texts for one event notification.
 */
namespace SeltaVo.Utils
{
    public class EMEventNotificationMessageInfo
    {
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }
        public string WarningMessage { get; set; }
        public string InformationalMessage { get; set; }
    }
}
