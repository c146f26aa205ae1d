/*
 * Shows a call's attendees in a flyout. When one is picked, it saves the current call report if
 * needed, opens a child call for that attendee and closes the flyout. The constructor copies the
 * given attendees into Attendees, keeps the report and flyout that the selection handler uses
 * later, and binds the control to itself.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class JumpToAttendee : UserControl
    {
        public IList<VMCallEntity> Attendees { get; set; } = new List<VMCallEntity>();

        private SeltaVo.ViewModel.VMCallReport _callReport;
        private TortenexFlyout _flyout;

        public JumpToAttendee(SeltaVo.ViewModel.VMCallReport vmCallReport, IEnumerable<VMCallEntity> attendees, TortenexFlyout flyout)
        {
            this.InitializeComponent();
            this._flyout = flyout;
            this._callReport = vmCallReport;
            foreach (var attendee in attendees)
            {
                this.Attendees.Add(attendee);
            }
            this.DataContext = this;
        }

        private void AttendeesList_OnSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // Any state other than READ is saved first under the Save command. If ImplicitSave
            // returns false the handler stops there, so nothing navigates and the flyout stays
            // open.
            if (_callReport.VMState != SeltaVo.Metadata.eObjectState.READ)
            {
                _callReport.CommandName = ViewModel.KnownCommand.Save;
                if (!_callReport.ImplicitSave())
                {
                    return;
                }
            }

            VMCallEntity vmEntity = AttendeesList.SelectedItem as VMCallEntity;
            if (vmEntity == null) return;

            VMCallReport vmCall = _callReport.ParentVM.CreateChildCallVM(vmEntity, false, true);
            _callReport.NavigationService.Navigate("call2__v", vmCall);
            _flyout.IsOpen = false;
        }
    }
}
