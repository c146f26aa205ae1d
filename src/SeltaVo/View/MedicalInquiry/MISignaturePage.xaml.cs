/*
 * Shows a modal page where a medical inquiry is signed by drawing on a canvas, and where an
 * earlier signature is shown. OnNavigatedTo takes the view model, draws any stored signature image
 * onto the canvas and turns on capture only when the inquiry has no signature date. The pointer
 * handlers share a map of pointer positions, an exit flag and a remaining-length counter, and each
 * move adds a line segment to the canvas. Accept renders the canvas to a base64 PNG, checks it
 * against the minimum length, segment count and size limits, and hands it to the view model.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MedicalInquiry;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace SeltaVo.View.MedicalInquiry
{
    public sealed partial class MISignaturePage : Page, IModalPage
    {
        /// <summary>
        /// Resolved once per page from the service locator and used only to fetch localized column
        /// labels.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
             CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Maps each pointer id to the last point a segment was drawn to, so several pointers can
        /// each draw their own stroke.
        /// </summary>
        private Dictionary<uint, Point> _dicPoint;
        // Minimum Signature Length
        private double _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
        /// <summary>
        /// Turned on at navigation only when no signature exists, and again after a confirmed
        /// clear.
        /// </summary>
        private bool enableSignatureCapture;
        /// <summary>
        /// Set to true while a pointer is drawing and back to false on release.
        /// </summary>
        public bool IsSigning;
        private VMMISignaturePage _vm;
        private bool _existingSignature;
        private bool _exited;
        /// <summary>
        /// Count of canvas children from the XAML, taken before anything is drawn or loaded. Every
        /// child at or above this index is signature content that Clear removes and that validation
        /// counts.
        /// </summary>
        private int _initialChildrenOnCanvas;

        public MISignaturePage()
        {
            InitializeComponent();
            _dicPoint = new Dictionary<uint, Point>();
        }

        /// <summary>
        /// Returns the view model's LabelSign when the parameter is the page's view model,
        /// otherwise an empty string.
        /// </summary>
        public string GetTitle(object parameter) {
            if (parameter is VMMISignaturePage vmMiSignaturePage)
                return vmMiSignaturePage.LabelSign;
            return String.Empty;
        }

        /// <summary>
        /// Expects the navigation parameter to be a VMMISignaturePage, since _vm is dereferenced
        /// without a null check.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Taken before loadSignature, so a loaded signature image counts as one drawn child
            // above this baseline.
            _initialChildrenOnCanvas = SignatureCanvas.Children.Count;
            _vm = e.Parameter as VMMISignaturePage;
            // A stored signature date marks the inquiry as signed. This locks capture and enables
            // Clear.
            _existingSignature =  _vm.VMMI.MedicalInquiry.signature_date__v != null;
            DataContext = _vm;
            // Runs async void, so the stored image is added to the canvas after this method
            // returns.
            loadSignature();
            if (_existingSignature) {
                SignatureTime.Text =  _vm.VMMI.MedicalInquiry.signature_date__v.Value.ToString("f", LocalizationUtils.Culture);
            } else {
                SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
            }
            initInquiryList();
            if (!_existingSignature)
                enableSignatureCapture = true;

            BtnClear.IsEnabled = _existingSignature;
        }

        /// <summary>
        /// Splits the grid into four star columns: with weights 15, 25, 25 and 35 out of 100, the
        /// first column takes 15% of the width.
        /// </summary>
        private void initInquiryList()
        {
            Inquiries.ItemTemplate = Application.Current.Resources["MISignatureMPIDataTemplate"] as DataTemplate;

            InquiryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            InquiryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            InquiryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
            InquiryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Star) });

            // Set up static MI column labels
            prodLabel.Text = _metadataProvider.GetObjectFieldLabel(
                "Product__c", "medical_inquiry__v", "Product");
           
            methodLabel.Text = _metadataProvider.GetObjectFieldLabel(
            "delivery_method__v", "medical_inquiry__v", string.Empty);
           
            detailLabel.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DELIVERY_DETAILS,
                MessageCatalogConstants.MSG_CAT_MEDICALINQUIRY, "Delivery Detail");

            inquiryLabel.Text = _metadataProvider.GetObjectFieldLabel(
                "inquiry_text__v", "medical_inquiry__v", "Inquiry");
        }

        /// <summary>
        /// Renders the whole canvas to pixels and encodes them as a base64 PNG. This includes a
        /// loaded image and all drawn lines. Any failure yields an empty string, which the accept
        /// handler rejects as invalid.
        /// </summary>
        async Task<string> getSignatureValue()
        {
            string sigString = string.Empty;
            try
            {
                var renderBitmap = new RenderTargetBitmap();
                await renderBitmap.RenderAsync(SignatureCanvas);
                IBuffer pixelBuffer = await renderBitmap.GetPixelsAsync();

                // Encode the image as PNG
                sigString = await ImageConversionHelper.ConvertRawBmpToPngBase64(pixelBuffer,
                    (uint)renderBitmap.PixelWidth, (uint)renderBitmap.PixelHeight);
            }
            catch (Exception)
            {
            }
            return sigString;
        }
         
        /// <summary>
        /// Passes the encoded signature to the view model taken from DataContext. Exceptions are
        /// swallowed.
        /// </summary>
        private void saveSign(String signValue) {
            try {
                (DataContext as VMMISignaturePage)?.SignNow(signValue);
            } catch (Exception)
            { }
        }

        /// <summary>
        /// Decodes the stored base64 signature into an image inside a uniformly stretched Viewbox
        /// and adds it to the canvas. Bad data is caught and leaves the canvas unchanged.
        /// </summary>
        private async void loadSignature() {
            try {
                if (string.IsNullOrEmpty(_vm.VMMI.MedicalInquiry.signature__v))
                    return;

                var data = Convert.FromBase64String(_vm.VMMI.MedicalInquiry.signature__v);

                using (var ms = new InMemoryRandomAccessStream()) {
                    await ms.WriteAsync(data.AsBuffer());
                    await ms.FlushAsync();
                    // Rewinds the stream after writing so that SetSourceAsync reads the image from
                    // the start.
                    ms.Seek(0);

                    var vb = new Viewbox { Stretch = Stretch.Uniform };

                    var image = new BitmapImage();
                    var imageControl = new Image();

                    await image.SetSourceAsync(ms);
                    imageControl.Source = image;

                    vb.Child = imageControl;

                    SignatureCanvas.Children.Add(vb);
                }
            } catch { }
        }
        void pageRoot_Loaded (Object sender, RoutedEventArgs e) {
            // Registered with handledEventsToo true, so this still runs after the canvas handlers
            // mark the release as handled. It also runs for releases outside the canvas.
            pageRoot.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler(pageRoot_PointerReleased), true);
            // Keeps a 4:1 aspect ratio: an 800-wide canvas becomes 200 tall.
            SignatureCanvas.Height = SignatureCanvas.ActualWidth/4;
        }

        /// <summary>
        /// Any release on the page ends all tracked strokes, so the next move draws nothing until a
        /// new press on the canvas.
        /// </summary>
        private void pageRoot_PointerReleased(Object sender, PointerRoutedEventArgs e)
        {
            _exited = false;
            _dicPoint.Clear();
        }

        private static int MINIMUM_SIGNATURE_POINTS = 15;

        /// <summary>
        /// Draws only for pointers that were pressed on the canvas. Each accepted move adds one
        /// Line from the stored point to the current one and subtracts its length from the
        /// remaining minimum.
        /// </summary>
        private void SignatureCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!enableSignatureCapture)
                    return;

                PointerPoint p = e.GetCurrentPoint(SignatureCanvas);
                if (_dicPoint.ContainsKey(p.PointerId))
                {
                    // After the pointer left the canvas, the first move only resets the start
                    // point, so no line jumps across the gap. The finally block then clears the
                    // flag so later moves draw again.
                    if (_exited) {
                        _dicPoint[p.PointerId] = p.Position;
                        return;
                    }
                    IsSigning = true;
                    Point secPt = p.Position;
                    Point firPt = _dicPoint[p.PointerId];
                    double dis = ViewUtils.ComputeDistance(secPt, firPt);
                    // Moves of 4 or less are skipped without updating the stored point, so small
                    // moves add up until one exceeds 4. For example, three moves of 2 draw one
                    // segment of about 6.
                    if (dis <= 4) return;
                    var shape = new Microsoft.UI.Xaml.Shapes.Line
                    {
                        X1 = firPt.X,
                        Y1 = firPt.Y,
                        X2 = secPt.X,
                        Y2 = secPt.Y,
                        StrokeThickness = 4,
                        Stroke = new SolidColorBrush(Colors.Black)
                    };
                    SignatureCanvas.Children.Add(shape);
                    _dicPoint[p.PointerId] = secPt;
                    // Counts down toward zero: with 100 remaining, a 5-unit segment leaves 95. It
                    // stops being reduced once it reaches zero or below.
                    if (_minLength > 0)
                        _minLength -= dis;
                    // Accept becomes enabled once the required length is covered and enough
                    // segments exist above the initial children.
                    if (!appBarAccept.IsEnabled && _minLength <= 0 && SignatureCanvas.Children.Count - _initialChildrenOnCanvas >=
                        ConstantsAPI.MINIMUM_SIGNATURE_POINTS)
                        appBarAccept.IsEnabled = true;
                }
            }
            catch (Exception)
            {
                // nothing...
            }
            finally
            {
                _exited = false;
            
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!enableSignatureCapture)
                    return;

                PointerPoint p = e.GetCurrentPoint(SignatureCanvas);
                // Starts or restarts the stroke for this pointer at the press position.
                _dicPoint[p.PointerId] = p.Position;
            }
            catch (Exception)
            {
                // nothing...
            }
            finally
            {
                _exited = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends only this pointer's stroke. IsSigning is cleared in finally even when capture is
        /// off.
        /// </summary>
        void SignatureCanvas_PointerReleased (Object sender, PointerRoutedEventArgs e) {
            try {
                if (!enableSignatureCapture)
                    return;
                IsSigning = false;
                PointerPoint p = e.GetCurrentPoint(SignatureCanvas);
                _dicPoint.Remove(p.PointerId);
            } catch (Exception) {
                // nothing...
            } finally {
                IsSigning = false;
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            try {
                if (!enableSignatureCapture || _exited)
                    return;
                // Set once per exit, and the early return ignores repeated exit events until a
                // press, move or release clears the flag.
                _exited = true;
                PointerPoint p = e.GetCurrentPoint(SignatureCanvas);
            }
            catch (Exception)
            {
                // nothing...
            }
            finally {
                e.Handled = true;
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            var header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONFIRM_CLEAR,
                MessageCatalogConstants.MSG_CAT_TABLET, "Confirm Clear?");
            var body = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR_SIGNATURE,
                MessageCatalogConstants.MSG_CAT_TABLET, "Are you sure that you wish to clear the signature?");

            var noLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO,
                MessageCatalogConstants.MSG_CAT_TABLET, "No");
            var yesLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES,
                MessageCatalogConstants.MSG_CAT_TABLET, "Yes");
            // In the handler passed to the warning dialog, all signature content is removed,
            // including a loaded image, and capture is reset to a fresh state with the current
            // time shown.
            new TortenexWarning(header, body, yesLabel, noLabel, (obj, arg) =>
            {
                //Enable Buttons
                appBarAccept.IsEnabled = true;

                // Removes from the end so that the remaining indices stay valid, down to the
                // baseline count.
                for (var i = SignatureCanvas.Children.Count - 1; i >= _initialChildrenOnCanvas; i--) {
                    SignatureCanvas.Children.Remove(SignatureCanvas.Children[i]);
                }

                _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
                enableSignatureCapture = true;
                SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
                BtnClear.IsEnabled = false;
            }).Show(sender);
        }

        /// <summary>
        /// With nothing above the baseline and a stored signature, the stored signature is cleared
        /// in the view model. This happens when a loaded signature is cleared and accepted without
        /// drawing. Otherwise the rendered signature must pass every check before it is saved.
        /// </summary>
        private async void appBarButton_Click(object sender, RoutedEventArgs e) {
            if ((SignatureCanvas.Children.Count - _initialChildrenOnCanvas) == 0 && _existingSignature) {
                _vm.VMMI.ClearSignature();
                return;
            }
            var signatureValue = await getSignatureValue();
            // Rejects a signature when the length is not yet covered, the segments are too few,
            // rendering failed, or the string exceeds the maximum allowed length.
            if ((_minLength > 0 || SignatureCanvas.Children.Count - _initialChildrenOnCanvas < ConstantsAPI.MINIMUM_SIGNATURE_POINTS
                || string.IsNullOrEmpty(signatureValue) || signatureValue.Length > ConstantsAPI.MAXIMUM_SIGNATURE_STRING_LENGTH))
            {
                var header = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE,
                    MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE);
                var body = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2,
                    MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE2);
                TortenexMessageOK messageDlgOK = new TortenexMessageOK(header, body);
                await messageDlgOK.Show(sender);
                return;
            }
            saveSign(signatureValue);
        }

        /// <summary>
        /// Discards email receipt details and returns to the inquiry page. New inquiries are marked
        /// MODIFIED_SAVED before navigating.
        /// </summary>
        private void appBarCancel_Click(object sender, RoutedEventArgs e)
        {
            _vm.VMMI.ClearEmailReceiptInfo();
            if (_vm.VMMI.VMState == eObjectState.NEW || _vm.VMMI.VMState == eObjectState.NEW_UNSAVED)
            {
                _vm.VMMI.VMState = eObjectState.MODIFIED_SAVED;
            }

            _vm.VMMI.NavigationService.Navigate("VMedicalInqPage", _vm.VMMI);
        }

        /// <summary>
        /// Opens the view model's flyout with the checkbox as its parameter, and only when the box
        /// is actually checked.
        /// </summary>
        private void RequestReceiptCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox senderPartner)
                return;

            if (senderPartner.IsChecked == true)
            {
                _vm.VMMI.ShowMenuFlyoutCommand.Execute(senderPartner);
            }
        }

        /// <summary>
        /// Uses the Cancel button's visibility as the current state and toggles Cancel, Accept, the
        /// language switch and the divider together, swapping the lock icon glyph.
        /// </summary>
        private void BtnLock_Clicked(object sender, RoutedEventArgs e)
        {
            if (appBarCancel.Visibility == Visibility.Collapsed)
            {
                appBarCancel.Visibility = Visibility.Visible;
                appBarAccept.Visibility = Visibility.Visible;
                BtnSwitchLanguage.Visibility = Visibility.Visible;
                BtnDivider.Visibility = Visibility.Visible;
                BtnLock.FontIconGlyph = "\uE72E";
            }
            else
            {
                appBarCancel.Visibility = Visibility.Collapsed;
                appBarAccept.Visibility = Visibility.Collapsed;
                BtnSwitchLanguage.Visibility = Visibility.Collapsed;
                BtnDivider.Visibility = Visibility.Collapsed;
                BtnLock.FontIconGlyph = "\uE785";
            }
        }

        /// <summary>
        /// Sizes the sender, which must be a Button, to the canvas's rendered size.
        /// </summary>
        private void SignatureCanvasArea_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as Button).Height = SignatureCanvas.ActualHeight;
            (sender as Button).Width = SignatureCanvas.ActualWidth;
        }
    }
}
