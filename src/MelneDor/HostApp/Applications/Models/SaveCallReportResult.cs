/*
 * Holds two boolean outcomes of a save step: whether saving succeeded or was not needed, and
 * whether starting a new call was confirmed.
 */
namespace MelneDor.HostApp.Applications.Models
{
    internal class SaveCallReportResult
    {
        public bool WasSaveSuccessfulOrUneeded { get; set; }
        public bool WasStartNewCallConfirmed { get; set; }

        /// <summary>
        /// Leaves both flags false.
        /// </summary>
        public SaveCallReportResult()
        {
            
        }
        public SaveCallReportResult(bool wasSaveSuccessfulOrUneeded, bool wasStartNewCallConfirmed)
        {
            WasSaveSuccessfulOrUneeded = wasSaveSuccessfulOrUneeded;
            WasStartNewCallConfirmed = wasStartNewCallConfirmed;
        }
    }
}
