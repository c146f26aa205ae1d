/*
 * Shows the speaker and attendee detail dialogs on the app's XAML root and reports whether the
 * user confirmed them. Both public methods build their dialog and pass it to one shared helper,
 * which turns the dialog result into a boolean.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    public class EMDialogService : IEMDialogService
    {
        public async Task<bool> ShowSpeakerModalDetailDialogAsync(EMSpeakerManager.SpeakerItem item, Model.EM.MEMEvent @event)
        {
            return await ShowContentDialogAsync(new EMSpeakerModalDetailDialog(item, @event));
        }

        public async Task<bool> ShowAttendeeModalDetailDialogAsync(EMAttendeeManager.AttendeeItem item, Model.EM.MEMEvent @event)
        {
            return await ShowContentDialogAsync(new EMAttendeeModalDetailDialog(item, @event));
        }

        private static async Task<bool> ShowContentDialogAsync(ContentDialog dialog)
        {
            dialog.XamlRoot = App.XamlRoot;
            var result = await dialog.ShowAsync();
            // Only the primary button returns true; the secondary button, the close button and any
            // other dismissal all return false.
            return result == ContentDialogResult.Primary;
        }
    }
}
