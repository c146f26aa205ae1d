using System.Threading.Tasks;
using SeltaVo.View.Controls;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Shows a message in the app's single-OK dialog (TortenexMessageOK); the task completes when the dialog closes.
    /// </summary>
    public class TortenexMessagePopupUtils : ITortenexMessagePopupUtils
    {
        public async Task ShowMessageAsync(string message, string title = null)
        {
            var dialog = title == null ? new TortenexMessageOK(message) : new TortenexMessageOK(title, message);
            await dialog.Show();
        }
    }
}
