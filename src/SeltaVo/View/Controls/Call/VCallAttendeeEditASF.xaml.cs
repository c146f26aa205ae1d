/*
 * Editable attendee section for a call report. It shares one attendee view model with
 * CallASFSections as their common data context. It re-renders the account and user attendee panels
 * on Loaded and whenever that view model raises UpdateASFSections. Buttons open popup hubs for
 * managing attendees, and each hub receives the same report and view model instance.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallAttendeeEditASF : UserControl
    {
        VMCallReport _callReport;
        VMCallAttendees _viewModel;
        CallASFSections _asfSections;
        
        public VCallAttendeeEditASF(VMCallReport callReport, CallASFSections asfSections)
        {
            this.InitializeComponent();
            _callReport = callReport;
            _asfSections = asfSections;
            _viewModel = new VMCallAttendees(callReport);
            // The handler ignores the sender and arguments and re-renders both panels from the
            // sections object.
            _viewModel.UpdateASFSections += (m, arg) => {
                VMUpdateASFSections();
            };
            this.DataContext = _viewModel;
            _asfSections.DataContext = _viewModel;
        }

        private void VMUpdateASFSections()
        {
            // Clears before adding so each refresh replaces the rendered sections rather than
            // appending another copy.
            SelectedAccountAttendees.Children.Clear();
            SelectedUserAttendees.Children.Clear();
            SelectedAccountAttendees.Children.Add(_asfSections.RenderAccountsAttendees());
            SelectedUserAttendees.Children.Add(_asfSections.RenderUsersAttendees());
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Repeats the refresh rendering for first display, since no UpdateASFSections event
            // may have fired yet.
            SelectedAccountAttendees.Children.Clear();
            SelectedUserAttendees.Children.Clear();
            SelectedAccountAttendees.Children.Add(_asfSections.RenderAccountsAttendees());
            SelectedUserAttendees.Children.Add(_asfSections.RenderUsersAttendees());
        }
        private void ManageAccountAttendeesBtn_OnClick(object sender, RoutedEventArgs e)
        {
            VMAccountAttendeeHub vm;
            // Mass detail mode is checked first. A report that is both mass-detail and
            // group-unique therefore gets the mass hub.
            if (_callReport.IsMassDetailMode)
                vm = new VMMassAccountAttendeeHub(_callReport, _viewModel);
            else if (_callReport.IsGroupUnique)
                vm = new VMUniqueAccountAttendeeHub(_callReport, _viewModel);
            else
                vm = new VMAccountAttendeeHub(_callReport, _viewModel);
            var hubView = new VAccountAttendeeHub
            {
                DataContext = vm
            };
            // The popup opens at once and is not kept in a field. It is rooted in the app-wide
            // XamlRoot and carries the hub's view model.
            var popup = new Popup
            {
                XamlRoot = App.XamlRoot,
                Child = hubView,
                DataContext = vm,
                IsOpen = true
              
            };
        }
        private void ManageUserAttendeesBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // User attendees use a single hub type whatever the report's mode.
            VMUserAttendeeHub vm = new VMUserAttendeeHub(_callReport, _viewModel);
            var hubView = new VUserAttendeeHub
            {
                DataContext =  vm
            };
            var popup = new Popup
            {
                XamlRoot = App.XamlRoot,
                Child = hubView,
                DataContext = vm,
                IsOpen = true
            };
        }
    }
    
}
