/*
 * Backs the consent capture view: the user draws a signature on a canvas, and on submit the
 * drawing and the paper consent id are checked against the view model's requirement flags. When
 * the checks pass, the drawing is encoded to Base64 and the view model is moved to its next stage.
 * A DataContext change wires up the view model, the unlock warning and an edit popup whose open
 * state and content come from bindings. Loaded loads the signature canvas and subscribes to window
 * resizing, and Unloaded unsubscribes. A separate selector picks the data template for each
 * consent field by its field type.
 */
using CommonServiceLocator;

using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

using System;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.SignatureCtrl;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.ConsentCapture;

namespace SeltaVo.View.ConsentCapture;

public sealed partial class ConsentCaptureControl : UserControl
{
    private INavigationService _navigationService;

    private VMConsentCapture _vm = null!;
    private VWarning? _unlockPopup;
    private global::SeltaVo.View.Controls.TortenexWarningYesNo? _clearWarnFlyout;
    private Microsoft.UI.Xaml.Controls.Primitives.Popup? _editPopup;
    private SignatureCanvasCaptureStrokes _captureStrokes = null!;
    /// <summary>
    /// Cached label width. Null means it has not been measured yet.
    /// </summary>
    private double? _ConsentConfirmTextWidth;

    /// <summary>
    /// Picks the longest of the four subscribe/unsubscribe labels by character count, not by drawn
    /// width. It measures that label in a SemiBold Segoe UI TextBlock at the Sunrise14 resource
    /// size, adds 2 and caches the result. For example, with the default texts, "Unsubscribe All"
    /// (15 characters) beats "Subscribe All" (13), so it is the one measured.
    /// </summary>
    public double ConsentConfirmTextWidth
    {
        get
        {
            try
            {
                if (_ConsentConfirmTextWidth == null)
                {
                    var unsubscribeAll = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_UNSUBSCRIBE_ALL, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Unsubscribe All");
                    var subscribeAll = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_SUBSCRIBE_ALL, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Subscribe All");
                    // The comparisons use a strict greater-than, so on a tie the label checked
                    // earlier is kept.
                    if (subscribeAll.Length > unsubscribeAll.Length)
                    {
                        unsubscribeAll = subscribeAll;
                    }
                    var subscribeChannel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CHANNEL_SUBSCRIBE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Subscribe");
                    if (subscribeChannel.Length > unsubscribeAll.Length)
                    {
                        unsubscribeAll = subscribeChannel;
                    }
                    var unsubscribeChannel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CONSENTCAPTURE_CHANNEL_UNSUBSCRIBE, MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE, "Unsubscribe");
                    if (unsubscribeChannel.Length > unsubscribeAll.Length)
                    {
                        unsubscribeAll = unsubscribeChannel;
                    }
                    TextBlock maxWidthTextBlock = new TextBlock();
                    maxWidthTextBlock.FontSize = (double)Application.Current.Resources["Sunrise14"];
                    maxWidthTextBlock.FontFamily = new FontFamily("Segoe UI");
                    maxWidthTextBlock.FontStretch = Windows.UI.Text.FontStretch.Normal;
                    maxWidthTextBlock.FontStyle = Windows.UI.Text.FontStyle.Normal;
                    maxWidthTextBlock.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
                    maxWidthTextBlock.Text = unsubscribeAll;
                    // A 10000 by 10000 box keeps the text from wrapping or clipping. Measure and
                    // Arrange run on a TextBlock that is not in the visual tree, and then
                    // ActualWidth is read.
                    var size = new Windows.Foundation.Size(10000, 10000);
                    var point = new Windows.Foundation.Point(0, 0);
                    maxWidthTextBlock.Measure(size);
                    maxWidthTextBlock.Arrange(new Windows.Foundation.Rect(point, size));
                    _ConsentConfirmTextWidth = maxWidthTextBlock.ActualWidth + 2;
                }
            }
            catch
            {
                // Any failure, such as a missing Sunrise14 resource, caches 0. Later reads return
                // 0 without measuring again.
                _ConsentConfirmTextWidth = 0;
            }

            return _ConsentConfirmTextWidth ?? 0;
        }
    }

    /// <summary>
    /// Replaced on every DataContext change and null before the first one, which is why the resize
    /// handler checks it.
    /// </summary>
    private ViewEditConsentSource _editConsentSource;

    /// <summary>
    /// The stroke helper is built after InitializeComponent because it needs the canvas, its
    /// border, the loaded-signature canvas and the number of children the canvas already holds from
    /// markup.
    /// </summary>
    public ConsentCaptureControl()
    {
        _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
        InitializeComponent();

        _captureStrokes = new SignatureCanvasCaptureStrokes(
            this,
            CanvasBorder,
            SignatureCanvas,
            LoadedSignatureCanvas,
            SignatureCanvas.Children.Count);
    }


