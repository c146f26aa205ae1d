/*
 * A popup control in which an event attendee signs on a canvas, shows any signature already
 * stored, and collects the signee name and a meal opt-in choice. The constructor sizes the control
 * from the window and wraps it in a dimming Border, and GetSignatureControl hands that Border to
 * the caller's Popup. On load, Init reads the attendee view model, starts the asynchronous image
 * load and enables drawing only when no signature time is stored. The pointer handlers draw line
 * segments per pointer id and shrink a remaining-length counter. Accept either saves a newly drawn
 * PNG through SignNow or, after Clear wiped a stored signature, calls ClearSignature.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MedicalEvent;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using static CommonServiceLocator.ServiceLocator;
using static SeltaVo.Metadata.ConstantsAPI;
using static SeltaVo.Settings.MessageCatalogConstants;
using static SeltaVo.View.Utility.ViewUtils;

namespace SeltaVo.View.Controls
{
    public sealed partial class EventAttendeeSignIn : UserControl
    {
        private readonly IMetadataProvider _metadataProvider = Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Returned to the host instead of the control itself. It dims everything outside the
        /// control because its thickness is the free space around it.
        /// </summary>
        public Border border = new Border();
        public Popup parentPopup;
        private bool enableSignatureCapture = false;
        /// <summary>
        /// Last drawn position per active pointer id. An entry exists only between press and
        /// release, so moves with no button held draw nothing.
        /// </summary>
        private Dictionary<uint, Point> _dicPoint = new Dictionary<uint, Point>();
        /// <summary>
        /// Set on the first exit from the canvas. The next move then re-anchors the stroke without
        /// drawing, so no segment bridges the path taken outside.
        /// </summary>
        private bool _exited;
        /// <summary>
        /// Stroke length still needed before Accept takes a new signature. Each drawn segment
        /// lowers it, and Clear resets it.
        /// </summary>
        private double _minLength = MINIMUM_SIGNATURE_LENGTH;
        private static int MINIMUM_SIGNATURE_POINTS = 15;
        /// <summary>
        /// Number of children the canvas has from XAML. Clear, Accept and the validity checks only
        /// count or remove children added after these.
        /// </summary>
        private int _initialChildrenOnCanvas;
        private VMEventAttendee _vmEventAttendee;
        private VMEventAttendeeSignIn _vm;
        private TortenexFlyout _clearWarnFlyout;
        private bool _existingSignature = false;

        /// <summary>
        /// The control is 60% of the window wide and 200 less than its height. The border adds
        /// width/5 on each side and 100 above and below. For a 1500×900 window: control 900×700,
        /// border 300+900+300 = 1500 wide and 100+700+100 = 900 high.
        /// </summary>
        public EventAttendeeSignIn(Popup parent, VMEventAttendeeSignIn vm)
        {
            _vm = vm;
            this.InitializeComponent();
            _initialChildrenOnCanvas = SignatureCanvas.Children.Count;
            this.Width = App.Window.Bounds.Width * 0.6;
            this.Height = App.Window.Bounds.Height - 200;
            this.parentPopup = parent;
            Brush blackBrush = new SolidColorBrush(Colors.Black);
            blackBrush.Opacity = .5;
            this.border.Name = "popUpBorder";
            this.border.BorderThickness = new Thickness(App.Window.Bounds.Width / 5, 100, App.Window.Bounds.Width / 5, 100);
            this.border.BorderBrush = blackBrush;
            this.border.Child = this;
        }

        /// <summary>
        /// Init must run before the combo index is set, because it is what assigns
        /// _vmEventAttendee.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            appBarCancel.Content = MessageManager.getMessageCatalogWithDefault("CANCEL", MSG_CAT_COMMON, "Cancel");
            appBarClear.Content = MessageManager.getMessageCatalogWithDefault("CLEAR", MSG_CAT_TABLET, "Clear");
            appBarAccept.Content = MessageManager.getMessageCatalogWithDefault("ACCEPT", MSG_CAT_TABLET, "Accept");
            this.Init();
            // Registered with handledEventsToo so a release anywhere in the control clears all
            // tracked pointers, even though the canvas handlers mark their events handled.
            this.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler(userControl_PointerReleased), true);
            // The canvas keeps a 4:1 ratio. At 800 wide it is 200 high, which puts SigX 105 from
            // its top.
            SignatureCanvas.Height = SignatureCanvas.ActualWidth / 4;
            SigX.Margin = new Thickness(10, SignatureCanvas.Height - 95, 0, 0);
            // With no stored signature, the combo shows index 1 when meal_opt_in__v is true and 0
            // otherwise. With a stored signature, the other case picks index 2.
            if (_vmEventAttendee != null && _vmEventAttendee.Model is MEventAttendee)
            {
                MEventAttendee ea = _vmEventAttendee.Model as MEventAttendee;
                if (String.IsNullOrEmpty(ea.signature__v))
                {
                    MealOptInCombo.SelectedIndex = ea.meal_opt_in__v == true ? 1 : 0;
                }
                else
                {
                    MealOptInCombo.SelectedIndex = ea.meal_opt_in__v == true ? 1 : 2;
                }
            }
        }

        private void userControl_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            this._exited = false;
            this._dicPoint.Clear();
        }

        /// <summary>
        /// Callers place the returned Border, not the control, in the Popup. The control stays
        /// reachable as the Border's child.
        /// </summary>
        public static Border GetSignatureControl(Popup parent, VMEventAttendeeSignIn vmEventAttendee)
        {
            return new EventAttendeeSignIn(parent, vmEventAttendee).border;
        }

        protected void Init()
        {
            // _vmEventAttendee must be set before loadSignature, which reads its stored signature.
            _vmEventAttendee = _vm.VMEventAttendee;
            _existingSignature = _vmEventAttendee.EventAttendee.signature_datetime__v != null;
            loadSignature();
            if (_existingSignature)
            {
                SignatureTime.Text = _vmEventAttendee.EventAttendee.signature_datetime__v.Value.ToString("f", LocalizationUtils.Culture);
                // A stored signature cannot be accepted again as is. Accept reappears only after
                // Clear.
                appBarAccept.Visibility = Visibility.Collapsed;
            }
            else
            {
                SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
            }

            // Each label keeps its XAML text when the metadata provider returns no definition for
            // that field.
            Field fieldDef = null;
            fieldDef = _metadataProvider.GetFieldDefn("address__v", "license__v", true);
            if (fieldDef != null)
            {
                licenseLabel.Text = fieldDef.Label;
            }
            fieldDef = _metadataProvider.GetFieldDefn("account__v", "specialty_1__v", true);
            if (fieldDef != null)
            {
                specialtyLabel.Text = fieldDef.Label;
            }
            fieldDef = _metadataProvider.GetFieldDefn("event_attendee__v", "signee__v", true);
            if (fieldDef != null)
            {
                signeeLabel.Text = fieldDef.Label;
            }
            // Without a meal_opt_in__v definition the combo and its caption are hidden.
            fieldDef = _metadataProvider.GetFieldDefn("event_attendee__v", "meal_opt_in__v", true);
            if (fieldDef != null)
            {
                MealOptInCombo.Visibility = Visibility.Visible;
                MealOptInComboTB.Visibility = Visibility.Visible;
                MealOptInComboTB.Text = fieldDef.Label;
            }
            else
            {
                MealOptInCombo.Visibility = Visibility.Collapsed;
                MealOptInComboTB.Visibility = Visibility.Collapsed;
            }

            DescribeObjectResult describeObjectResult = _metadataProvider.GetDescribeObjectResult("address__v");
            if (describeObjectResult != null)
            {
                addressLabel.Text = describeObjectResult.Label;
            }
            if (!_existingSignature)
            {
                this.enableSignatureCapture = true;
            }
            // Set last. saveSign later reads the view model back through DataContext.
            this.DataContext = _vm;
        }

        /// <summary>
        /// Renders the whole canvas, including XAML children and any loaded image, and converts the
        /// pixels to a base64 PNG. Any failure yields an empty string, which Accept rejects as
        /// invalid.
        /// </summary>
        private async Task<string> getSignatureValue()
        {
            string signValue = string.Empty;

            try
            {
                RenderTargetBitmap bitmap = new RenderTargetBitmap();
                // Render UIElement
                await bitmap.RenderAsync(SignatureCanvas);
                IBuffer pixelBuffer = await bitmap.GetPixelsAsync();
                signValue = await ImageConversionHelper.ConvertRawBmpToPngBase64(pixelBuffer, (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight);
            }
            catch (Exception)
            {

            }

            return signValue;
        }

        /// <summary>
        /// The exception is rethrown so that appBarButton_Click can show its message and keep the
        /// popup open.
        /// </summary>
        private void saveSign(String signValue, String signeeValue)
        {
            try
            {
                ((VMEventAttendeeSignIn)DataContext).VMEventAttendee.SignNow(signValue, signeeValue);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Init calls this without awaiting. The Viewbox is therefore added after Init returns,
        /// once decoding completes. An empty value, bad base64 or an undecodable image leaves the
        /// canvas without it.
        /// </summary>
        private async void loadSignature()
        {
            String _signatureStr = _vmEventAttendee.EventAttendee.signature__v;
            if(String.IsNullOrEmpty(_signatureStr))
            {
                return;
            }

            try
            {
                var _bytes = System.Convert.FromBase64String(_signatureStr);
                using (var _ras = new InMemoryRandomAccessStream())
                {
                    await _ras.WriteAsync(_bytes.AsBuffer());
                    await _ras.FlushAsync();

                    // The stream position is at the end after writing. Rewinding lets
                    // SetSourceAsync read the image from its first byte.
                    _ras.Seek(0);

                    Viewbox _viewBox = new Viewbox();
                    _viewBox.Stretch = Stretch.Uniform;

                    BitmapImage bitmapImage = new BitmapImage();
                    Image _image = new Image();

                    await bitmapImage.SetSourceAsync(_ras);
                    _image.Source = bitmapImage;
                    _viewBox.Child = _image;

                    SignatureCanvas.Children.Add(_viewBox);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// A segment is drawn only when ComputeDistance exceeds 4. Shorter moves leave the anchor
        /// in place, so they add up. If (10,10) to (12,12) measures under 4 nothing happens. If the
        /// next point (14,13) measures 5, a line runs from (10,10) to (14,13) and _minLength drops
        /// by 5.
        /// </summary>
        private void SignatureCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!this.enableSignatureCapture)
                {
                    return;
                }
                var pointerPoint = e.GetCurrentPoint(SignatureCanvas);
                if (_dicPoint.ContainsKey(pointerPoint.PointerId))
                {
                    if (_exited)
                    {
                        _dicPoint[pointerPoint.PointerId] = pointerPoint.Position;
                    }
                    else
                    {
                        Point newLoc = pointerPoint.Position;
                        Point old = _dicPoint[pointerPoint.PointerId];
                        double d = ViewUtils.ComputeDistance(newLoc, old);
                        if (d > 4)
                        {

                            Line line = new Line { X1 = old.X, Y1 = old.Y, X2 = newLoc.X, Y2 = newLoc.Y };
                            line.StrokeThickness = 4;
                            line.Stroke = new SolidColorBrush(Colors.Black);
                            SignatureCanvas.Children.Add(line);
                            _dicPoint[pointerPoint.PointerId] = newLoc;

                            // _minLength can go below zero on the last segment. It is only ever
                            // compared with zero.
                            if (_minLength > 0)
                            {
                                _minLength -= d;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleared after every move so that only the first move after an exit skips
                // drawing.
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!this.enableSignatureCapture)
                {
                    return;
                }
                var pointerPoint = e.GetCurrentPoint(SignatureCanvas);
                // A press only records the anchor. Nothing is drawn until the pointer moves more
                // than the threshold.
                _dicPoint[pointerPoint.PointerId] = pointerPoint.Position;
            }
            catch (Exception)
            {
            }
            finally
            {
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!this.enableSignatureCapture)
                {
                    return;
                }
                var pointerPoint = e.GetCurrentPoint(SignatureCanvas);
                // Ends the stroke for this pointer, so its later moves draw nothing.
                _dicPoint.Remove(pointerPoint.PointerId);
            }
            catch (Exception)
            {
            }
            finally
            {
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!this.enableSignatureCapture)
                {
                    return;
                }
                // Only give the handler the first time we exit the area
                if (_exited)
                {
                    return;
                }
                _exited = true;
                var pointerPoint = e.GetCurrentPoint(SignatureCanvas);
            }
            catch (Exception)
            {
            }
            finally
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The confirmation flyout is built on the first click and reused. Only its placement
        /// target changes on later clicks.
        /// </summary>
        private void BtnClear_Click(Object sender, RoutedEventArgs e)
        {
            if (_clearWarnFlyout == null)
            {
                _clearWarnFlyout = new TortenexFlyout
                {
                    IsOpen = false
                };

                var panel = new StackPanel();
                var panel1 = new StackPanel();
                panel1.Orientation = Orientation.Horizontal;
                panel1.HorizontalAlignment = HorizontalAlignment.Right;

                panel.Children.Add(new TextBlock
                {
                    Text = MessageManager.getMessageCatalogWithDefault(MSG_TABLET_CLEAR_SIGNATURE, MSG_CAT_TABLET, "Are you sure you wish to clear the signature?"),
                    Style = Application.Current.Resources["FlyoutTitle"] as Style,
                    Margin = new Thickness(5)
                });

                var noButton = new Button
                {
                    Content = MessageManager.getMessageCatalogWithDefault(MSG_COMMON_NO, MSG_CAT_TABLET, "No"),
                    Style = Application.Current.Resources["PushbuttonCaption"] as Style,
                    Margin = new Thickness(5),
                    Background = (Application.Current.Resources["ColorE"] as SolidColorBrush)
                };
                noButton.Tapped += (s, arg) =>
                {
                    _clearWarnFlyout.IsOpen = false;
                };
                AutomationProperties.SetAutomationId(noButton, "NoButton");
                panel1.Children.Add(noButton);

                var yesButton = new Button
                {
                    Content = MessageManager.getMessageCatalogWithDefault(MSG_COMMON_YES, MSG_CAT_TABLET, "Yes"),
                    Style = Application.Current.Resources["PushbuttonCaption"] as Style,
                    Margin = new Thickness(5),
                    Background = (Application.Current.Resources["ColorV"] as SolidColorBrush)
                };
                AutomationProperties.SetAutomationId(yesButton, "ClearSignature");
                yesButton.Tapped += (s, arg) =>
                {
                    _clearWarnFlyout.IsOpen = false;
                    // Accept was hidden by Init when a stored signature exists. Clearing makes it
                    // available again.
                    if (appBarAccept.Visibility.Equals(Visibility.Collapsed))
                    {
                        appBarAccept.Visibility = Visibility.Visible;
                    }
                    // Children are removed from the end down to the XAML count, so the indices not
                    // yet visited stay valid. This also removes a loaded stored signature image.
                    for (int i = SignatureCanvas.Children.Count - 1; i >= _initialChildrenOnCanvas; i--)
                    {
                        SignatureCanvas.Children.Remove(SignatureCanvas.Children[i]);
                    }
                    _minLength = MINIMUM_SIGNATURE_LENGTH;
                    enableSignatureCapture = true;

                    //clean time
                    SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
                };
                panel1.Children.Add(yesButton);

                panel.Children.Add(panel1);
                _clearWarnFlyout.Content = panel;
                _clearWarnFlyout.BorderBrush = Application.Current.Resources["ColorF"] as SolidColorBrush;
            }
            _clearWarnFlyout.PlacementTarget = sender as FrameworkElement;
            _clearWarnFlyout.IsOpen = true;
        }

        /// <summary>
        /// Checks run in this order: the cleared stored signature, signature validity with any meal
        /// error appended, then the meal error alone. Saving happens only when all of them pass.
        /// </summary>
        private async void appBarButton_Click(object sender, RoutedEventArgs e)
        {
            // dynamic lets the selected item's Data property be read at run time whatever the item
            // type is.
            dynamic dyn = MealOptInCombo.SelectedItem;
            string optError = this.MealOptInErrorMsg(dyn);

            // This branch is taken when a stored signature existed and Clear removed everything
            // added, including the loaded image, with nothing drawn since. It stores the meal
            // choice and calls ClearSignature instead of saving a new image.
            if (SignatureCanvas.Children.Count - _initialChildrenOnCanvas == 0 && _existingSignature)
            {
                if (String.IsNullOrEmpty(optError))
                {
                    MEventAttendee ea = _vmEventAttendee.Model as MEventAttendee;
                    ea.meal_opt_in__v = dyn.Data;
                    _vmEventAttendee.ClearSignature();
                    this.parentPopup.IsOpen = false;
                }
                else
                {
                    await this.ShowErrorMessageDlg(String.Empty, optError);
                }
                return;
            }
            var signValue = await getSignatureValue();
            String signeeValue;

            // A new signature is rejected when the required stroke length is not reached, when
            // fewer added children than ConstantsAPI.MINIMUM_SIGNATURE_POINTS exist, when
            // rendering failed, or when the PNG string exceeds MAXIMUM_SIGNATURE_STRING_LENGTH.
            if (_minLength > 0 || SignatureCanvas.Children.Count - _initialChildrenOnCanvas < SeltaVo.Metadata.ConstantsAPI.MINIMUM_SIGNATURE_POINTS || string.IsNullOrEmpty(signValue) || signValue.Length > MAXIMUM_SIGNATURE_STRING_LENGTH)
            {
                String errMsg = MessageManager.getMessageCatalogWithDefault(MSG_TABLET_INVALID_SIGNATURE, MSG_CAT_TABLET,
                            MSG_DEF_TABLET_INVALID_SIGNATURE);
                String errMsg2 = MessageManager.getMessageCatalogWithDefault(MSG_TABLET_INVALID_SIGNATURE2, MSG_CAT_TABLET,
                            MSG_DEF_TABLET_INVALID_SIGNATURE2);
                if (!String.IsNullOrEmpty(optError))
                {
                    errMsg2 = errMsg2 + Environment.NewLine + optError;
                }
                await this.ShowErrorMessageDlg(errMsg, errMsg2);
                return;
            }

            if (!String.IsNullOrEmpty(optError))
            {
                await this.ShowErrorMessageDlg(String.Empty, optError);
                return;
            }

            // The popup closes only after saving succeeds, so a failure inside saveSign is shown
            // in an error dialog.
            // The meal choice is written only when the option is shown; otherwise the model keeps
            // its current value.
            if (_vm.ShowMealOption)
            {
                // The meal value is written to the model before saveSign. If saving throws, the
                // model keeps this value while the popup stays open.
                MEventAttendee ea = _vmEventAttendee.Model as MEventAttendee;
                ea.meal_opt_in__v = dyn.Data;
            }

            signeeValue = signeeField.Text;
            try
            {
                saveSign(signValue, signeeValue);
            }
            catch (Exception ex)
            {
                await this.ShowErrorMessageDlg(String.Empty, ex.Message);
                return;
            }
            this.parentPopup.IsOpen = false;
        }

        /// <summary>
        /// Returns an empty string when the meal option is hidden. Otherwise a selection whose Data
        /// is non-null is required.
        /// </summary>
        private string MealOptInErrorMsg(dynamic dyn)
        {
            if (!_vm.ShowMealOption)
            {
                return string.Empty;
            }

            if (dyn == null || dyn.Data == null)
            {
                return MessageManager.getMessageCatalogWithDefault("MEAL_OPT_IN_ERROR", MSG_CAT_EM, "Please opt in or out of receiving a meal");
            }

            return string.Empty;
        }

        private async Task ShowErrorMessageDlg(string title, string content)
        {
            var messageDlg = new MessageDialog(content, title);
            // In a desktop WinUI app a MessageDialog must be tied to the window handle before
            // ShowAsync.
            WinRT.Interop.InitializeWithWindow.Initialize(messageDlg, App.WindowHandle);
            UICommand btnOk = new UICommand()
            {
                Label = MessageManager.getMessageCatalogWithDefault(MSG_COMMON_OK, MSG_CAT_COMMON, "OK")
            };
            messageDlg.Commands.Add(btnOk);
            await messageDlg.ShowAsync();
        }

        /// <summary>
        /// Closes without saving the signature. Meal values already written by MealOptIn_Tapped
        /// stay in the model.
        /// </summary>
        private void appBarCancel_Click(object sender, RoutedEventArgs e)
        {
            this.parentPopup.IsOpen = false;
        }

        /// <summary>
        /// Writes the checkbox state straight to the model on each tap, independent of Accept.
        /// </summary>
        private void MealOptIn_Tapped(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            (_vmEventAttendee.Model as MEventAttendee).meal_opt_in__v = cb.IsChecked.Value;
        }
    }
}
