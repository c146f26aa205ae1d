namespace SeltaVo.ViewModel.EM
{
    /// <summary>Row shape for the recent events panel: event name, formatted start date,
    /// translated status and owner name.</summary>
    public class EMRecentEventRow
    {
        /// <summary>
        /// Each property starts as an empty string rather than null, so bindings show blank text
        /// for fields never assigned.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public string FormattedStartDate { get; set; } = string.Empty;
        public string TranslatedStatus { get; set; } = string.Empty;
        public string OwnerName { get; set; } = string.Empty;
    }
}
