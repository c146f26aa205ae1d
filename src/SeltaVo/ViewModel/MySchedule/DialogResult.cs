namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// What the user chose in one of the app's own content dialogs (DeleteCallReportDialog,
    /// UpdatePasswordDialog, MedicalEventFiltersDialog). Nothing: no choice made yet. The dialogs
    /// record their confirming button as Yes and DialogService reads a confirmation as OK, so Yes
    /// and OK are one outcome.
    /// </summary>
    public enum DialogResult
    {
        Nothing,
        OK,
        Yes = OK,
        Cancel
    }
}
