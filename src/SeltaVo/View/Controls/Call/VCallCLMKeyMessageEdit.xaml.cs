/*
 * Editable list of a call's CLM key messages with a per-row remove button. A click is ignored
 * unless the view model allows deletion. Otherwise a confirmation dialog is shown with catalog
 * texts and removeKeyMsg as its handler. That handler takes the key message bound to the clicked
 * row and asks the call report to remove it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallCLMKeyMessageEdit : UserControl
    {
        /// <summary>
        /// Kept so the click handlers can reach CanDelete and the call report.
        /// </summary>
        private ViewModel.Call.VMCallCLMKeyMessage _vmCallKeyMsg;
        public VCallCLMKeyMessageEdit(ViewModel.VMCallReport callReport)
        {
            InitializeComponent();
            _vmCallKeyMsg = new ViewModel.Call.VMCallCLMKeyMessage(callReport); 
            DataContext = _vmCallKeyMsg;
            NoRecords.Text = MessageManager.getMessageCatalogWithDefault("NO_RECORDS", MessageCatalogConstants.MSG_CAT_COMMON, "No records to display");
        }

        void removeKeyMsg(object sender, RoutedEventArgs e)
        {
            // The button sits in the row template, so its DataContext is the CallKeyMessage of
            // that row.
            Button removeBtn = (sender as Button);
            _vmCallKeyMsg.CallReport.RemoveCLMKeyMessage(removeBtn.DataContext as CallKeyMessage);
        }
        
        private async void RemoveKeyMsg_Click(object sender, RoutedEventArgs e)
        {
            // When deletion is not allowed, no dialog is shown and nothing is removed.
            if (!_vmCallKeyMsg.CanDelete) return;
            // removeKeyMsg follows the Delete and Cancel labels in the dialog arguments, and null
            // fills the slot after it. Removal therefore runs through the dialog, not straight
            // from this click.
            TortenexWarning tortenexWarning = new TortenexWarning(
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                removeKeyMsg,
                null
                );
            await tortenexWarning.Show(sender);
        }
    }
}
