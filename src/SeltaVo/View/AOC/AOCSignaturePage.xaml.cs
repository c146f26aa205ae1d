/*
 * Captures a handwritten signature on a canvas for the record held by _vmAOC, shows any signature
 * already stored on it, and saves new ink as a base64 PNG. OnNavigatedTo takes a VMAOCSignature,
 * notes how many children the canvas already holds, decodes any stored signature onto the canvas,
 * and sets up the time text, receipt checkbox and logo picker. The pointer handlers draw line
 * segments per pointer id while capture is enabled, and subtract each segment from a remaining
 * minimum length. The accept button renders the canvas, checks limits and validation, saves and
 * opens the next item. Clear removes only the children above the initial count.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Metadata.SeltaVo.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.AOC;
using WinUIEx;
using Windows.UI.Popups;
using Windows.Foundation;
using Tortenex.CrmDesktop.ValroNor;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using CommonServiceLocator;

namespace SeltaVo.View.AOC
{
    public sealed partial class AOCSignaturePage : Page, IModalPage
    {
        /// <summary>
        /// Built only when there are several product images and the picklist setting is on;
        /// enableGraphicPick uses its null state to know whether the logo acts as a picker.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.Flyout _graphicPickList;
        /// <summary>
        /// True when the record has both a signature date and non-empty signature text; it decides
        /// the time shown, whether clear starts enabled, and whether accepting with nothing drawn
        /// clears the stored signature.
        /// </summary>
        private bool _existingSignature;
        /// <summary>
        /// Set by PointerExited and reset by every other pointer handler; while set, the next move
        /// of a tracked pointer only moves its start point, so no line bridges the path taken
        /// outside the canvas.
        /// </summary>
        private bool _exited;

        /// <summary>
        /// Last drawn position for each pointer id pressed on the canvas, so several pointers draw
        /// separate strokes.
        /// </summary>
        private Dictionary<uint, Point> _dicPoint = new Dictionary<uint, Point>();
        /// <summary>
        /// Stroke length still needed; each drawn segment subtracts its distance until this reaches
        /// zero or below, and clearing restores the constant.
        /// </summary>
        private double _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
        /// <summary>
        /// Children at this index and above are signature content and can be cleared; those below
        /// come from the markup and are never removed.
        /// </summary>
        private int _initialChildrenOnCanvas;

        private VMAOCSignature _vm;
        private VMAOC _vmAOC;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public AOCSignaturePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The title is the sign message from the message manager; the parameter is not used.
        /// </summary>
        public string GetTitle(object parameter)
        {
            return TabletMessageManager.GetSignMessage();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Taken before loadSignature runs, so the stored signature image lands above this
            // count and is cleared along with new ink.
            _initialChildrenOnCanvas = SignatureCanvas.Children.Count;

            // The navigation parameter must be a VMAOCSignature; the next line dereferences it.
            _vm = (e.Parameter as VMAOCSignature);
            _vmAOC = _vm.VMAOC;
            _existingSignature = (_vmAOC.AOC.signature_date__v != null && !String.IsNullOrEmpty(_vmAOC.AOC.signature__v));
            // loadSignature is async void and not awaited, so the stored image can appear on the
            // canvas after this method has returned.
            loadSignature();

            _vm.InitLabels();

            if (_existingSignature)
            {
                // Value is safe here because _existingSignature requires a non-null date; "f"
                // gives the full date with short time in the app culture.
                SignatureTime.Text = _vmAOC.AOC.signature_date__v.Value.ToString("f", LocalizationUtils.Culture);
            }
            else
            {
                SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
            }

            // Clear starts enabled only when there is a stored signature to remove.
            BtnClear.IsEnabled = _existingSignature;

            // The receipt checkbox shows only when the field exists in metadata and is editable,
            // and takes the field's label.
            var recRcptField = _metadataProvider.GetObjectField("request_receipt__v", "content_acknowledgement__v", true);
            if (recRcptField != null && recRcptField.Editable)
                ChkRecreateRcpt.Content = recRcptField.Label;
            else
                ChkRecreateRcpt.Visibility = Visibility.Collapsed;

            initLogo();

            if (string.IsNullOrEmpty(_vm.Disclaimer))
            {
                Disclaimer.Visibility = Visibility.Collapsed;
            }

            // Set only for a new signature; with a stored one, capture stays as the view model has
            // it until a confirmed clear turns it on.
            if (_existingSignature == false)
            {
                _vm.EnableSignatureCapture = true;
            }

            // Bound last, after labels and flags are in place.
            DataContext = _vm;

        }

        /// <summary>
        /// With one or no product image the logo is left alone; with more, the setting decides
        /// between a picker flyout and a disabled logo.
        /// </summary>
        private void initLogo()
        {
            if (_vm.ProductImages.Count > 1)
            {
                if (TortenexSettings.GetBooleanWithDefault("enable_signature_graphic_picklist__v", "Enable_Signature_Graphic_Picklist", MessageCatalogConstants.MSG_CAT_TABLET, false))
                {
                    _graphicPickList = new Flyout
                    {
                        AreOpenCloseAnimationsEnabled = false,
                        FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style
                    };

                    SignatureSwapImage swapImage = new SignatureSwapImage();
                    swapImage.ProductImageListView.ItemsSource = _vm.ProductImages;

                    // Preselects the list item whose content path matches the current logo; no
                    // match leaves nothing selected.
                    if (_vm.LogoImage != null)
                    {
                        var selectedImage = _vm.ProductImages.FirstOrDefault(x => x.ContentPath == _vm.LogoImage);
                        if (selectedImage != null)
                            swapImage.ProductImageListView.SelectedItem = selectedImage;
                    }

                    // Picking an image stores its content path as the logo and closes the flyout.
                    swapImage.SelectionChanged += (s2, e2) =>
                    {
                        _vm.LogoImage = (swapImage.ProductImageListView.SelectedItem as MAttachment).ContentPath;
                        LogoImage.BindableFlyoutIsOpen = false;
                    };

                    _graphicPickList.Content = swapImage;

                    LogoImage.Flyout = _graphicPickList;
                    _graphicPickList.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right;

                    LogoImage.ShowChevron = true;
                    LogoImage.IsEnabled = true;

                    AutomationProperties.SetAutomationId(LogoImage, "LogoImage");
                }
                else
                {
                    LogoImage.ShowChevron = false;
                    LogoImage.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Has an effect only when the picker flyout was built, so a logo without a picker stays
        /// disabled.
        /// </summary>
        private void enableGraphicPick(bool allow)
        {
            if (_graphicPickList != null)
            {
                LogoImage.IsEnabled = allow;
            }
        }

        /// <summary>
        /// Renders the whole canvas, including the stored image if it is still there, to raw pixels
        /// and converts them to PNG base64; any failure returns the empty string, which the accept
        /// check rejects.
        /// </summary>
        private async Task<string> getSignatureValue()
        {

            string base64png = "";
            try
            {
                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap();
                await renderTargetBitmap.RenderAsync(SignatureCanvas);

                IBuffer pixelBuffer = await renderTargetBitmap.GetPixelsAsync();

                base64png =  await ImageConversionHelper.ConvertRawBmpToPngBase64(
                    pixelBuffer,
                    (uint)renderTargetBitmap.PixelWidth,
                    (uint)renderTargetBitmap.PixelHeight);
            }
            catch (Exception ex) { }

            return base64png;
        }

        /// <summary>
        /// Decodes the stored base64 text into a bitmap shown in a uniformly stretched Viewbox
        /// appended to the canvas; empty text returns early, and a decode failure leaves the canvas
        /// unchanged.
        /// </summary>
        private async void loadSignature()
        {
            try
            {
                string base64String = _vmAOC.AOC.signature__v;

                if (String.IsNullOrEmpty(base64String))
                    return;

                byte[] bytedata = Convert.FromBase64String(base64String);

                using (InMemoryRandomAccessStream memoryRandomAccessStream = new InMemoryRandomAccessStream())
                {
                    await memoryRandomAccessStream.WriteAsync(bytedata.AsBuffer());
                    await memoryRandomAccessStream.FlushAsync();
                    // Writing leaves the position at the end, so the bitmap must read from the
                    // start.
                    memoryRandomAccessStream.Seek(0);

                    var signatureVB = new Microsoft.UI.Xaml.Controls.Viewbox()
                    {
                        Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform
                    };

                    BitmapImage src = new BitmapImage();
                    Microsoft.UI.Xaml.Controls.Image im = new Microsoft.UI.Xaml.Controls.Image();
                    await src.SetSourceAsync(memoryRandomAccessStream);
                    im.Source = src;

                    signatureVB.Child = im;

                    SignatureCanvas.Children.Add(signatureVB);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only pointers pressed on the canvas are in _dicPoint, so moves that began elsewhere draw
        /// nothing.
        /// </summary>
        private void SignatureCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!_vm.EnableSignatureCapture)
                    return;

                var point = e.GetCurrentPoint(SignatureCanvas);
                if (_dicPoint.ContainsKey(point.PointerId))
                {
                    if (_exited)
                    {
                        // First move after an exit: the start point jumps to the re-entry position
                        // without drawing.
                        _dicPoint[point.PointerId] = point.Position;
                    }
                    else
                    {
                        var p = point.Position;
                        var prevPos = _dicPoint[point.PointerId];

                        var distance = ViewUtils.ComputeDistance(p, prevPos);

                        // A move of distance 4 or less draws nothing and keeps the old start
                        // point, so slow movement builds up until the gap passes 4; a move of
                        // distance 5 draws one line and moves the start point there.
                        if (distance > 4)
                        {

                            var line = new Line()
                            {
                                X1 = prevPos.X,
                                Y1 = prevPos.Y,
                                X2 = p.X,
                                Y2 = p.Y,
                                StrokeThickness = 4,
                                Stroke = new SolidColorBrush(Microsoft.UI.Colors.Black)
                            };

                            SignatureCanvas.Children.Add(line);

                            _dicPoint[point.PointerId] = p;

                            // If the remaining length were 100, twenty segments of distance 5
                            // would bring it to 0 and later segments no longer subtract.
                            if (_minLength > 0)
                            {
                                _minLength -= distance;
                            }

                            // Accept needs both enough drawn length and enough children added
                            // since the initial count; a stored image still on the canvas counts
                            // as one of them.
                            if (_minLength <= 0 && SignatureCanvas.Children.Count - _initialChildrenOnCanvas >= ConstantsAPI.MINIMUM_SIGNATURE_POINTS)
                            {
                                if (appBarAccept.IsEnabled == false)
                                    appBarAccept.IsEnabled = true;

                                //If the user has started signing then we don't want to let him use the arrows.
                                _vm.EnableAction = false;
                            }

                            // Any drawn segment makes the canvas clearable.
                            BtnClear.IsEnabled = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Every move clears the flag, so only the first move after an exit counts as a
                // re-entry.
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!_vm.EnableSignatureCapture)
                    return;

                var point = e.GetCurrentPoint(SignatureCanvas);
                // Pressing again with a tracked id simply restarts its stroke at the new point.
                _dicPoint[point.PointerId] = point.Position;

            }
            catch (Exception ex)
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
                if (!_vm.EnableSignatureCapture)
                    return;

                var point = e.GetCurrentPoint(SignatureCanvas);
                // Stops tracking this pointer, so later moves with the same id draw nothing until
                // a new press.
                _dicPoint.Remove(point.PointerId);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                _exited = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only flags the exit; the pointer stays in _dicPoint, so drawing resumes when it comes
        /// back while still pressed.
        /// </summary>
        private void SignatureCanvas_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!_vm.EnableSignatureCapture)
                    return;

                if (_exited)
                    return;

                _exited = true;

                var point = e.GetCurrentPoint(SignatureCanvas);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                e.Handled = true;
            }
        }

        private void pageRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered with handledEventsToo, so releases anywhere on the page, even ones the
            // canvas marked handled, end all strokes.
            this.AddHandler(PointerReleasedEvent, new PointerEventHandler(pageRoot_PointerReleased), true);
            // Restores the view model's language in the list when nothing is selected yet.
            if (LanguageListBox.SelectedIndex < 0 && _vm.SelectedLanguage != null)
                LanguageListBox.SelectedIndex = _vm.Languages.IndexOf(_vm.SelectedLanguage);
        }

        private void pageRoot_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            _exited = false;
            // Drops every tracked pointer, so a release outside the canvas also ends its stroke.
            _dicPoint.Clear();
        }

        private async void appBarButton_Click(object sender, RoutedEventArgs e)
        {
            // With a stored signature that was cleared and nothing drawn, no children sit above
            // the initial count, so accepting removes the stored signature and moves on without
            // rendering.
            if (SignatureCanvas.Children.Count - _initialChildrenOnCanvas == 0 && _existingSignature == true)
            {
                _vmAOC.ClearSignature();
                _vm.OpenNextAOC();
                return;
            }
            var val = await getSignatureValue();

            // A new signature must have used up the minimum length, added enough children and
            // produced non-empty PNG text within the maximum length.
            if (_minLength <= 0 && SignatureCanvas.Children.Count - _initialChildrenOnCanvas >= ConstantsAPI.MINIMUM_SIGNATURE_POINTS &&
                !String.IsNullOrEmpty(val) &&
                val.Length <= ConstantsAPI.MAXIMUM_SIGNATURE_STRING_LENGTH)
            {
                // The record holds the new signature before validation, so it stays set even when
                // validation fails.
                _vmAOC.AOC.signature__v = val;

                if (_vm.ValidateSigning())
                {
                    try
                    {
                        _vmAOC.SaveSign(_vm);
                    }
                    catch (Exception ex)
                    {
                        // The acknowledgement was not signed, so the page stays open.
                        await new TortenexMessageOK(CommonMessageManager.ErrorMessage, ex.Message).Show(sender);
                        return;
                    }
                    _vm.OpenNextAOC();
                }
                else
                {
                    var header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE);
                    string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_AOC_REQUIRED_FIELDS, MessageCatalogConstants.MSG_CAT_AOC, "");
                    await new TortenexMessageOK(header, message).Show(sender);
                }
            }
            else
            {
                // Rejected signatures show a native dialog, which needs the app window handle
                // before it can be shown.
                var header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE);

                var dialog = new Windows.UI.Popups.MessageDialog(
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE2), header);
                WinRT.Interop.InitializeWithWindow.Initialize(dialog, App.WindowHandle);
                dialog.Commands.Add(new Windows.UI.Popups.UICommand
                {
                    Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK")
                });
                await dialog.ShowAsync();
            }
        }

        /// <summary>
        /// Only asks for confirmation; the canvas is cleared in OnClearSignatureConfirmed, which is
        /// passed to the warning as its callback.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            string header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONFIRM_CLEAR, MessageCatalogConstants.MSG_CAT_TABLET, "Confirm Clear?");
            string message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, "Are you sure that you wish to clear the signature?");

            string no = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_TABLET, "No");
            string yes = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_TABLET, "Yes");

            TortenexWarning tortenexMessage = new TortenexWarning(header, message, yes, no, OnClearSignatureConfirmed);
            tortenexMessage.Show(sender);

        }

        void OnClearSignatureConfirmed(object obj, RoutedEventArgs arg)
        {
            // Accept stays enabled only with a stored signature, because accepting with nothing
            // drawn then clears it.
            appBarAccept.IsEnabled = _existingSignature;
            BtnClear.IsEnabled = false;

            // Removes from the end down to the initial count, so each removal leaves the remaining
            // lower indices unchanged.
            for (int i = SignatureCanvas.Children.Count - 1; i >= _initialChildrenOnCanvas; i--)
            {
                SignatureCanvas.Children.Remove(SignatureCanvas.Children[i]);
            }

            // Resetting the length and flags lets a full new signature be captured from scratch.
            _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
            _vm.EnableSignatureCapture = true;
            _vm.EnableAction = true;
            SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
        }

        /// <summary>
        /// Sizes the button to the canvas's rendered size at load time.
        /// </summary>
        private void SignatureCanvasArea_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Button).Height = SignatureCanvas.ActualHeight;
            (sender as Button).Width = SignatureCanvas.ActualWidth;
        }

        private void BtnLock_Clicked(object sender, RoutedEventArgs e)
        {
            // The state is read from the cancel button's visibility; both app bar buttons and the
            // separator are shown or hidden together.
            if (appBarCancel.Visibility == Visibility.Collapsed)
            {
                appBarCancel.Visibility = Visibility.Visible;
                appBarAccept.Visibility = Visibility.Visible;
                AppBarButtonSeparator.Visibility = Visibility.Visible;
                BtnLock.FontIconGlyph = "\uE72E"; // "Lock" icon

            }
            else
            {
                appBarCancel.Visibility = Visibility.Collapsed;
                appBarAccept.Visibility = Visibility.Collapsed;
                AppBarButtonSeparator.Visibility = Visibility.Collapsed;
                BtnLock.FontIconGlyph = "\uE785"; // "Unlock" icon
            }
        }
    }
}
