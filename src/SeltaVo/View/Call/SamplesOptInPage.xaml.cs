/*
 * Shows a sample opt-in consent form where a user ticks a consent box, draws a signature on a
 * canvas or enters a paper consent id, and saves the result as a multichannel consent record. The
 * view model comes in as the navigation parameter, and its RecordErrors collection drives the
 * validation info bar. The pointer handlers share _dicPoint, _exited and _minLength to turn
 * pointer movement into line segments and to track how much signature has been drawn. On save,
 * those values are checked before the record is built. A drawn signature is attached as a PNG
 * base64 string, then the record is saved and the page returns to the previous page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Colors = Microsoft.UI.Colors;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Views.Controls;
using Metadata.SeltaVo.Metadata.VaultObject;
#pragma warning disable CS0067
#pragma warning disable CS1998
namespace SeltaVo.View.Call
{
    public sealed partial class SamplesOptInPage : Page, IModalPage
    {
        /// <summary>
        /// Set in OnNavigatedTo from the navigation parameter; every handler below reads it through
        /// this field.
        /// </summary>
        private VMSampleOptInPage _vm;
        private readonly IAuthProvider _authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private TortenexWarning tortenexWarning;
        /// <summary>
        /// Last anchored position for each pointer that is currently down on the canvas. An entry
        /// exists only between a press and a release, so PointerMoved draws nothing for pointers
        /// that are merely hovering.
        /// </summary>
        private Dictionary<uint, Point> _dicPoint = new Dictionary<uint, Point>();
        /// <summary>
        /// Signature length still to be drawn, counted down by segment length in PointerMoved. It
        /// can end slightly below zero, because the last segment is subtracted whole; save treats
        /// any value of zero or less as long enough.
        /// </summary>
        private double _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
        /// <summary>
        /// Set by PointerExited so that the next PointerMoved moves the anchor instead of drawing a
        /// line back from where the pointer left the canvas.
        /// </summary>
        private bool _exited = false;
        /// <summary>
        /// Number of canvas children defined before any strokes, so stroke counting and clearing
        /// skip them.
        /// </summary>
        private int _initialChildrenOnCanvas;
        private bool enableSignatureCapture = true;

        public SamplesOptInPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Returning to this page keeps the existing view model and signature state instead of
            // rebuilding it.
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            DataContext = _vm = e.Parameter as VMSampleOptInPage;
            _initialChildrenOnCanvas = SignatureCanvas.Children.Count;
            BtnClear.IsEnabled = false;
            SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
            // Unsubscribing first keeps the handler attached once if the page is navigated to
            // again with the same view model.
            _vm.RecordErrors.CollectionChanged -= RecordErrorsOnCollectionChanged;
            _vm.RecordErrors.CollectionChanged += RecordErrorsOnCollectionChanged;
        }

        private void RecordErrorsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The info bar stays open while at least one validation error exists and closes when
            // the list is emptied.
            ValidationErrorInfoBar.IsOpen = _vm.RecordErrors.Count >= 1;
        }

        private async Task InitLogo()
        {
            // Looks up the consent logo for the signed-in user's application profile, using an
            // empty profile name when no user info is available.
            string _strLogoUrl = RepoAttachment.GetConsentLogo(_metadataProvider.GetUserInfo()?.applicationProfile ?? String.Empty)
                ?.ContentPath;

            if (_strLogoUrl.IsSomething())
            {
                Image _img = new Image
                {
                    Stretch = Stretch.Uniform,
                    Source = new BitmapImage {UriSource = new Uri(_strLogoUrl)}
                };

                LogoViewbox.Child = _img;
                LogoGrid.Visibility = Visibility.Visible;
                // A star column gives the logo a share of the row; a zero-width column in the else
                // branch removes its space entirely.
                LogoColumn.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                LogoGrid.Visibility = Visibility.Collapsed;
                LogoColumn.Width = new GridLength(0);
            }
        }
        
        /// <summary>
        /// Renders the whole canvas, including any children present before drawing began, to a
        /// bitmap and converts the raw pixels to a PNG base64 string. Any failure yields an empty
        /// string, which appSave_Click treats as no signature.
        /// </summary>
        private async Task<string> getSignatureValue()
        {
            string _strImage = String.Empty;

            try
            {
                RenderTargetBitmap _rtb = new RenderTargetBitmap();
                await _rtb.RenderAsync(SignatureCanvas);

                IBuffer _buf = await _rtb.GetPixelsAsync();
                _strImage = await ImageConversionHelper.ConvertRawBmpToPngBase64(_buf,
                    Convert.ToUInt32(_rtb.PixelWidth), Convert.ToUInt32(_rtb.PixelHeight));
            }
            catch (Exception e)
            {
                // ignored
            }
            
            return _strImage;
        }
        

        private void SignatureCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            try
            {
                if (!enableSignatureCapture)
                {
                    return;
                }

                PointerPoint _pointerData = e.GetCurrentPoint(SignatureCanvas);
                // Only pointers registered by PointerPressed draw, so moving without pressing
                // leaves the canvas unchanged.
                if (_dicPoint.ContainsKey(_pointerData.PointerId))
                {
                    if (!_exited)
                    {
                        Point _currentPoint = _pointerData.Position;
                        Point _lastPoint = _dicPoint[_pointerData.PointerId];
                        double _lineLength = ViewUtils.ComputeDistance(_currentPoint, _lastPoint);
                        // Moves of 4 units or less neither draw nor move the anchor, so small
                        // steps add up. For example, from an anchor at (0,0), moves to (2,0) and
                        // (3,0) are skipped, and (5,0) draws one 5-unit line and becomes the new
                        // anchor.
                        if (_lineLength > 4)
                        {
                            Line _line = new Line
                            {
                                X1 = _lastPoint.X,
                                Y1 = _lastPoint.Y,
                                X2 = _currentPoint.X,
                                Y2 = _currentPoint.Y,
                                StrokeThickness = 4,
                                Stroke = new SolidColorBrush(Colors.Black)
                            };
                            SignatureCanvas.Children.Add(_line);

                            _dicPoint[_pointerData.PointerId] = _currentPoint;

                            if (_minLength > 0)
                            {
                                _minLength -= _lineLength;
                            }

                            BtnClear.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // After the pointer leaves and comes back, the stroke resumes from the
                        // re-entry point instead of joining it to the exit point.
                        _dicPoint[_pointerData.PointerId] = _pointerData.Position;
                    }
                }
            }
            catch (Exception exception)
            {
                // ignored
            }
            finally
            {
                // Clearing the flag here means only the first move after an exit is treated as a
                // re-entry.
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

                PointerPoint _pointerData = e.GetCurrentPoint(SignatureCanvas);

                // Pressing starts a stroke at this point; a later press with the same pointer id
                // replaces the anchor.
                _dicPoint[_pointerData.PointerId] = _pointerData.Position;
            }
            catch (Exception exception)
            {
                // ignored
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

                PointerPoint _pointerData = e.GetCurrentPoint(SignatureCanvas);
                _dicPoint.Remove(_pointerData.PointerId);
            }
            catch (Exception exception)
            {
                // ignored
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
                // Repeated exit events are ignored until another pointer event clears the flag.
                if (!enableSignatureCapture || _exited)
                {
                    return;
                }
                _exited = true;
                PointerPoint _pointerData = e.GetCurrentPoint(SignatureCanvas);
            }
            catch (Exception exception)
            {
                // ignored
            }
            finally
            {
                e.Handled = true;
            }
        }

        private async void pageRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered with handledEventsToo set to true, so a release anywhere on the page is
            // seen even though the canvas handlers mark their events handled. This ends strokes
            // whose release happens off the canvas.
            AddHandler(PointerReleasedEvent, new PointerEventHandler(pageRoot_PointerReleased), true);

            await InitLogo();

            // Select language based upon 'selectedLanguage' field of the VM
            // do not modify behaviour for existing code.
            if (LanguageListBox.SelectedIndex < 0 && _vm.SelectedLanguage != null)
                LanguageListBox.SelectedIndex = _vm.Languages.IndexOf(_vm.SelectedLanguage);
        }

        private void pageRoot_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            _exited = false;
            // Drops every tracked pointer, ending all strokes at once.
            _dicPoint.Clear();
        }

        private void SignatureCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resize the canvas object
            var canvas = (sender as Canvas);
            // Keeps a 4:1 width-to-height ratio; a canvas 800 wide becomes 200 high, and its
            // border becomes 208 high.
            canvas.Height = canvas.ActualWidth / 4;

            // This resizes the Canvas border to fit around the canvas within a boundary
            CanvasBorder.Height = canvas.Height + 8;
            CanvasBorder.Width = canvas.Width + 2;

            // Limits the logo to the signature border's height so the two line up.
            LogoGrid.MaxHeight = CanvasBorder.Height;
        }

        private void SignatureCanvasArea_Loaded(object sender, RoutedEventArgs e)
        {
            // Resize the button to be equal to the canvas
            (sender as Button).Height = SignatureCanvas.ActualHeight;
            (sender as Button).Width = SignatureCanvas.ActualWidth;
        }

        private async void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // The warning dialog is created on first use and reused for later clicks.
            if (tortenexWarning == null)
            {
                tortenexWarning = new TortenexWarning(TabletMessageManager.GetClearSignatureMessage(),
                    TabletMessageManager.GetClearMessage(), CommonMessageManager.GetCancelMessage(),
                    clearBtn_Tapped, null);
            }

            await tortenexWarning.Show(sender);
        }

        private void clearBtn_Tapped(object sender, RoutedEventArgs e)
        {
            // Removes children from the end back to the first stroke, leaving children that
            // existed before drawing in place.
            for (int _i = SignatureCanvas.Children.Count - 1; _i >= _initialChildrenOnCanvas; _i--)
            {
                SignatureCanvas.Children.Remove(SignatureCanvas.Children[_i]);
            }

            // Resets the length countdown and the signature time, so a new signature starts from
            // scratch.
            _minLength = ConstantsAPI.MINIMUM_SIGNATURE_LENGTH;
            enableSignatureCapture = true;
            BtnClear.IsEnabled = false;
            SignatureTime.Text = DateTime.Now.ToString("f", LocalizationUtils.Culture);
        }

        /// <summary>
        /// Set the values on the multichannel consent object,
        /// save it and return to the previous page
        /// </summary>
        private async void appBarSave_Click(object sender, RoutedEventArgs e)
        {
            _vm.RecordErrors.Clear();
            // Only an explicit false adds the error; an indeterminate null state passes this
            // check.
            if (ConsentCheckBox.IsChecked == false)
                _vm.AddError(SampleOptInMessageManager.GetSampleOptInConsentRequiredMessage());

            // Get the minimum points check progressively
            // Signature required unless a paper consent id can be and is given
            if (_minLength > 0 || SignatureCanvas.Children.Count - _initialChildrenOnCanvas < ConstantsAPI.MINIMUM_SIGNATURE_POINTS)
                if (_metadataProvider.GetObjectField("signature_id__v", "multichannel_consent__v") == null
                    || string.IsNullOrEmpty(PaperConsentTextBox.Text))
                    _vm.AddError(SampleOptInMessageManager.GetSampleOptInSignatureRequiredMessage());

            if (_vm.RecordErrors.Count > 0)
                return;

            // The record is created with the sample_consent__v object type of
            // multichannel_consent__v.
            ObjectType _objectType = _metadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v");
            MMultiChannelConsent _sobjToSave = SObjectBuilder.CreateNewInstance("multichannel_consent__v", _objectType.id) as MMultiChannelConsent;

            _sobjToSave.account__v = _vm.Account.id;
            var _timeStampNow = DateTime.Now;
            // The same timestamp is used for the capture time and, when present, the signature
            // time.
            _sobjToSave.capture_datetime__v = _timeStampNow;
            _sobjToSave.opt_type__v = "opt_in__v";
            _sobjToSave.signature_id__v = PaperConsentTextBox.Text;
            // Repeats the signature thresholds, so the image is attached only for a drawn
            // signature that passed them, not when a paper consent id alone satisfied validation.
            if (_minLength <= 0 && SignatureCanvas.Children.Count - _initialChildrenOnCanvas >= ConstantsAPI.MINIMUM_SIGNATURE_POINTS)
            {
                string _strBuffer = await getSignatureValue();

                // If rendering failed, the record is still saved, without signature fields.
                if (!string.IsNullOrEmpty(_strBuffer))
                {
                    _sobjToSave.signature__v = _strBuffer;
                    _sobjToSave.signature_datetime__v = _timeStampNow;
                }
            }
            
            // The view model's disclaimer and consent step runs before the record is passed to the
            // data service.
            await _vm.SaveDisclaimerAndConsent(_sobjToSave);
            
            DataServiceFactory.GetInstance().Save(_sobjToSave);

            // Within a call, the call report refreshes its opt-in status; outside one, an
            // automatic send is started.
            if (_vm.CallReport != null)
            {
                _vm.CallReport.UpdateSampleOptInStatus();
            }
            else
            {
                RealTimeSyncUtils.TriggerAutoSend();
            }
            
            TitlebarUtils.Clear();
            _vm.ReturnToPreviousPage();
        }
    }
    /// <summary>
    /// Gives ViewBase a fixed view model type, VMSearchCallDetailProducts, so other classes can
    /// derive from a non-generic base; it adds no members.
    /// </summary>
    public class SearchCallDetailProductsViewBase : Tortenex.CrmDesktop.Views.Controls.ViewBase<SeltaVo.ViewModel.Call.VMSearchCallDetailProducts>
    {
        
    }
}
