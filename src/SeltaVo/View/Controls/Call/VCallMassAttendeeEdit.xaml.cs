/*
 * Editor for a call report's mass attendees. Its DataContext is a VMMassCallAttendees built from
 * the report, and the manage button opens an account attendee hub in a popup that shares that same
 * view model.
 */
using AutoMapper;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call;

public sealed partial class VCallMassAttendeeEdit : UserControl
{
    private VMCallReport _callReport;
    private VMMassCallAttendees _viewModel;
        
    public VCallMassAttendeeEdit(VMCallReport callReport)
    {
        InitializeComponent();
        _callReport = callReport;
        this.DataContext = _viewModel = new VMMassCallAttendees(callReport);
    }

    private void ManageAccountAttendeesBtn_OnClick(object sender, RoutedEventArgs e)
    {
        var accountAttendeeHubVM = new VMMassAccountAttendeeHub(_callReport, _viewModel);
        var accountAttendeeHub = new VAccountAttendeeHub
        {
            DataContext = accountAttendeeHubVM
        };

        // The popup opens at once on App.XamlRoot, and no reference to it is kept here.
        var popup = new Popup
        {
            XamlRoot = App.XamlRoot,
            Child = accountAttendeeHub,
            DataContext = accountAttendeeHubVM,
            IsOpen = true
        };
    }
}
