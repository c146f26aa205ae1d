using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Controls.SignatureCtrl;
using SeltaVo.ViewModel.Email;
using Tortenex.CrmDesktop.Services;


namespace SeltaVo.View.Controls.Email
{
    public sealed partial class OptInSignature : Microsoft.UI.Xaml.Controls.UserControl
    {
        private VMOptInSignature _vm;
        private Popup _popup;
        private Popup _manageEmailPopup;

        /// <summary>
        /// When popup is null, the control is hosted as a page, and closing goes back through the
        /// navigation service instead of closing a popup.
        /// </summary>
        public OptInSignature(VMOptInSignature vmOptInSignature, Popup popup)
        {
            _popup = popup;
            _vm = vmOptInSignature;
            // DataContext is set before InitializeComponent so the language list bindings resolve
            // against the view model from the start.
            DataContext = _vm;
            this.InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Sizing runs on load because Width and the window bounds are known only once the
            // control is in the visual tree.
            AdjustSignatureBoxSize();
            AdjustBackGroundColorForPopup();
            PopulateEmailAddresses();
            // The callback keeps HasSignatureData in step with the strokes so that ValidateInputs
            // can reject a save with an empty signature.
            this.OptInSignatureBox.ReportStrokesChanged = OnSignatureStrokesChanged;
            this.OptInSignatureBox.SetOptions(false, true);
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            LanguageListBox.SelectionChanged -= LanguageListBox_SelectionChanged;
        }

        private void AdjustBackGroundColorForPopup()
        {
            // The surface brush applies only when hosted in a popup. A page keeps its inherited
            // background.
            if (_popup != null
                && Resources.TryGetValue("DialogSurfaceBrushForPopup", out object colorObj))
            {
                WholeGrid.Background = colorObj as SolidColorBrush;
            }
        }

        private void AdjustSignatureBoxSize()
        {
            if (_popup != null)
            {
                // This may be the most reliable way to adjust the size of the signature UI. However what we really want is the
                // allowable viewing distance between the screen position of the signature UI left edge and the screen left edge. i.e. the width
                // of the popup is not constrained however it cannot beyond the screen width, the constrain is on the popup's left edge to the screen
                // left edge and screen top edge.
                this.OptInSignatureBox.Width = Width * 0.85;
            }
            else
            {
                // As a page, the box takes two thirds of the window, so a window 1200 wide gives a
                // box of about 804.
                this.OptInSignatureBox.Width = App.Window.Bounds.Width * 0.67;
            }
        }

        private void ManageEmailPopup_Closed(object sender, object e)
        {
            // The handler is removed because each Manage Emails click creates a new popup and
            // subscribes afresh. A stale subscription would refresh the list again.
            _manageEmailPopup.Closed -= ManageEmailPopup_Closed;

            // update the email ComboBox
            PopulateEmailAddresses();
        }

        private void PopulateEmailAddresses()
        {
            var emailInfoList = _vm.PopulateEmailAddresses();

            this.EmailComboBox.ItemsSource = emailInfoList;

            if (emailInfoList.Count > 0)
            {
                if (_vm.InitialEmail == null)
                {
                    this.EmailComboBox.SelectedIndex = 0;
                }
                else
                {
                    // A match at index 0 is handled by the else branch, which also selects 0, so
                    // any address not in the list falls back to the first entry.
                    var positionInEmailList = emailInfoList.IndexOf(_vm.InitialEmail);

                    if (positionInEmailList > 0)
                    {
                        this.EmailComboBox.SelectedIndex = positionInEmailList;
                    }
                    else
                    {
                        this.EmailComboBox.SelectedIndex = 0;
                    }
                }
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!_vm.ValidateInputs(out var errorMsg))
            {
                // it seems inform webview when userinput is blocked is good to give inforamtion in UI instead
                // of showing a modal dialog.
                GiveCannotSaveSignatureWarning(errorMsg, sender);
                return;
            }

            // The signature box owns the save sequence. It is given the view model's save routine
            // and CloseAfterGoodSave, so the dialog only closes after a save that succeeds.
            OptInSignatureBox.ToSave(_vm.SaveOptInData, CloseAfterGoodSave, false, sender as UIElement);
        }

