/*
 * Captures a handwritten signature for an order or a contract and hands it back through the
 * Strokes property. The pointer handlers draw short black line segments on SignatureCanvas for
 * each pointer id. They count down the drawn length and enable Accept once the length and
 * segment-count minimums are met. Loaded resets the canvas and shows any existing signature string
 * in LoadedSignatureGrid. While Strokes is non-empty, drawing is ignored until ClearSignature
 * empties it. Accept renders the canvas to a base64 PNG in Strokes and raises EventAccept, while
 * Cancel restores the last saved value and raises the same event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using CommonServiceLocator;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.Model;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.View.Utility;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.UI.Input.Inking;
using SeltaVo.Service;
using SeltaVo.View.Controls;
using Microsoft.UI.Xaml.Automation;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.OrderManagement
{
    public sealed partial class TapToSign : UserControl
    {
        private VMBase _vm;
        private VMContract _vmContract;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
        private TortenexWarningYesNo _clearWarnFlyout;
        /// <summary>
        /// Remaining length still to draw before Accept can be enabled; PointerMoved subtracts each
        /// segment's length, and Loaded and ClearSignature reset it.
        /// </summary>
        private double _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
        /// <summary>
        /// Set when a pointer leaves the canvas, so the next move of a tracked pointer only
        /// re-anchors instead of drawing a line across the gap; every press, move and release
        /// clears it.
        /// </summary>
        private bool _exited;
        /// <summary>
        /// Last anchored point per pointer id; an entry exists only between a press on the canvas
        /// and its release, so several fingers draw separate strokes.
        /// </summary>
        private Dictionary<uint, Point> _dicPoint = new Dictionary<uint, Point>();
        /// <summary>
        /// Children defined in XAML; counts subtract it and removal loops stop at it, so only drawn
        /// segments are counted or removed.
        /// </summary>
        private int _initialChildrenOnCanvas;

        /// <summary>
        /// Value Cancel restores; set on Loaded and after a successful Accept.
        /// </summary>
        private string _savedStrokes;

        public TapToSign(VMBase vm, string strokes, bool hideSigneePanel = false)
        {
            InitializeComponent();
            // Null becomes empty because the pointer handlers compare against string.Empty with !=
            // to decide whether drawing is allowed.
            Strokes = (strokes == null) ? string.Empty : strokes;
            _initialChildrenOnCanvas = SignatureCanvas.Children.Count;

            _vm = vm;
            var accept = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ACCEPT, MessageCatalogConstants.MSG_CAT_TABLET, "Accept");
            var clear = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BUTTON_CLEAR_SIGNATURE, MessageCatalogConstants.MSG_CAT_COMMON, "Clear Signature");
            var cancel = MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

            // Only order__v and contract__v configure titles and buttons; _vmContract stays null
            // unless the object is a contract.
            if (vm.SObjectName == "order__v")
            {
                this.DataContext = vm as VMOrder;
                this.Title.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGN, MessageCatalogConstants.MSG_CAT_TABLET, "Sign");
                this.BtnAccept.Content = accept;
                this.BtnClear.Content = clear;
                this.BtnCancel.Content = cancel;
                AutomationProperties.SetName(this.BtnAccept, accept);
                AutomationProperties.SetName(this.BtnClear, clear);
                AutomationProperties.SetName(this.BtnCancel, cancel);
            }
            else if (vm.SObjectName == "contract__v")
            {
                this.DataContext = _vmContract = vm as VMContract;
                this.OrderScrollViewer.Visibility = Visibility.Collapsed;
                this.Disclaimer.Visibility = Visibility.Collapsed;
                this.ContractGridColumn.Visibility = Visibility.Visible;
                this.ContractDateTime.Visibility = Visibility.Visible;
                this.BtnAccept.Content = accept;
                this.BtnClear.Content = clear;
                this.BtnCancel.Content = cancel;
                AutomationProperties.SetName(this.BtnAccept, accept);
                AutomationProperties.SetName(this.BtnClear, clear);
                AutomationProperties.SetName(this.BtnCancel, cancel);
                // When signing for the user, the title becomes the user's name and the early
                // return skips the acknowledgement, signee and date setup; the collapsed
                // acknowledgement panel lets drawing alone enable Accept.
                if (_vmContract.SigningForUser == true)
                {
                    var userInfo = _metadataProvider.GetUserInfo();
                    this.Title.Text = _metadataDbService.GetObjectNameFromId("user__sys", userInfo.userId);
                    this.ContractGridColumn.Visibility = Visibility.Collapsed;
                    this.ContractDateTime.Visibility = Visibility.Collapsed;
                    this.AcknowledgementPanel.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    if (!string.IsNullOrEmpty(_vmContract.AccountName))
                    {
                        this.Title.Text = _vmContract.AccountName;
                    }
                    else
                    {
                        this.Title.Text = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGN, MessageCatalogConstants.MSG_CAT_TABLET, "Sign");
                    }
                }
                // With the acknowledgement panel visible, PointerMoved never enables Accept; only
                // the checkbox state does.
                if (_metadataProvider.IsFieldOnViewLayout("contract_partner__v", _vmContract.ContractPartner.object_type__v, "acknowledgment__v") == true)
                {
                    var acknowledgment = _metadataProvider.GetFieldDefn("contract_partner__v", "acknowledgment__v", true);
                    this.AcknowledgementCheckBox.Content = acknowledgment.Label;
                    AcknowledgementCheckBox.IsChecked = _vmContract.ContractPartner.acknowledgment__v;
                    this.AcknowledgementPanel.Visibility = Visibility.Visible;
                }
                Field signeeField = _metadataProvider.GetObjectField("signee__v", "contract_partner__v", true);
                if (signeeField != null)
                {
                    this.ContractSigneeString.Text = signeeField.Label;
                    this.ContractSignee.Text = _vmContract.ContractPartner.signee__v == null ? "" : _vmContract.ContractPartner.signee__v;
                }
                else
                {
                    this.SigneePanel.Visibility = Visibility.Collapsed;
                }
                // The caller's flag hides the signee panel even when the signee field exists.
                if (hideSigneePanel)
                {
                    this.SigneePanel.Visibility = Visibility.Collapsed;
                }
                // Shows the time the control was constructed in the "g" short date and time format
                // of the app culture.
                this.ContractDateTime.Text = DateTime.Now.ToString("g", LocalizationUtils.Culture);
            }
        }

        public string Strokes { get; private set; }

        public string Signee { get; private set; }

        private void SignatureCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                // A loaded signature blocks drawing; ClearSignature must empty Strokes first.
                if (this.Strokes != string.Empty)
                {
                    return;
                }

                var pointerPoint = e.GetCurrentPoint(this.SignatureCanvas);
                if (_dicPoint.ContainsKey(pointerPoint.PointerId))
                {
                    if (_exited)
                    {
                        // First move after re-entry moves the anchor to the new position, so no
                        // segment joins the exit and entry points.
                        _dicPoint[pointerPoint.PointerId] = pointerPoint.Position;
                    }
                    else
                    {
                        var point = pointerPoint.Position;
                        var prevPoint = _dicPoint[pointerPoint.PointerId];
                        var distance = SeltaVo.View.Utility.ViewUtils.ComputeDistance(point, prevPoint);
                        // Moves of 4 units or less leave the anchor unchanged, so small moves add
                        // up. Example: anchor (0,0), a move to (2,0) draws nothing, and a move to
                        // (5,0) draws a 5-unit line from (0,0) and re-anchors there.
                        if (distance > 4)
                        {
                            var line = new Microsoft.UI.Xaml.Shapes.Line()
                            {
                                X1 = prevPoint.X,
                                Y1 = prevPoint.Y,
                                X2 = point.X,
                                Y2 = point.Y,
                                StrokeThickness = 4,
                                Stroke = new SolidColorBrush(Colors.Black),
                            };
                            this.SignatureCanvas.Children.Add(line);
                            _dicPoint[pointerPoint.PointerId] = point;

                            // Counting stops once the minimum is reached, so the value can end
                            // slightly negative but is not reduced further.
                            if (_minLength > 0)
                            {
                                _minLength -= distance;
                            }

                            // Accept is enabled once, when the drawn length and segment count both
                            // meet their minimums and no acknowledgement is required; nothing here
                            // disables it again.
                            if (!this.BtnAccept.IsEnabled && _minLength <= 0 && this.SignatureCanvas.Children.Count - _initialChildrenOnCanvas >= ConstantsAPI.MINIMUM_SIGNATURE_POINTS && this.AcknowledgementPanel.Visibility == Visibility.Collapsed)
                            {
                                this.BtnAccept.IsEnabled = true;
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
                // Runs even on the early return, so any move over the canvas ends the exited
                // state.
                _exited = false;
                e.Handled = true;
            }
        }

        private void SignatureCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (this.Strokes != string.Empty)
                {
                    return;
                }

                var pointerPoint = e.GetCurrentPoint(this.SignatureCanvas);
                // A press only records the start point; the first segment appears on a later move.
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
                if (this.Strokes != string.Empty)
                {
                    return;
                }

                var pointerPoint = e.GetCurrentPoint(this.SignatureCanvas);
                // Forgetting the pointer means its next press starts a new stroke instead of
                // joining the old one.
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
                // Repeated exit events are ignored until a press, move or release clears the flag.
                if (this.Strokes != string.Empty || _exited)
                {
                    return;
                }

                _exited = true;
                var pointerPoint = e.GetCurrentPoint(this.SignatureCanvas);
            }
            catch (Exception)
            {
            }
            finally
            {
                e.Handled = true;
            }
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered with handledEventsToo because the canvas handlers mark events handled; a
            // release anywhere on the control ends every stroke.
            this.AddHandler(PointerReleasedEvent, new PointerEventHandler(userControl_PointerReleased), true);
            ResizeCenterGrid();

            // Removes segments left from an earlier display, looping backward so indices stay
            // valid while removing.
            for (int i = this.SignatureCanvas.Children.Count - 1; i >= _initialChildrenOnCanvas; i--)
            {
                this.SignatureCanvas.Children.Remove(this.SignatureCanvas.Children[i]);
            }
            _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
            _dicPoint.Clear();
            _savedStrokes = this.Strokes;

            // With an existing signature the acknowledgement is locked, and Accept starts enabled
            // only if the stored acknowledgement is true.
            if (this.AcknowledgementPanel.Visibility == Visibility.Visible)
            {
                if (!string.IsNullOrEmpty(this.Strokes))
                {
                    this.AcknowledgementCheckBox.IsEnabled = false;
                }
                AcknowledgementCheckBox.IsChecked = _vmContract.ContractPartner.acknowledgment__v;
                this.BtnAccept.IsEnabled = (AcknowledgementCheckBox.IsChecked == true);
            }

            if (!string.IsNullOrEmpty(this.Strokes))
            {
                try
                {
                    // A string that cannot be drawn leaves the grid empty, and the error is
                    // swallowed.
                    await SeltaVo.View.Utility.CanvasUtils.StringToStrokesOnCanvas(this.Strokes, LoadedSignatureGrid);
                }
                catch (Exception) { }
            }
        }

        public void ClearResize()
        {
            // Sets row 1 back to automatic height.
            CenterGrid.RowDefinitions[1].Height = GridLength.Auto;
        }

        /// <summary>
        /// Clears all pointer anchors, so no stroke continues after any release on the control.
        /// </summary>
        private void userControl_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            _exited = false;
            _dicPoint.Clear();
        }

        /// <summary>
        /// Raised by both Accept and Cancel; after Cancel, Strokes holds the value from the last
        /// load or accept.
        /// </summary>
        public event EventHandler EventAccept;

        private void BtnClear_Tapped(object sender, RoutedEventArgs e)
        {
            // The confirmation flyout is created once and reused; confirming calls ClearSignature.
            if (this._clearWarnFlyout == null)
            {
                this._clearWarnFlyout = new TortenexWarningYesNo(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CLEAR_SIGNATURE, MessageCatalogConstants.MSG_CAT_TABLET, "Are you sure you wish to clear the signature?"), ClearSignature);
            }
            this._clearWarnFlyout.Show((sender as UIElement));
        }

        private async void BtnAccept_Tapped(object sender, RoutedEventArgs e)
        {
            // With no drawn segments, Strokes is set empty and accept goes on without the
            // invalid-signature warning.
            if (this.SignatureCanvas.Children.Count - _initialChildrenOnCanvas == 0)
            {
                this.Strokes = string.Empty;
            }
            else
            {
                try
                {
                    // Renders the canvas to pixels and stores the signature as a base64 PNG. If
                    // rendering or conversion fails, there is no image and Accept warns below.
                    RenderTargetBitmap renderBmp = new RenderTargetBitmap();
                    await renderBmp.RenderAsync(SignatureCanvas);
                    var buffer = await renderBmp.GetPixelsAsync();
                    var base64Str = await ImageConversionHelper.ConvertRawBmpToPngBase64(buffer, (uint)renderBmp.PixelWidth, (uint)renderBmp.PixelHeight);
                    this.Strokes = base64Str;
                    renderBmp = null;
                    buffer = null;
                }
                catch (Exception)
                {
                }
                // Drawing only happens while Strokes is empty, so a failed render leaves it empty
                // and the user is warned instead of accepting.
                if (string.IsNullOrEmpty(this.Strokes))
                {
                    new TortenexMessageOK(MessageManager.getMessageCatalogWithDefault("INVALID_SIGNATURE2", MessageCatalogConstants.MSG_CAT_TABLET, "The captured signature is not valid. Please clear or reenter the signature.")).Show(sender);
                    return;
                }
            }
            // The typed signee is written back only for a contract whose signee panel is shown.
            if (ContractGridColumn.Visibility == Visibility.Visible && SigneePanel.Visibility == Visibility.Visible)
            {
                _vmContract.ContractPartner.signee__v = ContractSignee.Text;
            }
            if (this.AcknowledgementPanel.Visibility == Visibility.Visible)
            {
                // Only reachable with empty Strokes when nothing was drawn. Example: zero drawn
                // segments with the acknowledgement panel shown gives Strokes empty and a warning.
                if (this.SignatureCanvas.Children.Count - _initialChildrenOnCanvas < ConstantsAPI.MINIMUM_SIGNATURE_POINTS && string.IsNullOrEmpty(this.Strokes))
                {
                    var warn = new TortenexMessageOK(MessageManager.getMessageCatalogWithDefault("INVALID_SIGNATURE2", MessageCatalogConstants.MSG_CAT_TABLET, "The captured signature is not valid. Please clear or reenter the signature."));
                    warn.Show(sender);
                    return;
                }
                // The acknowledgement is stored only after the signature check passes.
                _vmContract.ContractPartner.acknowledgment__v = AcknowledgementCheckBox.IsChecked == true;
            }
            // Recorded so a later Cancel restores this accepted value rather than the one loaded
            // at start.
            this._savedStrokes = this.Strokes;

            if (this.EventAccept != null)
            {
                this.EventAccept(sender, EventArgs.Empty);
            }
        }

        private void Cancel_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Undoes any clear or unaccepted change before notifying the host.
            this.Strokes = this._savedStrokes;
            if (this.EventAccept != null)
            {
                this.EventAccept(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A tap on the label TextBlock toggles the checkbox by hand, while the checkbox toggles
        /// itself; either way Accept follows its checked state.
        /// </summary>
        private void AcknowledgementCheckBox_Click(object sender, TappedRoutedEventArgs e)
        {
            if (sender is TextBlock)
            {
                this.AcknowledgementCheckBox.IsChecked = !(AcknowledgementCheckBox.IsChecked);
            }
            this.BtnAccept.IsEnabled = (AcknowledgementCheckBox.IsChecked == true);
        }

        /// <summary>
        /// Sums the grid margins and row heights, and if they exceed the window height minus 80,
        /// shrinks row 4 by the excess. Example: margins 20+20 and rows 760 give 800; a window of
        /// 700 gives 620 available, so the excess is 800-(620-40)=220, and a 300-high row 4 becomes
        /// 80. If the result is not positive, the row is left unchanged.
        /// </summary>
        private void ResizeCenterGrid()
        {
            var lengthCenterGrid = this.CenterGrid.Margin.Top + this.CenterGrid.Margin.Bottom;
            foreach (RowDefinition row in CenterGrid.RowDefinitions)
            {
                lengthCenterGrid += row.ActualHeight;
            }
            var availableDisplayLength = SeltaVo.App.Window.Bounds.Height - 80;
            if (lengthCenterGrid > availableDisplayLength)
            {
                var amountToResize = lengthCenterGrid - (availableDisplayLength - (this.CenterGrid.Margin.Top + this.CenterGrid.Margin.Bottom));
                var newHeight = CenterGrid.RowDefinitions[4].ActualHeight - amountToResize;
                if (newHeight > 0)
                {
                    CenterGrid.RowDefinitions[4].Height = new GridLength(newHeight);
                }
            }

        }

        /// <summary>
        /// A disclaimer size change alters the row heights, so the fit is recomputed.
        /// </summary>
        private void Disclaimer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeCenterGrid();
        }

        /// <summary>
        /// Clears both the loaded image and drawn segments and empties Strokes so drawing works
        /// again. For a contract not signed for the user, it also resets the acknowledgement and
        /// signee. Accept stays disabled until new drawing or the checkbox enables it.
        /// </summary>
        private void ClearSignature(object obj, RoutedEventArgs arg)
        {
            this.LoadedSignatureGrid.Children.Clear();
            for (int i = this.SignatureCanvas.Children.Count - 1; i >= _initialChildrenOnCanvas; i--)
            {
                this.SignatureCanvas.Children.Remove(this.SignatureCanvas.Children[i]);
            }
            _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
            this.Strokes = string.Empty;
            if (_vmContract != null && _vmContract.SigningForUser == false)
            {
                this.AcknowledgementCheckBox.IsEnabled = true;
                AcknowledgementCheckBox.IsChecked = false;
                this.ContractSignee.Text = string.Empty;
            }
            this.BtnAccept.IsEnabled = false;
        }
    }
}
