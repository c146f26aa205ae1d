/*
 * Shows a setup page, hosted as a generic page popup, where the event logo and name are chosen
 * before walk-in registration. Cancel and Continue both set EndResult to this control and close
 * PopupHandle. The opener tells them apart by IsContinueToWelcomeCtrl, which only Continue sets to
 * true, after a mini sync of attendees and saving the view model's data. Brand pictures are
 * prepared on load and offered in a flyout, and a picked logo replaces the view model's selected
 * image when that flyout closes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.EM.WalkIn;

public sealed partial class WalkInSetup : UserControl, View.EM.General.IGenericPagePopup
{
    /// <summary>
    /// ViewModel
    /// </summary>
    private ViewModel.EM.WalkIn.VMWalkInSetup _vm;

    public WalkInSetup(ViewModel.EM.WalkIn.VMWalkInSetup vm)
    {
        IsContinueToWelcomeCtrl = false;
        _vm = vm;
        DataContext = _vm;
        InitializeComponent();
    }

    /// <summary>
    /// Get event logo
    /// </summary>
    public BitmapImage GetBrandImage()
    {
        return _vm.SelectedBitmapImage;
    }

    public bool IsContinueToWelcomeCtrl { get; private set; }

    private void CancelButtonTapped(object sender, TappedRoutedEventArgs e)
    {
        IsContinueToWelcomeCtrl = false;
        EndResult = this;
        // Without an assigned popup handle, only the result fields change.
        if (PopupHandle != null)
        {
            PopupHandle.IsOpen = false;
        }
    }

    private async void ContinueButtonTapped(object sender, TappedRoutedEventArgs e)
    {
        // The ring masks the Continue button while the sync runs and stops before the data is
        // saved.
        Controls.ConnectedMode.MaskInputProgressRing prog = new(NextContinueBtn, 0, 35);
        prog.StartProgressRing();

        await _vm.GetLatestAttendeesByMiniSync();

        prog.StopProgressRing();
        _vm.SaveData();
        IsContinueToWelcomeCtrl = true;
        EndResult = this;
        if (PopupHandle != null)
        {
            PopupHandle.IsOpen = false;
        }
    }

    /// <summary>
    /// Prepares the brand pictures once the view is loaded.
    /// </summary>
    private void MainGrid_Loaded(object sender, RoutedEventArgs e)
    {
        _vm.PrepareBrandPictures();
    }

    /// <summary>
    /// Shows the available brand pictures in a flyout to pick the event logo
    /// </summary>
    private void MoreImages_Tapped(object sender, TappedRoutedEventArgs e)
    {
        SeltaVo.View.Controls.TortenexFlyout flyout = new();
        // The selector gets the flyout so it can close it as soon as a logo is picked.
        flyout.Content = new WalkInSelectLogos(_vm.BrandPictures, flyout);
        // Use same with as current MaxWidth for the image presenter in the screen
        flyout.MaxWidth = BrandImage.MaxWidth;
        flyout.PlacementTarget = BrandImage;
        flyout.Placement = PlacementMode.Bottom;
        flyout.VerticalOffset = 8;
        flyout.HorizontalOffset = 0;
        flyout.Closed += FlyoutClosed;
        flyout.IsOpen = true;
    }

    private void FlyoutClosed(object sender, object e)
    {
        // A flyout closed without a pick leaves SelectedLogo null, so the currently selected image
        // is kept.
        BitmapImage img = ((sender as SeltaVo.View.Controls.TortenexFlyout).Content as WalkInSelectLogos).SelectedLogo;
        if (img != default(BitmapImage))
        {
            _vm.SelectedBitmapImage = img;
        }
    }

    private void EditName_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Pushes each keystroke to the bound view model property at once rather than waiting for
        // the binding's own update trigger.
        var exp = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
        if (exp != null)
        {
            exp.UpdateSource();
        }
    }

    public Popup PopupHandle { get; set; }

    public object EndResult { get; set; }
}
