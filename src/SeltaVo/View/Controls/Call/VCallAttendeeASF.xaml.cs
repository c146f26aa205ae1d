/*
 * Read-only attendee section for a call report. One attendee view model serves as data context for
 * both this control and the passed CallASFSections. On Loaded, the sections object renders account
 * and user attendee content into two panels.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallAttendeeASF : UserControl
    {
        VMCallReport _callReport;
        CallASFSections _asfSections;

        public VCallAttendeeASF(VMCallReport callReport, CallASFSections asfSections)
        {
            this.InitializeComponent();
            _callReport = callReport;
            _asfSections = asfSections;
            VMCallAttendees au = new VMCallAttendees(callReport);
            this.DataContext = au;
            _asfSections.DataContext = au;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps a repeated Loaded event from stacking duplicate rendered
            // sections.
            SelectedAccountAttendees.Children.Clear();
            SelectedUserAttendees.Children.Clear();
            SelectedAccountAttendees.Children.Add(_asfSections.RenderAccountsAttendees());
            SelectedUserAttendees.Children.Add(_asfSections.RenderUsersAttendees());
        }

    }
    
}
