namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// The confirmation dialogs that My Schedule and the sync widget show; each answers true only when
    /// the user confirms.
    /// </summary>
    public interface IDialogServiceMySchedule
    {
        Task<bool> ShowDeleteCallReportConfirmationDialog();

        Task<bool> ShowUpdatePasswordDialog();
    }
}
