/*
 * Shows the attendees of a call report for editing and opens the hub popups for managing them. The
 * constructor wraps the call report in a VMCallAttendees that becomes the DataContext. Each button
 * builds its hub view model from the same call report and attendee view model, then shows the hub
 * view in a popup created in code.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call;

public sealed partial class VCallAttendeeForEdit : UserControl
{
    private VMCallReport _callReport;
    /// <summary>
    /// Passed to both hub view models along with the call report.
    /// </summary>
    private VMCallAttendees _viewModel;
    public VCallAttendeeForEdit(VMCallReport callReport)
    {
        this.InitializeComponent();
        _callReport = callReport;
        this.DataContext = _viewModel = new VMCallAttendees(callReport);
    }
    private void ManageAccountAttendeesBtn_OnClick(object sender, RoutedEventArgs e)
    {
        VMAccountAttendeeHub vmAccountAttendeeHub = new VMAccountAttendeeHub(_callReport, _viewModel);
        
        VAccountAttendeeHub vAccountAttendeeHub = new VAccountAttendeeHub(){DataContext = vmAccountAttendeeHub};
        // The popup is created in code rather than placed in the visual tree, so it needs
        // App.XamlRoot to know which window to appear in.
        Popup popup = new Popup(){XamlRoot = App.XamlRoot, Child = vAccountAttendeeHub, DataContext = vmAccountAttendeeHub};
        popup.IsOpen = true;
    }
    
    private void ManageUserAttendeesBtn_OnClick(object sender, RoutedEventArgs e)
    {
        VMUserAttendeeHub vmUserAttendeeHub = new VMUserAttendeeHub(_callReport, _viewModel);
        VUserAttendeeHub vUserAttendeeHub = new VUserAttendeeHub(){DataContext = vmUserAttendeeHub};
        Popup popup = new Popup(){XamlRoot = App.XamlRoot, Child = vUserAttendeeHub, DataContext = vmUserAttendeeHub};
        popup.IsOpen = true;
    }
}
