/*
 * Read-only list of a call's CLM key messages. The call report is wrapped in VMCallCLMKeyMessage
 * as DataContext, and the empty-list text comes from the message catalog with an English fallback.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallCLMKeyMessage : UserControl
    {
        public VCallCLMKeyMessage(ViewModel.VMCallReport callReport)
        {
            InitializeComponent();
            DataContext = new ViewModel.Call.VMCallCLMKeyMessage(callReport);
            NoRecords.Text = MessageManager.getMessageCatalogWithDefault("NO_RECORDS", MessageCatalogConstants.MSG_CAT_COMMON, "No records to display");
        }
    }
}
