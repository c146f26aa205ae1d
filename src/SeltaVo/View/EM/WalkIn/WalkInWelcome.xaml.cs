/*
 * Runs the full-window walk-in welcome screen and decides which of its sign-in and register
 * buttons to show. The view model supplies the shared data batch, the unsigned-attendee count and
 * the brand image. Sign-in and register each open a popup built on that batch, and closing the
 * sign-in popup refreshes the buttons. The brand image is resized from the window on load and on
 * every window resize.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Threading.Tasks;
using SeltaVo.ViewModel.EM.WalkIn;

namespace SeltaVo.View.EM.WalkIn;

public sealed partial class WalkInWelcome : UserControl
{
    private VMWalkInWelcome _vm;
    private Popup _popup;
    public WalkInWelcome(VMWalkInWelcome vm, Popup popup) {
        IsReadyToExit = false;
        _popup = popup;
        _vm = vm;
        this.DataContext = vm;
        this.InitializeComponent();
    }
    /// <summary>
    /// Stays false until the unlock succeeds, and is set just before the popup closes.
    /// </summary>
    public bool IsReadyToExit { get; private set; }
    void Lock_Tapped(object sender, TappedRoutedEventArgs e) {
        // The view model decides whether unlocking succeeds; only then does it call back
        // UnlockSuccessAction.
        _vm.ToUnlockWelcomePage(UnlockSuccessAction);
    }
    void UnlockSuccessAction() {
        IsReadyToExit = true;
        _popup.IsOpen = false;
    }

    async void WalkInWelcomeSP_Loaded(object sender, RoutedEventArgs e) {
        WalkInWelcomeSP.Width = App.Window.Bounds.Width;
        WalkInWelcomeSP.Height = App.Window.Bounds.Height;
        AdjustButtonStylesAndVisibilities();
        await SetImageSourceAndSize();
        // Removing before adding keeps exactly one subscription if Loaded fires more than once.
        App.Window.SizeChanged -= Current_SizeChanged;
        App.Window.SizeChanged += Current_SizeChanged;
    }

    void WalkInWelcomeSP_Unloaded(object sender, RoutedEventArgs e) {
        App.Window.SizeChanged -= Current_SizeChanged;
        // Loaded and Unloaded are detached too, so loading this control again runs none of this
        // setup.
        WalkInWelcomeSP.Loaded -= WalkInWelcomeSP_Loaded;
        WalkInWelcomeSP.Unloaded -= WalkInWelcomeSP_Unloaded;
    }

    async void Current_SizeChanged(object sender, WindowSizeChangedEventArgs args) {
        WalkInWelcomeSP.Width = App.Window.Bounds.Width;
        WalkInWelcomeSP.Height = App.Window.Bounds.Height;
        await SetImageSourceAndSize();
    }

    async Task SetImageSourceAndSize() {
        // The delay lets layout run before the button panel is measured.
        await Task.Delay(100);
        Windows.Foundation.Rect rect = SeltaVo.View.Utility.ViewUtils.GetElementRect(TheButtonsSP);
        // Image height is the space below the buttons minus a 32 margin, and width is 5/3 of it: a
        // window 1080 high with buttons ending at 600 gives 448 by about 746.7. If the buttons
        // reach the bottom, 450 by 750 is used.
        double height = App.Window.Bounds.Height - rect.Bottom - 32;
        if (height <= 0 ) {
            height = 450;
        }
        double width = height * 5/3;
        BrandImage.Height = height;
        BrandImage.Width = width;
        BrandImage.Source = _vm.BrandPic;
    }

    async void SigInBtn_Tapped(object sender, TappedRoutedEventArgs e) {
        ShowWalkInNameCards();
    }

    void RegisterBtn_Tapped(object sender, TappedRoutedEventArgs e) {
        // Light dismiss is off, so taps outside the register popup do not close it.
        Popup loginPopup = new Popup { 
            XamlRoot = App.XamlRoot,
            IsLightDismissEnabled = false,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalOffset = 0,
            HorizontalOffset = 0
        };
        WalkInRegister walkInRegister = new WalkInRegister(new VMWalkInRegister(_vm.DataBatch, false), loginPopup);   

        loginPopup.Child = walkInRegister;
        loginPopup.IsOpen = true;
    }

    void ShowWalkInNameCards() {
        // The closed callback refreshes the unsigned count so the buttons reflect new sign-ins.
        SeltaVo.View.EM.General.GenericPagePopup popup = new SeltaVo.View.EM.General.GenericPagePopup( new WalkInAttendeeNameCards(new VMWalkInNameTiles(_vm.DataBatch)),
            WalkInNameTiles_Closed);
        popup.Show(false);
    }
    void WalkInNameTiles_Closed(object sender) {
        _vm.UpdateUnsignedAttendees();
        AdjustButtonStylesAndVisibilities();
    }

    void AdjustButtonStylesAndVisibilities() {
        if (_vm == null) {
            return;
        }
        // With registration allowed, register always shows and takes the active style when it is
        // the only button. Sign-in shows only while unsigned attendees remain.
        if (_vm.ShowRegisterButton) {
            if (_vm.UnsignedAttendeeCount > 0) {
                SignInButton.Visibility = Visibility.Visible;
                RegisterButton.Visibility = Visibility.Visible;
                RegisterButton.Style = Application.Current.Resources["SunriseButtonStyle"] as Style;
            } else {
                SignInButton.Visibility = Visibility.Collapsed;
                RegisterButton.Visibility = Visibility.Visible;
                RegisterButton.Style = Application.Current.Resources["SunriseActiveButtonStyle"] as Style;
            }
        } else {
            SignInButton.Visibility = (_vm.UnsignedAttendeeCount > 0  ? Visibility.Visible : Visibility.Collapsed);
            RegisterButton.Visibility = Visibility.Collapsed;
        }
        // With neither button visible, the sign-in-or-register prompt is blanked.
        if (SignInButton.Visibility == Visibility.Collapsed && RegisterButton.Visibility == Visibility.Collapsed) {
            SignInOrRegTxtBx.Text = string.Empty; 
        }
    }
}
