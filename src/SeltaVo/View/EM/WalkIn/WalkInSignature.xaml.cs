/*
 * Lets a person draw a signature on a canvas with the mouse, pen or touch, then checks and saves
 * it through the view model before closing the popup that hosts this control. Pointer press, move,
 * exit and release handlers share the per-pointer last-point dictionary, the exited flag and the
 * remaining minimum stroke length. A press must come before moves for that pointer to draw
 * anything. Finishing renders the canvas to a PNG Base64 string, checks its length and stroke
 * totals, saves it, optionally shows a two-second thank-you popup, and then sets EndResult and
 * closes PopupHandle.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls.ConnectedMode;
using SeltaVo.View.Utility;
using SeltaVo.View.EM.General;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM.WalkIn;
using SeltaVo.ViewModel.MedicalEvent;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.UI;
using SeltaVo.ConnectedMode;


namespace SeltaVo.View.EM.WalkIn;

public sealed partial class WalkInSignature : UserControl, IGenericPagePopup
{
    bool enableSignatureCapture;
    private Popup _thankPopup = null;
    /// <summary>
    /// Last drawn point for each pointer id. A pointer draws only while it has an entry, added on
    /// press and removed on release.
    /// </summary>
    Dictionary<uint, Point> _dicPoint = new Dictionary<uint, Point>();
    /// <summary>
    /// Stroke length still needed. Each drawn segment takes its length off this value, and Finish
    /// accepts the signature only once it is zero or below.
    /// </summary>
    double _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
    /// <summary>
    /// Set when a pointer leaves the canvas. The next move then only moves the stored point, so no
    /// line is drawn across the gap back in.
    /// </summary>
    bool _exited;
    /// <summary>
    /// Number of children declared in XAML on the canvas. Clear and Finish count and remove only
    /// the lines added after these.
    /// </summary>
    int _initialChildrenOnCanvas;

    VMEventAttendee _vmEventAttendee = null;
    VMWalkInSignature _vm = null;
    private DispatcherTimer _dispatcher;

    #region Constructor and Events that happen before the view is loaded
    public WalkInSignature(VMWalkInSignature vm)
    {
        _vm = vm;
        _vmEventAttendee = _vm.VMEventAttendee;
        enableSignatureCapture = true;
        HasSignature = false;
        this.DataContext = _vm;
        this.InitializeComponent();
        // Taken after InitializeComponent so the XAML-declared children are counted.
        _initialChildrenOnCanvas = SignatureCanvas.Children.Count;
    }
    #endregion
    #region Events that occur when the view loads, or is resized
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Use AddHandler so that handled events are seen too
        // This will catch the release event even if the mouse moves outside the canvas/control
        AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler(userControl_PointerReleased), true);

        // Restores an earlier meal choice only when the option is shown and a value exists. With a
        // null value, neither radio button is checked.
        if (_vm.MealOptInData != null && _vm.ShowMealOption)
        {
            if ((bool)_vm.MealOptInData)
            {
                MealYes.IsChecked = true;
            }
            else
            {
                MealNo.IsChecked = true;
            }
        }
    }
    private void userControl_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // Runs for any release within the control, ensuring we exit cleanly
        _exited = false;
        // Ends every pointer's stroke, including one released outside the canvas, so the next move
        // cannot join onto an old point.
        _dicPoint.Clear();
    }
    public bool HasSignature { get; private set; }
    /// <summary>
    /// Renders the canvas at its current state and converts the raw pixels to a PNG Base64 string.
    /// Any exception leaves the result empty, and Finish rejects an empty result.
    /// </summary>
    private async Task<string> getSignatureValue()
    {
        String signatureKey = String.Empty;
        var renderedImage = new RenderTargetBitmap();
        try
        {
            await renderedImage.RenderAsync(SignatureCanvas);
            IBuffer renderedPixels = await renderedImage.GetPixelsAsync();
            signatureKey = await ImageConversionHelper.ConvertRawBmpToPngBase64(renderedPixels, (uint)renderedImage.PixelWidth, (uint)renderedImage.PixelHeight);
            renderedImage = null;
        }
        catch (Exception)
        {
            ;
        }

        return signatureKey;
    }

    private void SignatureCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        try
        {
            if (!enableSignatureCapture)
            {
                return;
            }
            PointerPoint ptrPt = e.GetCurrentPoint(SignatureCanvas);
            // Moves without an earlier press on the canvas, such as hovering, have no entry and
            // draw nothing.
            if (_dicPoint.ContainsKey(ptrPt.PointerId))
            {
                if (_exited)
                {
                    _dicPoint[ptrPt.PointerId] = ptrPt.Position;
                }
                else
                {
                    Point pos1 = ptrPt.Position;
                    Point pos2 = _dicPoint[ptrPt.PointerId];
                    double distance = ViewUtils.ComputeDistance(pos1, pos2);
                    // Example: a move of 3 units from the stored point draws nothing and keeps the
                    // old point, so several short moves add up until the gap passes 4.
                    if (distance > 4) // otherwise ignore point as duplicate
                    {
                        var line = new Microsoft.UI.Xaml.Shapes.Line() { X1 = pos2.X, Y1 = pos2.Y, X2 = pos1.X, Y2 = pos1.Y };
                        line.StrokeThickness = 4;
                        line.Stroke = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Black);
                        SignatureCanvas.Children.Add(line);
                        _dicPoint[ptrPt.PointerId] = pos1;
                        // The subtraction stops once the value reaches zero or below, so it can
                        // never keep falling while the person keeps drawing.
                        if (_minLength > 0)
                        {
                            _minLength -= distance;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            ;
        }
        finally
        {
            // Runs even after the early return, so one move after an exit re-anchors the point and
            // then drawing resumes.
            _exited = false;
            e.Handled = true;
        }
    }

    private void SignatureCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        try
        {
            if (!enableSignatureCapture)
            {
                return;
            }
            PointerPoint ptrPt = e.GetCurrentPoint(SignatureCanvas);
            // Overwrites any earlier entry, so a new press always starts a fresh stroke.
            _dicPoint[ptrPt.PointerId] = ptrPt.Position;
        }
        catch (Exception)
        {
            ;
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
            if (!enableSignatureCapture)
            {
                return;
            }
            PointerPoint ptrPt = e.GetCurrentPoint(SignatureCanvas);
            _dicPoint.Remove(ptrPt.PointerId);
        }
        catch (Exception)
        {
            ;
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
            // Only the first exit in a row matters. The flag stays set until the next move, press
            // or release clears it.
            if (!enableSignatureCapture || _exited)
            {
                return;
            }
            _exited = true;
            e.GetCurrentPoint(SignatureCanvas);
        }
        catch (Exception)
        {
            ;
        }
        finally
        {
            e.Handled = true;
        }
    }

    private async void BtnClear_Click(object sender, RoutedEventArgs e)
    {
        bool answer = await EMUtils.AskForYesNoConfirmationPopup(_vm.SureToClearSignature);
        if (answer)
        {
            // Always removes the child at the first index past the XAML children until only those
            // remain, so drawn lines go from oldest to newest.
            while (SignatureCanvas.Children.Count > _initialChildrenOnCanvas)
            {
                SignatureCanvas.Children.Remove(SignatureCanvas.Children[_initialChildrenOnCanvas]);
            }
            // Resetting the length, capture flag and timestamp makes the canvas behave as if
            // nothing had been drawn.
            _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
            enableSignatureCapture = true;
            SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
        }
    }

    private async void BtnFinish_Click(object sender, RoutedEventArgs e)
    {
        // Rendered before the checks because its emptiness and length are part of the validation.
        String signatureKey = await getSignatureValue();
        // Rejects the signature if too little stroke length was drawn, too few segments were
        // added, rendering failed, or the Base64 string is longer than the allowed maximum.
        if (_minLength > 0 || SignatureCanvas.Children.Count - _initialChildrenOnCanvas < ConstantsAPI.MINIMUM_SIGNATURE_POINTS || string.IsNullOrEmpty(signatureKey) || signatureKey.Length > ConstantsAPI.MAXIMUM_SIGNATURE_STRING_LENGTH)
        {
            String invalidSigMessageTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE,
                                                                                         MessageCatalogConstants.MSG_CAT_TABLET,
                                                                                         MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE,
                                                                                         []);
            String invalidSigMessageDesc = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2,
                                                                                         MessageCatalogConstants.MSG_CAT_TABLET,
                                                                                         MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE2,
                                                                                         []);
            new ScrollableDialogBox(invalidSigMessageTitle, invalidSigMessageDesc).ShowWarning();
        }
        else
        {
            // update progress ring background
            ProgressRingButton? progressBtn = sender as ProgressRingButton;
            // Only when the sender is a ProgressRingButton is a spinner shown around the save.
            // Both branches then save and finish in the same way.
            if (progressBtn != null)
            {
                progressBtn.ProgressRingColor = Application.Current.Resources["ColorV"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                progressBtn.StartProgressRing(true);
                await _vm.SaveSignatureData(signatureKey);
                progressBtn.StopProgressRing();
                if (_vm.ShowThankyouNotice == true)
                    TwoSecondsThankYouPopup();
                else
                    FinishAndBack(true);
            }
            else
            {
                await _vm.SaveSignatureData(signatureKey);
                if (_vm.ShowThankyouNotice == true)
                    TwoSecondsThankYouPopup();
                else
                    FinishAndBack(true);
            }
        }
    }

    private void MealYes_Click(object sender, RoutedEventArgs e)
    {
        // The choice goes straight to the view model, so Loaded can restore it if the control is
        // shown again.
        _vm.MealOptInData = true;
    }

    private void MealNo_Click(object sender, RoutedEventArgs e)
    {
        _vm.MealOptInData = false;
    }

    private void GoBack_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        // Closes the popup with HasSignature false, and nothing is saved.
        FinishAndBack(false);
    }

    /// <summary>
    /// EndResult is set to this control so the code that opened the popup can read HasSignature
    /// once it closes. The thank-you popup is closed first so it does not stay open over the page.
    /// </summary>
    private void FinishAndBack(bool hasSignature)
    {
        HasSignature = hasSignature;

        if (_thankPopup != null)
        {
            _thankPopup.IsOpen = false;
            _thankPopup = null;
        }

        EndResult = this;
        if (PopupHandle != null)
        {
            PopupHandle.IsOpen = false;
        }
    }

    private void TwoSecondsThankYouPopup()
    {
        // Disables the meal and accept/clear buttons so nothing can change or be resubmitted while
        // the thank-you notice shows.
        MealNo.IsEnabled = MealYes.IsEnabled = false;
        appBarAccept.IsEnabled = appBarClear.IsEnabled = false;

        _thankPopup = new Popup()
        {
            XamlRoot = SeltaVo.App.XamlRoot,
            IsLightDismissEnabled = false,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalOffset = 0,
            HorizontalOffset = 0
        };

        var childPopup = new WalkInSignatureThankYou(_thankPopup);
        _thankPopup.Child = childPopup;
        _thankPopup.IsOpen = true;

        _dispatcher = new DispatcherTimer();
        _dispatcher.Tick += Dispatcher_Tick;
        // After two seconds the tick handler closes both popups with the signature marked as
        // present.
        _dispatcher.Interval = new TimeSpan(0, 0, 2);
        _dispatcher.Start();
    }

    private void Dispatcher_Tick(object sender, object e)
    {
        // If the thank-you popup was already cleared by FinishAndBack, the tick returns without
        // closing anything again.
        if (_dispatcher == null || _thankPopup == null)
            return;

        _dispatcher.Stop();
        _dispatcher = null;

        FinishAndBack(true);
    }
    #endregion

    #region IGenericPopup

    public Popup PopupHandle { get; set; }
    public object EndResult { get; set; }


    private void MainGrid_Loaded(object sender, RoutedEventArgs e)
    {
        MainGrid.Width = ProportionalWidth();
        MainGrid.MaxHeight = ProportionalHeight();
        // Removing the handler before adding it keeps it subscribed once, even if the grid loads
        // more than once.
        App.Window.SizeChanged -= Current_SizeChanged;
        App.Window.SizeChanged += Current_SizeChanged;
    }

    private void MainGrid_UnLoaded(object sender, RoutedEventArgs e)
    {
        // Detaches the load and unload handlers and the window resize handler when the grid
        // unloads.
        MainGrid.Loaded -= MainGrid_Loaded;
        MainGrid.Unloaded -= MainGrid_UnLoaded;
        App.Window.SizeChanged -= Current_SizeChanged;
    }

    private void Current_SizeChanged(object sender, WindowSizeChangedEventArgs args)
    {
        MainGrid.Width = ProportionalWidth();
        MainGrid.MaxHeight = ProportionalHeight();
    }

    /// <summary>
    /// Scales the width from a 1366-wide reference window down to a 960-wide layout, with 960 as
    /// the cap. Example: a 1024-wide window gives 1024 × 960 / 1366 ≈ 719.6, and a 1920-wide window
    /// gives 960.
    /// </summary>
    private double ProportionalWidth()
    {
        double originalRes = 1366;
        double originalWindow = 960;
        double resConversion = (App.Window.Bounds.Width * originalWindow) / originalRes;
        if (resConversion > 960)
        {
            resConversion = 960;
        }
        return resConversion;
    }

    /// <summary>
    /// A window 720 tall or taller gets 720. A shorter one is scaled by 720/768, so a 600-tall
    /// window gives 600 × 720 / 768 = 562.5.
    /// </summary>
    private double ProportionalHeight()
    {
        double originalRes = 768;
        double originalWindow = 720;
        if (App.Window.Bounds.Height >= originalWindow)
        {
            return originalWindow;
        }
        else
        {
            return ((App.Window.Bounds.Height * originalWindow) / originalRes);
        }
    }
    #endregion

}