#pragma warning disable IDE1006
    private async void UserControl_Loaded(object sender, RoutedEventArgs e)
#pragma warning restore IDE1006
    {
        // The signature canvas finishes loading before resizing is watched. The subscription is
        // made here and removed in MainConsentControl_Unloaded.
        await _captureStrokes.LoadSignatureCanvas();

        App.Window.SizeChanged += Current_SizeChanged;
    }

    private void Current_SizeChanged(object sender, WindowSizeChangedEventArgs args)
    {
        // Resizing only needs to reach the edit view once a view model has created it.
        if (_editConsentSource != null)
        {
            _editConsentSource.UpdateControlSize();
        }
    }

    private void MainConsentControl_Unloaded(object sender, RoutedEventArgs e)
    {
        App.Window.SizeChanged -= Current_SizeChanged;
    }

    private void backButton_Holding(object sender, HoldingRoutedEventArgs e)
    {
        //block back button pop up if user navigate to this page from consentListviewer
        if (!_vm.IsFromPopup)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }
    }

    /// <summary>
    /// Right-tapping shows the navigation history without the IsFromPopup check that holding
    /// applies.
    /// </summary>
    private void ShowNavigationHistory(object sender, RightTappedRoutedEventArgs e)
    {
        NavigationHistoryUtils.ShowNavigationHistory(sender, e);
    }

    private void SignatureCanvasArea_Loaded(object sender, RoutedEventArgs e)
    {
        // Keeps the overlay area the same size as the canvas as rendered.
        SignatureCanvasArea.Height = SignatureCanvas.ActualHeight;
        SignatureCanvasArea.Width = SignatureCanvas.ActualWidth;
    }

    private void SignatureCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        Canvas canvas = (Canvas)sender;
        // Keeps the canvas at a 4:1 width-to-height ratio. An 800 wide canvas becomes 200 high,
        // and its border becomes 208 high. The border width comes from the canvas's Width
        // property, not its ActualWidth.
        canvas.Height = canvas.ActualWidth / 4.0f;
        CanvasBorder.Height = canvas.Height + 8;
        CanvasBorder.Width = canvas.Width + 2;


        SignatureCanvasArea.Height = SignatureCanvas.ActualHeight;
        SignatureCanvasArea.Width = SignatureCanvas.ActualWidth;

    }

    private void BtnClear_Click(object sender, RoutedEventArgs e)
    {
        // The yes/no warning is built once and reused while the user keeps cancelling. After a
        // confirmed clear it is dropped, so the next click builds it again.
        if (_clearWarnFlyout == null)
        {
            _clearWarnFlyout = new Controls.TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, "Are you sure you wish to clear the signature?"), clearBtn_Tapped);
        }

        _clearWarnFlyout.Show(sender as UIElement);
    }

    private void clearBtn_Tapped(object sender, RoutedEventArgs e)
    {
        // Clearing also drops RawSignature, so an image encoded earlier cannot be submitted after
        // the drawing is gone.
        _captureStrokes.ClearStrokes();
        _clearWarnFlyout = null;
        _vm.RawSignature = null;
    }

    private async void btnSubmit_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled while validation and encoding run, so a second click cannot
        // submit twice. Exceptions are swallowed, and finally always enables the button again.
        btnSubmit.IsEnabled = false;
        try
        {
            await SubmitStage3Async();
        }
        catch (Exception)
        {
        }
        finally
        {
            btnSubmit.IsEnabled = true;
        }
    }

    /// <summary>
    /// The checks run in a fixed order: skip, signature-only, paper-only, both required with
    /// neither given, then the general path. Each later check runs only when the earlier ones fall
    /// through. For example, if only a signature is required and one is drawn, no special branch
    /// matches, and HandleNeitherRequired encodes it and advances.
    /// </summary>
    private async Task SubmitStage3Async()
    {
        if (ShouldSkipToStage4())
        {
            _vm.GotoNextStageCommand.Execute(null);
            return;
        }

        // An id made only of whitespace counts as no paper consent.
        bool hasPaperConsent = !string.IsNullOrWhiteSpace(_vm.PaperConsentId);
        bool hasSignature = !_captureStrokes.IsEmptyStrokes();

        // Route to the appropriate validation/capture path based on requirements
        if (_vm.IsSignatureOnlyRequired && !hasSignature)
        {
            await HandleSignatureOnly(hasSignature);
            return;
        }

        if (_vm.IsPaperConsentOnlyRequired && !hasPaperConsent)
        {
            HandlePaperConsentOnly(hasPaperConsent);
            return;
        }

        if (_vm.IsSignatureRequired && _vm.IsPaperConsentRequired && !hasSignature && !hasPaperConsent)
        {
            await HandleEitherField(hasPaperConsent, hasSignature);
            return;
        }

        await HandleNeitherRequired(hasPaperConsent, hasSignature);
    }

    /// <summary>
    /// Signature checks are skipped when email confirmation is chosen with a non-empty address,
    /// when the signature is hidden for double opt-in, or when the signature items are not shown.
    /// </summary>
    private bool ShouldSkipToStage4()
    {
        if (_vm.ShowConsentConfirmationMethod && _vm.IsEmailMethodChecked
            && !string.IsNullOrEmpty(_vm.SelectedEmailInfo?.Email))
        {
            return true;
        }

        return _vm.IsSignatureHidenForDoubleOptIn || !_vm.ShowSignatureItems;
    }

    /// <summary>
    /// With no strokes it only shows the invalid-signature message. Otherwise it stores the encoded
    /// strokes before moving to the next stage.
    /// </summary>
    private async Task HandleSignatureOnly(bool hasSignature)
    {
        if (!hasSignature)
        {
            var msgInvalidSign = @MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2, MessageCatalogConstants.MSG_CAT_TABLET, "The captured signature is not valid. Please clear or reenter the signature.");
            new Controls.TortenexMessageOK(msgInvalidSign).Show();
            return;
        }

        _vm.RawSignature = await _captureStrokes.CaptureStrokesToBase64();
        _vm.GotoNextStageCommand.Execute(null);
    }

    /// <summary>
    /// A paper consent id alone is enough to advance. If strokes are also present, they are encoded
    /// and stored alongside it.
    /// </summary>
    private async Task HandleEitherField(bool hasPaperConsent, bool hasSignature)
    {
        if (hasPaperConsent)
        {
            if (hasSignature)
            {
                _vm.RawSignature = await _captureStrokes.CaptureStrokesToBase64();
            }

            _vm.GotoNextStageCommand.Execute(null);
            return;
        }

        if (!hasSignature)
        {
            var signReq = MessageCatalogConstants.MSG_CONSENTCAPTURE_SIGNATURE_CAPTURE_REQUIRED;
            var signReqTitle = MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE;
            var signReqMsg = @MessageManager.getMessageCatalogWithDefault(signReq, signReqTitle, "Signature or Paper Consent id is required to capture consent.");
            new Controls.TortenexMessageOK(signReqMsg).Show();
            return;
        }

        _vm.RawSignature = await _captureStrokes.CaptureStrokesToBase64();
        _vm.GotoNextStageCommand.Execute(null);
    }

    /// <summary>
    /// The fallback message is built from the view model's paper consent id label.
    /// </summary>
    private void HandlePaperConsentOnly(bool hasPaperConsent)
    {
        if (!hasPaperConsent)
        {
            var paperConsentRequired = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CAT_FIELD_REQUIRED_CONSENT_TYPE,
                MessageCatalogConstants.MSG_CAT_CORE2,
                $"{_vm.PaperConsentIdLabel} is required in order to capture consent.");
            new Controls.TortenexMessageOK(
                paperConsentRequired).Show();
            return;
        }

        _vm.GotoNextStageCommand.Execute(null);
    }

    /// <summary>
    /// When an opt-out needs a signature and nothing was given, the message depends on what is
    /// visible. With no signature panel it asks for the paper id. With both the panel and the paper
    /// id field shown it asks for either one. With only the signature panel it reports an invalid
    /// signature.
    /// </summary>
    private async Task HandleNeitherRequired(bool hasPaperConsent, bool hasSignature)
    {
        if (_vm.IsSignatureRequiredOnOptOut && !hasPaperConsent && !hasSignature)
        {
            if (!_vm.ShowSignaturePanel)
            {
                var paperConsentRequired = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CAT_FIELD_REQUIRED_CONSENT_TYPE,
                    MessageCatalogConstants.MSG_CAT_CORE2,
                    $"{_vm.PaperConsentIdLabel} is required in order to capture consent.");
                new Controls.TortenexMessageOK(paperConsentRequired).Show();
            }
            else if (_vm.ShowPaperConsentId)
            {
                var signReq = MessageCatalogConstants.MSG_CONSENTCAPTURE_SIGNATURE_CAPTURE_REQUIRED;
                var signReqTitle = MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE;
                var signReqMsg = @MessageManager.getMessageCatalogWithDefault(signReq, signReqTitle, "Signature or Paper Consent id is required to capture consent.");
                new Controls.TortenexMessageOK(signReqMsg).Show();
            }
            else
            {
                var msgInvalidSign = @MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2, MessageCatalogConstants.MSG_CAT_TABLET, "The captured signature is not valid. Please clear or reenter the signature.");
                new Controls.TortenexMessageOK(msgInvalidSign).Show();
            }
            return;
        }

        // The strokes are encoded only when something was drawn; otherwise RawSignature is left as
        // it is. A failed encoding gives no image, and the stage does not advance without it.
        if (hasSignature)
        {
            _vm.RawSignature = await _captureStrokes.CaptureStrokesToBase64();
            if (string.IsNullOrEmpty(_vm.RawSignature))
            {
                var msgInvalidSign = @MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2, MessageCatalogConstants.MSG_CAT_TABLET, "The captured signature is not valid. Please clear or reenter the signature.");
                new Controls.TortenexMessageOK(msgInvalidSign).Show();
                return;
            }
        }

        _vm.GotoNextStageCommand.Execute(null);
    }

    /// <summary>
    /// The DataContext must be a VMConsentCapture with a LockUIVM, because both are used right away
    /// without null checks.
    /// </summary>
    private void UserControl_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        _vm = (DataContext as VMConsentCapture)!;
        // A new unlock warning is made for each view model and handed to its LockUIVM, so the view
        // model side can reach the warning.
        _unlockPopup = new VWarning(_vm.LockUIVM);
        _vm.LockUIVM.VWarning = _unlockPopup;

        // The popup is created only once. Its IsOpen binding follows ShowEditPopup on whatever
        // DataContext it holds, so assigning the new view model below points that binding at it.
        if (_editPopup == null)
        {
            _editPopup = new Popup
            {
                XamlRoot = App.XamlRoot
            };
            Binding b = new Binding();
            b.Path = new PropertyPath("ShowEditPopup");
            _editPopup.SetBinding(Popup.IsOpenProperty, b);
        }
        _editPopup.DataContext = _vm;
        // A fresh edit view replaces the popup's child on each change. Its DataContext is bound to
        // ActiveEditSource, so it shows whichever edit source the view model currently exposes.
        _editConsentSource = new ViewEditConsentSource();
        Binding b2 = new Binding();
        b2.Path = new PropertyPath("ActiveEditSource");
        _editConsentSource.SetBinding(FrameworkElement.DataContextProperty, b2);
        _editPopup.Child = _editConsentSource;

    }
}
public class ConsentTypeDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate Disclaimer { get; set; }
    public DataTemplate CheckBox { get; set; }
    public DataTemplate LinesDisplay { get; set; }
    public DataTemplate OptOutLinesDisplay { get; set; }
    public DataTemplate OptOutDisclaimer { get; set; }
    public DataTemplate ActivityCheckbox { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
        // The item must be a VMConsentFieldBase, or the cast throws. Any field type not listed
        // gets an empty DataTemplate rather than null.
        switch (((VMConsentFieldBase)item).FieldType)
        {
            case ConsentTypeFieldType.Disclaimer:
                return Disclaimer;
            case ConsentTypeFieldType.CheckBox:
                return CheckBox;
            case ConsentTypeFieldType.Lines:
                return LinesDisplay;
            case ConsentTypeFieldType.OptOutDisclaimer:
                return OptOutDisclaimer;
            case ConsentTypeFieldType.OptOutLines:
                return OptOutLinesDisplay;
            case ConsentTypeFieldType.ActivityCheckBox:
                return ActivityCheckbox;
            default:
                return new DataTemplate();
        }
    }
}
