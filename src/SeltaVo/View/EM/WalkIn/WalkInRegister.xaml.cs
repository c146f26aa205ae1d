/*
 * Hosts a walk-in registration form inside a caller-supplied Popup, with the view model as data
 * context. Completing registration first asks the view model to populate and validate the inputs.
 * On success it opens a signature page in a generic page popup, and only a returned signature sets
 * IsRegistrationFinish to true and closes the host popup. Going back closes the popup with the
 * flag false. The cover and form grids are sized to the window bounds on load, and a window
 * SizeChanged handler keeps them in step until the cover grid unloads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Settings;

namespace SeltaVo.View.EM.WalkIn;

public sealed partial class WalkInRegister : UserControl
{
    private readonly Popup _popup = null;
    private ViewModel.EM.WalkIn.VMWalkInRegister _vm = null;

    public WalkInRegister(ViewModel.EM.WalkIn.VMWalkInRegister vm, Popup popup)
    {
        _vm = vm;
        _popup = popup;
        DataContext = _vm;
        // Starts false so a caller reading it after the popup closes sees false unless the
        // signature step completed.
        this.IsRegistrationFinish = false;
        InitializeComponent();
    }

    public bool IsRegistrationFinish { get; private set; }


    private void CompleteRegBtn_Click(object sender, RoutedEventArgs e)
    {
        // When validation fails, the form stays open and a full-page REQUIRED_FIELDS message is
        // shown instead.
        if (_vm.PopulateDataAndCheckInputs())
        {
            LaunchWalkInSignature();
        }
        else
        {
            ConnectedMode.EMUtils.ShowFullPageMessage(MessageManager.getMessageCatalogWithDefault("REQUIRED_FIELDS", MessageCatalogConstants.MSG_CAT_EM, "Please fill in all required fields"));
        }
    }

    private void LaunchWalkInSignature()
    {
        // The signature view model gets an attendee created by the register view model plus its
        // DataBatch.
        WalkInSignature walkInSignature = new(new ViewModel.EM.WalkIn.VMWalkInSignature(_vm.CreateVMEventAttendee(), _vm.DataBatch, true, true));        
        var popup = new View.EM.General.GenericPagePopup(walkInSignature, WalkInSignaturePopup_Closed);
        popup.Show(false);
    }
    
    private void WalkInSignaturePopup_Closed(object returnedObj)
    {
        // Closing the signature page without a signature leaves this popup open, so the user can
        // sign again or go back.
        WalkInSignature walkInSignature = returnedObj as WalkInSignature;
        if (walkInSignature != null && walkInSignature.HasSignature == true)
        {            
            this.IsRegistrationFinish = true;
            _popup.IsOpen = false;
        }
    }
    
    private async void WalkInRegister_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement)
        {
            return;
        }
        (sender as FrameworkElement).Width = App.Window.Bounds.Width;
        (sender as FrameworkElement).Height = App.Window.Bounds.Height;
        // Input controls are prepared only after the element has been sized to the window.
        await _vm.PrepareInputCtrlsAsync();
    }

    private void WalkInRegister_UnLoaded(object sender, RoutedEventArgs e)
    {
        // Detaches the grid's own load handlers so later load and unload events no longer run
        // them.
        WalkInRegisterGrid.Unloaded -= WalkInRegister_UnLoaded;
        WalkInRegisterGrid.Loaded -= WalkInRegister_Loaded;
    }

    private async void GoBack_Tapped(object sender, TappedRoutedEventArgs e)
    {
        this.IsRegistrationFinish = false;
        _popup.IsOpen = false;
    }

    private void CoverUpGrid_Loaded(object sender, RoutedEventArgs e)
    {
        (sender as FrameworkElement).Width = App.Window.Bounds.Width;
        (sender as FrameworkElement).Height = App.Window.Bounds.Height;
        // Removing before adding keeps exactly one subscription even if the cover grid loads more
        // than once.
        App.Window.SizeChanged -= Current_SizeChanged;
        App.Window.SizeChanged += Current_SizeChanged;
    }

    /// <summary>
    /// In window size changed event, change sizes for CoverUpGrid and WalkInRegisterGrid
    /// </summary>
    private void Current_SizeChanged(object sender, WindowSizeChangedEventArgs args)
    {
        // Both grids track the new bounds, so the cover and the form keep filling the resized
        // window.
        CoverUpGrid.Width = App.Window.Bounds.Width;
        CoverUpGrid.Height = App.Window.Bounds.Height;
        WalkInRegisterGrid.Width = App.Window.Bounds.Width;
        WalkInRegisterGrid.Height = App.Window.Bounds.Height;
    }

    private void CoverUpGrid_UnLoaded(object sender, RoutedEventArgs e)
    {
        CoverUpGrid.Loaded -= CoverUpGrid_Loaded;
        CoverUpGrid.Unloaded -= CoverUpGrid_UnLoaded;
        // Unsubscribing here stops the window from calling into this control after it leaves the
        // tree.
        App.Window.SizeChanged -= Current_SizeChanged;
    }
}