        private void OnSignatureStrokesChanged(bool hasStrokes)
        {
            _vm.HasSignatureData = hasStrokes;
        }

        private void GiveCannotSaveSignatureWarning(string errorMsg, object sender)
        {
            TortenexMessageOK vmOK = new TortenexMessageOK(errorMsg);
            vmOK.Show(sender);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The signature is cleared on cancel so strokes don't carry over into the next time
            // the dialog opens.
            OptInSignatureBox.ToClear(false);
            CloseCtrl();
        }

        /// <summary>
        /// Order matters here. SuccessInfoBar is built before the control closes, so whoever opened
        /// the dialog can read it after the popup closes or navigation goes back.
        /// </summary>
        private void CloseAfterGoodSave()
        {
            // reset states
            OptInSignatureBox.ToClear(false);
            _vm.CustomCloseAction?.DoAction();

            PrepareSuccessInfoBar();

            CloseCtrl();
        }

        private void CloseCtrl()
        {
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
            else
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().GoBack(); 
            }
        }

        public InfoBar SuccessInfoBar { get; private set; } = null;

        private void PrepareSuccessInfoBar()
        {
            // Clearing the property keeps an InfoBar left over from an earlier save from being
            // shown again when no message is wanted.
            if (!_vm.ShowSuccessInfoBar)
            {
                SuccessInfoBar = null;
                return;
            }

            var infoBar = new InfoBar
            {
                Title = string.Empty,
                Message = _vm.ConsentChangesSavedMessage,
                Severity = InfoBarSeverity.Success,
                IsOpen = true,
                IsClosable = true,
                HorizontalAlignment = HorizontalAlignment.Right,
                MaxWidth = 432,
                MinWidth = 432,

                Margin = new Thickness(16, 0, 16, 0),
            };

            SuccessInfoBar = infoBar;
            InfoBarTimeoutHelper.AttachTimeout(infoBar);
        }


        private void LanguageListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshing the itemsource will cause the selection to go to null (as you can't have null as a selected item)
            // so on load the selection is restored from the view model.
            if (LanguageListBox.SelectedIndex < 0 && _vm.SelectedLanguage != null)
            {
                LanguageListBox.SelectedIndex = _vm.Languages.IndexOf(_vm.SelectedLanguage);
            }


            // Remove before adding so that repeated Loaded events, such as each time the flyout
            // opens, leave exactly one SelectionChanged handler attached.
            LanguageListBox.SelectionChanged -= LanguageListBox_SelectionChanged;
            LanguageListBox.SelectionChanged += LanguageListBox_SelectionChanged;
        }

        // The ManageEmailMenu handler function is hooked to the ManageEmails button in the XAML ( Click="ManageEmailMenu_Tapped" )
        private void ManageEmailMenu_Tapped(object sender, RoutedEventArgs e)
        {
            // A null result means no popup was created, so nothing is subscribed or opened.
            _manageEmailPopup = ApprovedEmailUtils.ManageEmailAddressesPopup(_vm.Account, false, null, null, true);
            if (_manageEmailPopup != null)
            {
                _manageEmailPopup.Closed += ManageEmailPopup_Closed;
                _manageEmailPopup.IsOpen = true;
            }
        }

        private void ConsentTextBoxId_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                // Every keystroke is copied to the view model, so validation always sees the
                // current paper consent ID.
                _vm.PaperConsentIdData = textBox.Text;
            }
        }

        private void LanguageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The flyout is hidden on a later dispatcher pass, which lets the TwoWay SelectedItem
            // binding finish updating the view model before the list is torn down.
            DispatcherQueue.TryEnqueue(() =>
            {
                appBarDisclaimerLanguage.Flyout?.Hide();
            });
        }
    }
}
