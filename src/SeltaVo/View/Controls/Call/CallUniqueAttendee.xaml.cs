/*
 * Hosts the attendee section of a call report: the report constructor builds a VMCallAttendees
 * over the report as the DataContext. Both manage buttons follow the same steps: build a hub view
 * model from the report and the attendees view model, set it on a new hub view and its popup,
 * attach the popup to the app's XamlRoot and open it. The parameterless constructor leaves both
 * fields null, so the popups get null arguments when built from it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;


namespace SeltaVo.View.Controls.Call;
public sealed partial class VCallUniqueAttendee : UserControl
{
    VMCallReport _callReport;
    VMCallAttendees _viewModel;

    public VCallUniqueAttendee()
    {
        this.InitializeComponent();
    }

    public VCallUniqueAttendee( VMCallReport callReport )
    {
        this.InitializeComponent();

        this._callReport = callReport;
        this.DataContext = _viewModel = new VMCallAttendees( callReport );
    }

    /// <summary>
    /// Forwards the mass checkbox click so the view model can react to the changed unique-attendee
    /// selection.
    /// </summary>
    private void UniqueAttendeeMassCheckBoxClick( object sender, EventArgs e )
    {
        ( this.DataContext as VMCallAttendees ).UniqueCallAttendeesSelectionChanged();
    }

    private void ManageAccountAttendeesBtn_OnClick( object sender, RoutedEventArgs e )
    {
        // The hub is given the same object held in _viewModel, the one this control also uses as
        // its DataContext.
        VMUniqueAccountAttendeeHub vmUAAttendeeHub = new VMUniqueAccountAttendeeHub(_callReport, _viewModel);
        VAccountAttendeeHub uaAttendeeHub = new VAccountAttendeeHub();
        uaAttendeeHub.DataContext = vmUAAttendeeHub;
        Microsoft.UI.Xaml.Controls.Primitives.Popup caPopup = new Microsoft.UI.Xaml.Controls.Primitives.Popup();
        // A WinUI Popup needs a XamlRoot to be shown. No reference to the popup is kept here, and
        // nothing here closes it.
        caPopup.XamlRoot = App.XamlRoot;
        caPopup.Child = uaAttendeeHub;
        caPopup.DataContext = vmUAAttendeeHub;
        caPopup.IsOpen = true;
    }

    private void ManageUserAttendeesBtn_OnClick( object sender, RoutedEventArgs e )
    {
        VMUserAttendeeHub vmUAUserAttendeeHub = new VMUserAttendeeHub(_callReport, _viewModel);
        VUserAttendeeHub uaUserAttendeeHub = new VUserAttendeeHub();
        uaUserAttendeeHub.DataContext = vmUAUserAttendeeHub;
        Microsoft.UI.Xaml.Controls.Primitives.Popup cuPopup = new Microsoft.UI.Xaml.Controls.Primitives.Popup();
        cuPopup.XamlRoot = App.XamlRoot;
        cuPopup.Child = uaUserAttendeeHub;
        cuPopup.DataContext = vmUAUserAttendeeHub;
        cuPopup.IsOpen = true;
    }
}
