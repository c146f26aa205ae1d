/*
 * Shows modal dialogs for the schedule page. Each method creates the dialog, binds a new view
 * model to it and awaits it. An OK result returns true; Cancel, any other result, or an exception
 * while showing returns false.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.View.HomePage;
using SeltaVo.View.Metadata.MiscDialogs;
using SeltaVo.ViewModel.HomePage;


namespace SeltaVo.ViewModel.MySchedule
{
    public class DialogService: IDialogServiceMySchedule
    {
        /// <summary>
        /// Returns true only when the user confirms the delete with OK.
        /// </summary>
        public async Task<bool> ShowDeleteCallReportConfirmationDialog()
        {
            try
            {
                DeleteCallReportDialog deleteCallReportDialog = new();
                VMDeleteCallReportConfirmation vm = new();
                deleteCallReportDialog.DataContext = vm;
                await deleteCallReportDialog.ShowAsync();
                if (deleteCallReportDialog.Result == DialogResult.OK)
                {
                    return true;
                }
                else if (deleteCallReportDialog.Result == DialogResult.Cancel)
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public async Task<bool> ShowUpdatePasswordDialog()
        {
            try
            {
                UpdatePasswordDialog updatePasswordDialog = new();
                // This view model gets a reference to its dialog, unlike the delete confirmation
                // view model.
                VMUpdatePasswordDialog vm = new(updatePasswordDialog);
                updatePasswordDialog.DataContext = vm;
                await updatePasswordDialog.ShowAsync();
                if (updatePasswordDialog.Result == DialogResult.OK)
                {
                    return true;
                }
                else if (updatePasswordDialog.Result == DialogResult.Cancel)
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
