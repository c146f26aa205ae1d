/*
 * Builds the survey targets editor for a call report. Its data context is a VMCallSurveyTargets
 * created from that report. The empty-list text comes from the message catalogue.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.Settings;


namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSurveyTargetsEdit
    {
        private VMCallReport _callReport = null;

        public VCallSurveyTargetsEdit(VMCallReport callReport)
        {
            this.InitializeComponent();
            this._callReport = callReport;
            this.DataContext = new VMCallSurveyTargets(callReport);
            
            // The empty-list label uses the catalogue's "NO_RECORDS" entry in the common
            // catalogue, or "No records to display" when no entry is found.
            this.NoRecords.Text = MessageManager.getMessageCatalogWithDefault("NO_RECORDS", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "No records to display");
        }
    }

}
