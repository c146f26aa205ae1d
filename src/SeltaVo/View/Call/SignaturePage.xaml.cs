/*
 * Runs a modal page where the user draws a signature, reviews the call's signee, addresses and
 * products, and then accepts or cancels. OnNavigatedTo reads the VMSignaturePage parameter and its
 * call report, shows any saved signature image, and picks a layout by signature type. It then
 * enables or locks the editable controls depending on whether the call is already signed. The
 * pointer handlers turn drags into line segments on SignatureCanvas, keeping a last position for
 * each pointer and a remaining minimum stroke length; once enough is drawn, Accept is enabled and
 * the swap, ship-to and logo controls are locked. Accept renders the canvas to a base64 PNG,
 * merges any swapped signee or address from the page view model into the call report, and calls
 * SignNow, while the swap-signer and ship-to flows run in popups that feed their picks back
 * through the page view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Windows.UI.Popups;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common;
using CommonServiceLocator;
using SeltaVo.Metadata;

using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Utility;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Service.InitializationHelpers;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Call;

public sealed partial class SignaturePage : Page, IModalPage
{
    /// <summary>
    /// Metadata lookups decide whether optional call fields exist (ship-to address, request receipt
    /// label, signature display name); a null field result turns the related feature off.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    /// <summary>
    /// Last drawn position for each active pointer id, so several pointers can draw separate
    /// strokes; entries are added on press and removed on release.
    /// </summary>
    private readonly Dictionary<uint, Windows.Foundation.Point> _dicPoint = new();
    /// <summary>
    /// Stroke length still needed before the signature counts as long enough; it counts down only
    /// while positive and is reset on clear.
    /// </summary>
    private double _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
    /// <summary>
    /// Gate for every canvas pointer handler; it is set only when no saved signature exists or
    /// after the user clears.
    /// </summary>
    private bool enableSignatureCapture;
    private VMSignaturePage _vm;
    private VMCallReport _vmCallReport;
    /// <summary>
    /// Set to false by the detail-only and acknowledgement layouts, which makes
    /// enableSelectShipToAddress a no-op and keeps BtnLock_Clicked from showing SwapSigner.
    /// </summary>
    private bool _allowSwap = true;
    /// <summary>
    /// Created only when the logo can be swapped; enableGraphicPick checks it for null to know
    /// whether LogoImage is a picker.
    /// </summary>
    private Flyout _graphicPickList;
    private bool _existingSignature;
    /// <summary>
    /// Set when the pointer leaves the canvas; the next move then only re-anchors the stroke
    /// instead of drawing a line across the gap.
    /// </summary>
    private bool _exited;
    /// <summary>
    /// Number of canvas children present before any drawing; drawn lines are counted and removed
    /// relative to it.
    /// </summary>
    private int _initialChildrenOnCanvas;
    /// <summary>
    /// Makes the post-signature lock-down run once until the next clear.
    /// </summary>
    private bool _changesLocked;
    /// <summary>
    /// Kept so this handler can be detached before a new one is attached to the reused swap popup.
    /// </summary>
    private EventHandler<object> _swapSigneeClosedHandler;
    private Popup swapSigneePopup;
    private Popup selectShipToPopup;
    /// <summary>
    /// Returned by the initializer on navigation to the page and handed back to it on navigation
    /// away.
    /// </summary>
    private CallSignaturePageResult _CallSignaturePageResult;

    public SignaturePage()
    {
        this.InitializeComponent();
        ProductDetail.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_DETAILED_PRODUCTS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Detailed Products");
        // Both popups are created once per page and reused; the swap popup has light dismiss off,
        // so it closes only through the lookup's own events.
        selectShipToPopup = new Popup
        {
            XamlRoot = App.XamlRoot
        };
        swapSigneePopup = new Popup
        {
            XamlRoot = App.XamlRoot,
            IsLightDismissEnabled = false
        };
    }

    /// <summary>
    /// Supplies the modal title; it falls back to an empty string when the parameter is not a
    /// VMSignaturePage.
    /// </summary>
    public string GetTitle(object parameter)
    {
        return parameter is VMSignaturePage sig ? sig.SignLabel : string.Empty;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        // Captured before anything is drawn, so children declared in XAML are never counted as
        // signature strokes.
        _initialChildrenOnCanvas = SignatureCanvas.Children.Count;
        _vm = e.Parameter as VMSignaturePage;  // Get the VM we are going to display on the UI.

        CallSignaturePageInitializer initializer = new();
        BaseInitializationResult result = await initializer.NavigateToPage(e.SourcePageType, e.Parameter);
        // The initializer result is kept so OnNavigatedFrom can pass it back to NavigateFromPage.
        _CallSignaturePageResult = result as CallSignaturePageResult;
        _vmCallReport = _vm.VMCallReport;
        // A call with a signature date counts as signed: its stored image is shown, drawing stays
        // off and the editable controls stay disabled until the user clears.
        _existingSignature = _vmCallReport.Call.signature_date__v.HasValue;
        // loadSignature is started without being awaited, so the saved image can appear after the
        // rest of the layout is set.
        loadSignature();
        if (_existingSignature)
            SignatureTime.Text = _vmCallReport.Call.signature_date__v.Value.ToString("f", LocalizationUtils.Culture);
        else
            SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);

        // clear button only enabled when signature is captured
        BtnClear.IsEnabled = _existingSignature;
        initLogo();
        // Each signature type hides a different set of panels; any other type keeps the XAML
        // defaults.
        switch (_vmCallReport.SignatureType)
        {
            case eCallSignatureType.SampleSignature:
                initSampleSignatureLayout();
                break;
            case eCallSignatureType.DetailOnlySignature:
                initDetailOnlySignatureLayout();
                break;
            case eCallSignatureType.CallAcknowlegement:
                initCallAcknowledgetSignatureLayout();
                break;
        }

        // MAddress.AddressNone stands for a call with no address, so the address panel is hidden.
        if (_vm.CallAddress == MAddress.AddressNone)
        {
            HideAddress();
        }

        if (string.IsNullOrEmpty(_vm.Disclaimer))
        {
            Disclaimer.Visibility = Visibility.Collapsed;
        }
        // Runs after the layout methods, so controls they collapsed and the _allowSwap flag they
        // cleared are respected by the enable helpers.
        AllowChanges(!_existingSignature);

        if (!_existingSignature)
        {
            enableSignatureCapture = true;
        }

        // DataContext is assigned after the layout code has set its view model flags.
        DataContext = _vm;
        // The checkbox label comes from metadata; if the field is missing, the label is null.
        ChkRecreateRcpt.Content = _metadataProvider.GetObjectField("request_receipt__v", "call2__v", true)?.Label;
    }

    protected override async void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        CallSignaturePageInitializer initializer = new();
        // Any popup left open is closed so it does not stay above the next page.
        await initializer.NavigateFromPage(_CallSignaturePageResult);
        if (swapSigneePopup != null && swapSigneePopup.IsOpen)
        {
            swapSigneePopup.IsOpen = false;
        }
        if (selectShipToPopup != null && selectShipToPopup.IsOpen)
        {
            selectShipToPopup.IsOpen = false;
        }
    }

    private void initLogo()
    {
        // The logo turns into a picker only when a logo is set, there are at least two product
        // images, and the setting (default false) is on.
        if ((!string.IsNullOrEmpty(_vm.LogoImage)) && _vm.ProductImages.Count > 1 &&
            TortenexSettings.GetBooleanWithDefault("enable_signature_graphic_picklist__v", "Enable_Signature_Graphic_Picklist", MessageCatalogConstants.MSG_CAT_TABLET, false, "tortenex_settings__v", null))
        {
            _graphicPickList = new Flyout()
            {
                AreOpenCloseAnimationsEnabled = false,
                FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style
            };
            var swapImage = new SignatureSwapImage();
            swapImage.ProductImageListView.ItemsSource = _vm.ProductImages;
            if (_vm.LogoImage != null)
            {
                // Preselects the image whose ContentPath matches the current logo, if there is
                // one.
                var lastSelectedItem = _vm.ProductImages.FirstOrDefault(x => x.ContentPath == _vm.LogoImage);
                if (lastSelectedItem != null)
                {
                    swapImage.ProductImageListView.SelectedItem = lastSelectedItem;
                }
            }
            // Picking an image writes its path to the view model and closes the flyout; accept
            // later saves that path as signature_page_image__v.
            swapImage.SelectionChanged += (s2, e2) =>
            {
                _vm.LogoImage = (swapImage.ProductImageListView.SelectedItem as MAttachment).ContentPath;
                LogoImage.BindableFlyoutIsOpen = false;
            };
            _graphicPickList.Content = swapImage;
            LogoImage.Flyout = _graphicPickList;
            _graphicPickList.Placement = FlyoutPlacementMode.Bottom;
            AutomationProperties.SetAutomationId(LogoImage, nameof(LogoImage));
        }
    }

    /// <summary>
    /// Sample layout: the ship-to column is shown only when the call has BRC samples and the call
    /// object defines ship_to_address__v.
    /// </summary>
    private void initSampleSignatureLayout()
    {
        initLabels();
        if (_vmCallReport.CallBRCSamples.Count == 0)
        {
            hideShipAddress();
        }
        else
        {
            showShipAddress();
        }

        // For HV promotion sample-only calls the license, distributor, DEA and CDS fields are
        // hidden.
        if (_vmCallReport.IsHVPromoSampleOnlyCall())
        {
            hideAddressLicense();
        }
        HideDetails();
    }

    /// <summary>
    /// With swapping allowed, the button stays off without BRC samples; with a ship-to location it
    /// needs at least two real addresses, otherwise the signee needs two or more, and only then
    /// does allow apply. For example, ShipToAddresses holding AddressNone plus one real address
    /// counts as 1, so the button is disabled even when allow is true.
    /// </summary>
    void enableSelectShipToAddress(bool allow)
    {
        if (_allowSwap)
        {
            if (_vmCallReport.CallBRCSamples.Count == 0)
            {
                SelectShipToAddress.IsEnabled = false;
            }
            else
            {
                if (_vmCallReport.Samples_sbl == true && _vmCallReport.ShipToLocation != null && !_vmCallReport.ShipToLocation.Equals(SeltaVo.Model.MAccount.AccountNone))
                {
                    //For Ship to location type Child Account, if it has less than 2 address, disable the select ship to button
                    if (_vmCallReport.ShipToAddresses == null || _vmCallReport.ShipToAddresses.Count == 0 ||
                    _vmCallReport.ShipToAddresses.Where(x => !(x.Equals(SeltaVo.Model.MAddress.AddressNone))).Count() < 2)
                    {
                        SelectShipToAddress.IsEnabled = false;
                    }
                    else
                    {
                        SelectShipToAddress.IsEnabled = allow;
                    }

                }
                else if (_vm.SelectedSignee.Addresses.Count < 2)
                {
                    SelectShipToAddress.IsEnabled = false;
                }
                else
                {
                    SelectShipToAddress.IsEnabled = allow;
                }
            }
        }
    }

    /// <summary>
    /// Detail-only calls turn off swapping and ship-to selection and hide the sample, license and
    /// shipping parts.
    /// </summary>
    private void initDetailOnlySignatureLayout()
    {
        _allowSwap = false;
        SelectShipToAddress.IsEnabled = false;
        ShippingAddresslabel.Visibility = SwapSigner.Visibility = Visibility.Collapsed;
        hideSamples();
        hideAddressLicense();
        hideShipAddress();
        HideDetails();
    }

    /// <summary>
    /// Acknowledgement calls hide exactly the same parts as the detail-only layout.
    /// </summary>
    private void initCallAcknowledgetSignatureLayout()
    {
        _allowSwap = false;
        SelectShipToAddress.IsEnabled = false;
        ShippingAddresslabel.Visibility = SwapSigner.Visibility = Visibility.Collapsed;
        hideSamples();
        hideAddressLicense();
        hideShipAddress();
        HideDetails();
    }

    void HideDetails()
    {
        // The detailed products panel is shown only when the call signs details, has at least one
        // detail, sample, BRC, alternate sample or HV promotion row, and has product detail text;
        // otherwise it is collapsed.
        if ((_vmCallReport.Detailing_SignDetails))
        {
            if (_vmCallReport.CallDetails.Any() || _vmCallReport.CallSamples.Any() || _vmCallReport.CallBRCSamples.Any() || _vmCallReport.CallAltSamples.Any() || _vmCallReport.CallHVPromotions.Any())
            {
                if (_vm.ProductDetails.IsSomething())
                {
                    DetailProductsSpl.Visibility = Visibility.Visible;
                    return;
                }
            }
        }
        DetailProductsSpl.Visibility = Visibility.Collapsed;
    }

    private void HideAddress()
    {
        CallAddressPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Refreshes the view model labels and hides both ASSMCA panels; the swap flows call it again
    /// so the labels follow the new signee.
    /// </summary>
    private void initLabels()
    {
        _vm.InitLabels();
        ASSMCAPanel.Visibility = Visibility.Collapsed;
        ShipASSMCAPanel.Visibility = Visibility.Collapsed;
    }

    private void hideAddressLicense()
    {
        // Clears the view model's license, state distributor, DEA and CDS flags along with the
        // ASSMCA panel.
        _vm.ShowLicense = _vm.ShowStateDistributor = false;

        _vm.ShowDea = _vm.ShowCds = false;
        ASSMCAPanel.Visibility = Visibility.Collapsed;
    }

    private void hideShipAddress()
    {
        _vm.ShowShippingColumn = false;
    }

    private void showShipAddress()
    {
        // The shipping column appears only when the call object defines a ship_to_address__v
        // field.
        _vm.ShowShippingColumn = _metadataProvider.GetObjectField("ship_to_address__v", "call2__v", true) != null;
    }
    private void hideSamples()
    {
        Samples.Visibility = Visibility.Collapsed;
        // The freed samples column's width goes entirely to the second column.
        TopGrid.ColumnDefinitions[0].Width = new GridLength(0);
        TopGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
    }

    /// <summary>
    /// Renders the whole canvas, XAML children included, to raw pixels and converts them to a
    /// base64 PNG; any failure returns an empty string, which the accept handler rejects as an
    /// invalid signature.
    /// </summary>
    private async Task<string> getSignatureValue()
    {
        string image = string.Empty;
        try
        {
            RenderTargetBitmap renderBitMap = new RenderTargetBitmap();
            await renderBitMap.RenderAsync(SignatureCanvas);

            var pixBuf = await renderBitMap.GetPixelsAsync();

            image = await ImageConversionHelper.ConvertRawBmpToPngBase64(pixBuf, (uint)renderBitMap.PixelWidth, (uint)renderBitMap.PixelHeight);

            renderBitMap = null;
        }
        catch (Exception)
        {
        }
        return image;
    }

    private void saveSign()
    {
        try
        {
            _vmCallReport.SignNow();
        }
        catch (Exception ex)
        {
            var message = new Windows.UI.Popups.MessageDialog(ex.Message);
            // A MessageDialog in a desktop window must be tied to the window handle before it is
            // shown.
            WinRT.Interop.InitializeWithWindow.Initialize(message, App.WindowHandle);
            // ShowAsync is started but not awaited, so saveSign returns as soon as the dialog is
            // queued.
            _ = message.ShowAsync();
            return;
        }
    }

    /// <summary>
    /// Decodes the stored base64 signature into an in-memory stream and shows it in a
    /// Fill-stretched Viewbox inside LoadedSignatureGrid; bad base64 or image data is swallowed and
    /// nothing is shown.
    /// </summary>
    private async void loadSignature()
    {
        try
        {
            byte[] imageAsBytes;
            string image = _vmCallReport.Call.signature__v;

            if (!String.IsNullOrEmpty(image))
            {
                imageAsBytes = System.Convert.FromBase64String(image);
                using (var randomStream = new Windows.Storage.Streams.InMemoryRandomAccessStream())
                {
                    await randomStream.WriteAsync(imageAsBytes.AsBuffer());
                    await randomStream.FlushAsync();

                    // The stream must be rewound after writing, otherwise SetSourceAsync would
                    // start reading at the end.
                    randomStream.Seek(0);

                    Microsoft.UI.Xaml.Controls.Viewbox imageViewBox = new()
                    {
                        Stretch = Stretch.Fill
                    };

                    BitmapImage bImage = new BitmapImage();
                    Image imageControl = new Image();


                    await bImage.SetSourceAsync(randomStream);
                    imageControl.Source = bImage;
                    imageViewBox.Child = imageControl;
                    LoadedSignatureGrid.Children.Add(imageViewBox);
                    imageViewBox = null;
                    bImage = null;
                    imageControl = null;
                }
            }
        }
        catch
        {
            //ignore error..signature is null
        }
    }

    /// <summary>
    /// Each helper changes only controls that are usable at the moment: a visible SwapSigner, a
    /// visible receipt checkbox, an existing logo picker, and the ship-to rules.
    /// </summary>
    private void AllowChanges(bool allow)
    {
        enableSelectShipToAddress(allow);

        enableRequestReceipt(allow);

        enableGraphicPick(allow);

        enableSwapSigner(allow);
    }

    private void enableSwapSigner(bool allow)
    {
        if ((SwapSigner.Visibility == Visibility.Visible))
        {
            SwapSigner.IsEnabled = allow;
        }
    }

    private void enableGraphicPick(bool allow)
    {
        if (_graphicPickList != null)
        {
            LogoImage.IsEnabled = allow;
        }
    }

    private void enableRequestReceipt(bool allow)
    {
        if (ChkRecreateRcpt.Visibility == Visibility.Visible)
        {
            ChkRecreateRcpt.IsEnabled = allow;
        }
    }

    private void LanguageListBox_Loaded(object sender, RoutedEventArgs e)
    {
        // Restores the selection once the list is loaded if binding left it unset; IndexOf gives
        // -1 for a language not in the list, which leaves nothing selected.
        if (LanguageListBox.SelectedIndex < 0 && _vm.SelectedLanguage != null)
        {
            LanguageListBox.SelectedIndex = _vm.Languages.IndexOf(_vm.SelectedLanguage);
        }
    }

    /// <summary>
    /// Draws a line from the pointer's anchor to its current position only when the distance is
    /// above 4, and moves the anchor only when it draws, so small jitter builds up until it passes
    /// the threshold. Moves for a pointer that was not pressed on the canvas are ignored.
    /// </summary>
    private void SignatureCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        try
        {
            if (!enableSignatureCapture)
            {
                return;
            }

            Microsoft.UI.Input.PointerPoint po = e.GetCurrentPoint(SignatureCanvas);
            if (_dicPoint.ContainsKey(po.PointerId))
            {
                // First move after coming back onto the canvas: the anchor jumps to the new
                // position and nothing is drawn.
                if (_exited)
                    _dicPoint[po.PointerId] = po.Position;
                else
                {
                    Windows.Foundation.Point lPoint = po.Position;
                    Windows.Foundation.Point sPoint = _dicPoint[po.PointerId];
                    // For example, a distance of 5 draws a segment and takes 5 off _minLength,
                    // while a distance of 3 draws nothing and keeps the old anchor.
                    var distance = ViewUtils.ComputeDistance(lPoint, sPoint);
                    if (distance > 4)
                    {
                        var l = new Microsoft.UI.Xaml.Shapes.Line() { X1 = sPoint.X, Y1 = sPoint.Y, X2 = lPoint.X, Y2 = lPoint.Y, StrokeThickness = 4, Stroke = new SolidColorBrush(Microsoft.UI.Colors.Black) };
                        SignatureCanvas.Children.Add(l);
                        _dicPoint[po.PointerId] = lPoint;

                        // The budget stops shrinking once it reaches zero or below, so it can end
                        // slightly negative; accept also checks it, so it must be used up.
                        if (_minLength > 0)
                        {
                            _minLength -= distance;
                        }
                        // Accept is enabled only once the strokes cover MINIMUM_SIGNATURE_LENGTH
                        // in total and at least MINIMUM_SIGNATURE_POINTS lines were added since
                        // load. The !_changesLocked check makes the lock-down of ship-to,
                        // swap-signer and graphic pick run once per signature rather than on every
                        // later segment.
                        if (_minLength <= 0 && SignatureCanvas.Children.Count - _initialChildrenOnCanvas >= ConstantsAPI.MINIMUM_SIGNATURE_POINTS && !_changesLocked)
                        {
                            _changesLocked = true;
                            enableSelectShipToAddress(false);
                            enableSwapSigner(false);
                            enableGraphicPick(false);

                            appBarAccept.IsEnabled = true;
                        }
                        // Clear becomes available as soon as one segment exists, even before the
                        // minimum is met.
                        BtnClear.IsEnabled = true;
                    }
                }
            }
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            // The finally block runs even on the early return, so every move clears _exited,
            // including moves while capture is off.
            _exited = false;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Starts a stroke by recording the anchor for this pointer id; a second press overwrites it.
    /// </summary>
    private void SignatureCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        try
        {
            if (!enableSignatureCapture)
            {
                return;
            }

            Microsoft.UI.Input.PointerPoint po = e.GetCurrentPoint(SignatureCanvas);
            _dicPoint[po.PointerId] = po.Position;
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            _exited = false;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Ends the stroke for this pointer, so later moves without a new press draw nothing.
    /// </summary>
    private void SignatureCanvas_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        try
        {
            if (!enableSignatureCapture)
            {
                return;
            }
            Microsoft.UI.Input.PointerPoint po = e.GetCurrentPoint(SignatureCanvas);
            _dicPoint.Remove(po.PointerId);
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            _exited = false;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Only marks the exit and keeps the anchor, so the next move inside the canvas re-anchors
    /// instead of drawing.
    /// </summary>
    private void SignatureCanvas_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        try
        {
            if (!enableSignatureCapture || _exited)
            {
                return;
            }

            _exited = true;
            Microsoft.UI.Input.PointerPoint po = e.GetCurrentPoint(SignatureCanvas);
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            e.Handled = true;
        }
    }
    private void pageRoot_Loaded(object sender, RoutedEventArgs e)
    {
        // Hook up PointerReleased event on root for handling where the lift happens
        // outside the signature region
        AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler(pageRoot_PointerReleased), true);
    }

    /// <summary>
    /// Drops every anchor, so no stroke continues after a release anywhere on the page.
    /// </summary>
    private void pageRoot_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        _exited = false;
        _dicPoint.Clear();
    }

    private void SignatureCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // have a 4:1 ratio for signature capture canvas
        (sender as Canvas).Height = (sender as Canvas).ActualWidth / 4;
    }

    /// <summary>
    /// Sizes the button to the canvas once, at load; later canvas size changes do not resize it.
    /// </summary>
    private void SignatureCanvasArea_Loaded(object sender, RoutedEventArgs e)
    {
        (sender as Button).Height = SignatureCanvas.ActualHeight;
        (sender as Button).Width = SignatureCanvas.ActualWidth;
    }
    /// <summary>
    /// Nothing is cleared until the user confirms; clearBtn_Tapped is the confirmation callback.
    /// </summary>
    private void BtnClear_Click(object sender, RoutedEventArgs e)
    {
        TortenexWarningYesNo warning = new TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, "Are you sure you wish to clear the signature?"), clearBtn_Tapped);
        warning.Show();
    }

    void clearBtn_Tapped(object sender, RoutedEventArgs e)
    {
        // Accept stays enabled for a previously saved signature so that accepting an untouched
        // canvas clears it, as handled in appBarButton_Click.
        appBarAccept.IsEnabled = _existingSignature;
        BtnClear.IsEnabled = false;
        LoadedSignatureGrid.Children.Clear();
        // Removes from the end down to the first drawn child, keeping the XAML children; with 2
        // initial children and 50 lines, indexes 51 down to 2 are removed.
        for (int index = SignatureCanvas.Children.Count - 1; index >= _initialChildrenOnCanvas; index--)
        {
            SignatureCanvas.Children.Remove(SignatureCanvas.Children[index]);
        }
        // Resetting these restarts the length budget and lets the lock-down run again for the new
        // signature.
        _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
        _changesLocked = false;
        enableSignatureCapture = true;
        // Controls are re-enabled even for a call that was signed before.
        AllowChanges(true);
        SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
    }

    /// <summary>
    /// Blocks re-entry while the async accept runs, for example from a double tap.
    /// </summary>
    private bool _isInAcceptClick = false;
    private async void appBarButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (_isInAcceptClick)
                return;

            _isInAcceptClick = true;

            if (SignatureCanvas.Children.Count - _initialChildrenOnCanvas == 0)
            {
                //Signature was loaded but the user hasn't touched the canvas.  Clear the signature and
                //return to the previous page.
                if (_existingSignature)
                {
                    _vmCallReport.ClearSignature();
                    _isInAcceptClick = false;
                    return;
                }
            }

            string signature = await getSignatureValue();
            // Rejects the signature when the length budget is not used up, there are fewer than
            // MINIMUM_SIGNATURE_POINTS segments, rendering failed, or the PNG string is longer
            // than MAXIMUM_SIGNATURE_STRING_LENGTH.
            if (_minLength > 0 || SignatureCanvas.Children.Count - _initialChildrenOnCanvas < ConstantsAPI.MINIMUM_SIGNATURE_POINTS || string.IsNullOrEmpty(signature) ||
                signature.Length > ConstantsAPI.MAXIMUM_SIGNATURE_STRING_LENGTH)
            {
                string signatureNotCaptured = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE);
                var message = new Windows.UI.Popups.MessageDialog(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE2), signatureNotCaptured);
                WinRT.Interop.InitializeWithWindow.Initialize(message, App.WindowHandle);

                // Add a single command with the label "OK"
                UICommand okCommand = new UICommand() { Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK") };
                message.Commands.Add(okCommand);

                // Show the message dialog
                await message.ShowAsync();
                _isInAcceptClick = false;
                return;
            }

            // The disclaimer is copied only when it has content, so an empty one leaves the call's
            // value untouched.
            if (_vm.Disclaimer?.IsSomething() == true)
                _vmCallReport.Call.disclaimer__v = _vm.Disclaimer;

            // The display name is stored only when both the account and the call objects define
            // the field.
            Field accountDispName = _metadataProvider.GetObjectField("signature_page_display_name__v", "account__v", true);
            Field signeeDispName = _metadataProvider.GetObjectField("signature_page_display_name__v", "call2__v", true);
            if (accountDispName != null && signeeDispName != null)
                _vmCallReport.Call.signature_page_display_name__v = _vm.SigneeName;

            // NewCall holds the result of a swap-signee or ship-to flow; its changes reach the
            // real call report only here, at accept.
            if (_vm.NewCall != null)
            {
                var newName = _vm.NewCall.SampleReceiver.DisplayName;
                var oldName = _vmCallReport.SampleReceiver != null ? _vmCallReport.SampleReceiver.DisplayName : string.Empty;
                var entityId = _vm.NewCall.SampleReceiver.Entity.id;

                // The state distributor address is updated only when it differs from the call
                // report's.
                if (_vmCallReport.StateDistribAddress != _vm.NewCall.StateDistribAddress)
                {
                    _vmCallReport.UpdateStateDistribAddress(_vm.NewCall.StateDistribAddress, false);
                }

                if (_vmCallReport.IsChildCallMode) //this call is child call, update parent call as well
                {
                    // In a child call whose new signee is not attending the parent, the child's
                    // account is replaced and both the child and parent view models are updated.
                    var attendee = _vmCallReport.ParentVM.Attendees.FirstOrDefault(x => x.Entity.id.Equals(entityId) && x.Attending);
                    if (attendee == null) //the new signee is not an attendee of the parent call
                    {
                        _vmCallReport.Call.account__v = entityId;
                        _vmCallReport.Account = _vm.NewCall.SampleReceiver.Entity as MAccount;
                        // The original entity is read before UpdateChildVMForSwapping, so its
                        // attendee in the parent can still be found.
                        SObject orgAccount = _vmCallReport.Entity.Entity;
                        VMCallEntity swapedEntity = new VMCallEntity(_vmCallReport, _vmCallReport.Account);
                        _vmCallReport.UpdateChildVMForSwapping(swapedEntity);

                        VMCallEntity orgEntity = _vmCallReport.ParentVM.Attendees.FirstOrDefault(x => x.Entity.id.Equals(orgAccount.id));
                        if (orgEntity != null)
                            _vmCallReport.UpdateParentVMForSwapping(orgEntity);
                    }

                    try
                    {
                        ActivityLog.updateActionLog("Swap Signee", "", "Swap Signee from " + oldName + " to " + newName);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                }
                else //this is parent call, then be sure the signee is one of the attendee of the parent call , then update child call as well
                {
                    // Person calls take the page's call address and, when the signee changed,
                    // switch the account and entity; other calls add or reuse the signee as an
                    // attending sample receiver.
                    if (_vmCallReport.IsPersonCall())
                    {
                        _vmCallReport.CallAddress = _vm.CallAddress;
                        _vmCallReport.Call.parent_address__v = _vm.CallAddress.id;

                        if (!entityId.Equals(_vmCallReport.Entity.Entity.id))
                        {
                            _vmCallReport.Call.account__v = entityId;
                            _vmCallReport.Account = _vm.NewCall.SampleReceiver.Entity as MAccount;
                            // Kept before SetEntityForSwapping so it can be handed to
                            // SwapEntityForPAA.
                            VMCallEntity origEntity = _vmCallReport.Entity;
                            VMCallEntity swapedEntity = new VMCallEntity(_vmCallReport, _vmCallReport.Account);
                            _vmCallReport.SetEntityForSwapping(swapedEntity);

                            if (_vmCallReport.Attendees_PersonAllowAttendee)
                            {
                                _vmCallReport.SwapEntityForPAA(entityId, origEntity);
                            }
                        }
                    }
                    else
                    {
                        var attendee = _vmCallReport.Attendees.FirstOrDefault(x => x.Entity.id.Equals(entityId));
                        if (attendee == null)
                        {
                            attendee = new VMCallEntity(_vmCallReport, _vm.NewCall.SampleReceiver.Entity);
                            _vmCallReport.Attendees.Add(attendee);
                        }
                        attendee.Attending = true;
                        attendee.SampleReceiver = true;
                    }


                    // These receiver address, supervising physician and receipt values are copied
                    // only for parent calls.
                    _vmCallReport.ReceiverSampleAddr = _vm.NewCall.ReceiverSampleAddr;
                    _vmCallReport.Call.supervising_physician__v = _vm.NewCall.Call.supervising_physician__v;

                    _vmCallReport.UpdateSelecteEmailInfoOnSwap(_vm.NewCall.SelectedReceiptEmailInfo);
                    _vmCallReport.Call.request_receipt__v = _vm.NewCall.Call.request_receipt__v;

                    try
                    {
                        ActivityLog.updateActionLog("Swap Signee", "", "Swap Signee from " + oldName + " to " + newName);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                }
            }

            // An empty id means no ship-to address was picked on this page.
            if (!string.IsNullOrEmpty(_vm.ShipToAddress.id) && !_vm.ShipToAddress.id.Equals(_vmCallReport.Call.ship_to_address__v)) //do not swap ship to address when user is not touch the record
            {
                _vmCallReport.ShipToAddress = _vm.ShipToAddress;
            }
            // The signature image and chosen logo are written right before SignNow.
            _vmCallReport.Call.signature__v = signature;
            _vmCallReport.Call.signature_page_image__v = _vm.LogoImage;
            // SignNow failures are reported by saveSign in a message dialog.
            saveSign();
        }
        catch (Exception)
        {
        }
        finally
        {
            // Reset in finally so that an exception cannot leave accept blocked.
            _isInAcceptClick = false;
        }
    }

    private void appBarCancel_Click(object sender, RoutedEventArgs e)
    {
        // Cancel discards receipt email info and restores view model values; unless
        // ReturnToCLMAfterSign handles the return, it navigates to the return state, then the
        // original call, then the parent call, and otherwise this call, in that order of
        // preference.
        _vmCallReport.ClearEmailReceiptInfo();
        _vm.RestoreOriginalValues();

        if (!_vmCallReport.ReturnToCLMAfterSign())
        {
            if (_vmCallReport.ReturnState != null && _vmCallReport.ReturnToParentcall)
            {
                _vmCallReport.NavigationService.NavigateTo(_vmCallReport.ReturnState);
            }
            else if (_vm.OriginalVMCallReport != null)
            {
                _vmCallReport.NavigationService.Navigate("VCallReportPage", _vm.OriginalVMCallReport);
            }
            else if (_vmCallReport.ReturnToParentCallAfterSign)
            {
                _vmCallReport.NavigationService.Navigate("VCallReportPage", _vmCallReport.ParentVM);
            }
            else
            {
                _vmCallReport.NavigationService.Navigate("VCallReportPage", _vmCallReport);
            }
        }
    }

    private void SwapSigner_Tapped(object sender, RoutedEventArgs e)
    {
        VMSwapSignee vmSwapSignee = new VMSwapSignee(_vmCallReport);
        vmSwapSignee.SetDefaultAccounts();
        var lookup = new TortenexAccountsLookup(vmSwapSignee);

        if (vmSwapSignee.FilterBy != null)
        {
            // FindName looks up the named element inside the lookup, which then shows the filter
            // account's display name.
            var filterText = lookup.FindName("FilterBy") as TextBlock;
            filterText.Text = MessageManager.getMessageCatalogWithDefault("FILTER", "TABLET", "Filter By") + ": " + vmSwapSignee.FilterBy.DisplayName;
            filterText.Visibility = Visibility.Visible;
        }

        //if it is child call, check if the selected existing attendees are valid or not
        if (_vmCallReport.IsChildCallMode && vmSwapSignee.ExistingAttendees.Count > 0)
        {
            SwappingToExistingAttendee(lookup, vmSwapSignee);
        }
        else
        {
            swapToNewSignee(lookup, vmSwapSignee);
        }
    }

    /// <summary>
    /// Lookup flow: on completion the view model swaps the signee and checks the address; without
    /// BRC samples the swap ends there, otherwise a ship-to picker lists the valid addresses for
    /// the new signee.
    /// </summary>
    private void swapToNewSignee(SeltaVo.View.Controls.TortenexAccountsLookup lookup, VMSwapSignee vmSwapSignee)
    {
        swapSigneePopup.Height = App.Window.Bounds.Height;
        swapSigneePopup.Width = App.Window.Bounds.Width;
        swapSigneePopup.Child = lookup;
        // The popup is reused across swaps, so the previous swap's handler is replaced.
        if (_swapSigneeClosedHandler != null)
            swapSigneePopup.Closed -= _swapSigneeClosedHandler;
        // If the popup closes while the lookup still has an error, the pending NewCall is dropped
        // so accept does not merge it.
        _swapSigneeClosedHandler = (s, arg) =>
        {
            if (vmSwapSignee.HasError())
            {
                _vm.NewCall = null;
            }
        };
        swapSigneePopup.Closed += _swapSigneeClosedHandler;

        lookup.SearchCancelled += (s, arg) =>
        {
            swapSigneePopup.IsOpen = false;
        };

        lookup.SearchCompleted += (s, arg) =>
        {
            // Errors are checked both before and after SwapSignee; on error the popup stays open
            // so the lookup can show it.
            if (vmSwapSignee.HasError())
            {
                return;
            }

            _vm.SwapSignee(vmSwapSignee);

            if (vmSwapSignee.HasError())
            {
                return;
            }

            if (_vm.NewCall == null)
            {
                swapSigneePopup.IsOpen = false;
                return;
            }

            // The receipt checkbox is unchecked after every successful swap.
            ChkRecreateRcpt.IsChecked = false;

            // On an invalid address the first record error is shown in the lookup and the popup
            // stays open.
            if (!_vm.NewCall.ValidateSwapAddress(false, true))
            {
                vmSwapSignee.Error = _vm.NewCall.RecordErrors[0];
                return;
            }

            if (_vmCallReport.CallBRCSamples.Count == 0)
            {
                swapSigneePopup.IsOpen = false;
                _vm.AfterSwap();
                initLabels();
                return;
            }

            var account = _vm.NewCall.SampleReceiver;
            var hasControlledBRCSample = _vmCallReport.HasControlledCallBRCSample();
            // With ship-to locations the candidates are the call report's ship-to addresses, and
            // every one that is not skipped is accepted without the validity check.
            var addresses = _vm.ShowShipToLocation ? _vm.VMCallReport.ShipToAddresses.ToList() : account.Addresses;

            var addressList = new VMSelectShipTo
            {
                ShowBackButton = true,
                ShipToName = vmSwapSignee.SelectedAccount.Account.formatted_name__v,
                ShowSampleStatus = _vmCallReport.HasZvodAddressSample && !_vm.ShowShipToLocation
            };

            foreach (MAddress address in addresses)
            {
                // AddressNone and addresses the sample data says to skip are left out entirely,
                // with their Disabled flag unchanged.
                if (address == MAddress.AddressNone || _vmCallReport.CallDataSamples.SkipShipToAddress(address))
                {
                    continue;
                }
                // Disabled is written on the address objects themselves, the same objects the
                // account or call report holds.
                if (account.IsValidShipToAddress(address, hasControlledBRCSample, _vmCallReport.OnlyHasControlledCallBRCSample()) || _vm.ShowShipToLocation)
                {
                    address.Disabled = false;
                    addressList.ShipToAddresses.Add(address);
                }
                else
                {
                    address.Disabled = true;
                }
            }

            // With no usable address, the chosen account is disabled in the lookup and an error
            // explains that BRC sampling needs a ship-to address.
            if (addressList.ShipToAddresses.Count == 0)
            {
                vmSwapSignee.SelectedAccount.Enabled = false;
                vmSwapSignee.Error = MessageManager.getMessageCatalogWithDefault("BRC_SHIP_TO_REQUIRED", "TABLET", "Ship to Address is required for BRC sampling.");
                return;
            }

            swapSigneePopup.IsOpen = false;

            VSelectShipTo selectShipTo = new(addressList);
            selectShipTo.Completed += (s2, e2) =>
            {
                _vm.SwapShipToAddress(addressList, false);

                if (!addressList.HasError())
                {
                    selectShipToPopup.IsOpen = false;
                    _vm.AfterSwap();
                    enableSelectShipToAddress(true);
                    initLabels();
                }
            };

            // Back reopens the lookup and restores the previous NewCall, or clears it when there
            // was none.
            selectShipTo.BackClicked += (s2, e2) =>
            {
                selectShipToPopup.IsOpen = false;
                swapSigneePopup.IsOpen = true;
                if (_vm.LastNewCall != null)
                {
                    _vm.NewCall = _vm.LastNewCall;
                }
                else
                {
                    _vm.NewCall = null;
                }
            };

            selectShipTo.Cancelled += (_, _) =>
            {
                selectShipToPopup.IsOpen = false;
            };

            selectShipToPopup.Child = selectShipTo;
            selectShipToPopup.IsOpen = true;
        };

        swapSigneePopup.IsOpen = true;
    }

    /// <summary>
    /// Lists existing attendees in a fresh popup; moving on closes it and starts the lookup flow
    /// with the error cleared, while a valid address here ends the swap without a ship-to picker.
    /// </summary>
    private void SwappingToExistingAttendee(SeltaVo.View.Controls.TortenexAccountsLookup lookup, VMSwapSignee vmSwapSignee)
    {
        var view = new VCallSwapSignee(vmSwapSignee);

        var swapToExistingSigneePopup = new Popup()
        {
            XamlRoot = App.XamlRoot,
            Child = view
        };
        swapToExistingSigneePopup.IsOpen = true;

        view.SearchCancelled += (s, arg) =>
        {
            swapToExistingSigneePopup.IsOpen = false;
        };

        view.MoveOnToNewAttendee += (s, arg) =>
        {
            swapToExistingSigneePopup.IsOpen = false;
            vmSwapSignee.Error = string.Empty;
            swapToNewSignee(lookup, vmSwapSignee);
        };

        view.SearchCompleted += (s, arg) =>
        {
            if (vmSwapSignee.HasError())
            {
                return;
            }

            _vm.SwapSignee(vmSwapSignee);

            if (vmSwapSignee.HasError())
            {
                return;
            }

            if (_vm.NewCall == null)
            {
                swapToExistingSigneePopup.IsOpen = false;
                return;
            }

            if (_vm.NewCall.ValidateSwapAddress(true, true))
            {
                swapToExistingSigneePopup.IsOpen = false;
                _vm.AfterSwap();
                enableSelectShipToAddress(true);
            }
            else
            {
                vmSwapSignee.Error = _vm.NewCall.RecordErrors[0];
            }
        };
    }

    /// <summary>
    /// Each completion runs CreateNewCall and then SwapShipToAddress, so the change waits in
    /// NewCall until accept; if the popup closes with an error, NewCall is discarded.
    /// </summary>
    private void SelectShipToAddress_Tapped(object sender, TappedRoutedEventArgs e)
    {
        Popup popup = new Popup() { XamlRoot = App.XamlRoot };
        VMSelectShipTo vmShipTo = new VMSelectShipTo()
        {
            ShipToName = _vm.SigneeName,
            ShowSampleStatus = _vmCallReport.HasZvodAddressSample && !_vm.ShowShipToLocation
        };

        vmShipTo.InitShipToAddresses(_vm);

        VSelectShipTo selectShipTo = new VSelectShipTo(vmShipTo);
        selectShipTo.Completed += (s, e2) =>
        {
            _vm.CreateNewCall();

            _vm.SwapShipToAddress(vmShipTo, true);

            if (!vmShipTo.HasError())
            {
                popup.IsOpen = false;
                initLabels();
            }
        };

        selectShipTo.Cancelled += (s, e2) =>
        {
            popup.IsOpen = false;
        };

        popup.Closed += (s, arg) =>
        {
            if (vmShipTo.HasError())
            {
                _vm.NewCall = null;
            }
        };

        popup.Child = selectShipTo;
        popup.IsOpen = true;
    }
    private void ChkRecreateRcpt_Checked(object sender, TappedRoutedEventArgs e)
    {
        // Opens the receipt menu from the pending swapped call when there is one, otherwise from
        // the call report; unchecking does nothing here.
        CheckBox chkRcpt = sender as CheckBox;
        if (chkRcpt == null)
            return;
        if (chkRcpt.IsChecked.GetValueOrDefault())
        {
            if (_vm.NewCall != null)
            {
                _vm.NewCall.ShowMenuFlyoutCommand.Execute(chkRcpt);
            }
            else
            {
                _vm.VMCallReport.ShowMenuFlyoutCommand.Execute(chkRcpt);
            }
        }
    }

    private void BtnLock_Clicked(object sender, RoutedEventArgs e)
    {
        // Hidden Cancel means the page is locked: unlocking shows Cancel, Accept and the
        // separator, shows SwapSigner when swapping is allowed and rechecks ship-to; locking hides
        // them and disables ship-to, and the icon glyph follows the state.
        if (appBarCancel.Visibility == Visibility.Collapsed)
        {
            if (_allowSwap)
            {
                SwapSigner.Visibility = Visibility.Visible;
                enableSelectShipToAddress(true);
            }
            appBarCancel.Visibility = appBarAccept.Visibility = AppBarButtonSeparator.Visibility = Visibility.Visible;
            BtnLock.FontIconGlyph = Char.ConvertFromUtf32(0xE72E);
        }
        else
        {
            SwapSigner.Visibility = Visibility.Collapsed;
            SelectShipToAddress.IsEnabled = false;
            appBarCancel.Visibility = appBarAccept.Visibility = AppBarButtonSeparator.Visibility = Visibility.Collapsed;
            BtnLock.FontIconGlyph = Char.ConvertFromUtf32(0xE785);
        }
    }
};
