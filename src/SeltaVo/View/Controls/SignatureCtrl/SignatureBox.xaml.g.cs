#pragma warning disable CS0108
#pragma warning disable CS0169
#pragma warning disable CS0649
#pragma warning disable CS1591

using System;

namespace SeltaVo.View.Controls.SignatureCtrl
{
    /// <summary>
    /// SignatureBox.
    /// </summary>
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
    public sealed partial class SignatureBox : 
        global::Microsoft.UI.Xaml.Controls.UserControl
    {
        private SignatureCanvasCaptureStrokes _captureStrokes;

        /// <summary>
        /// ReportStrokesChanged.
        /// </summary>
        public System.Action<bool> ReportStrokesChanged;


        private DateTime _signatureDateTime = DateTime.Now;

        private bool _isSignatureCanvasLoaded;

        /// <summary>
        /// SignatureBox.
        /// </summary>
        public SignatureBox()
        {
            DataContext = this;

            this.InitializeComponent();
            this.SetOptions(true, true);

            this.UpdateDateTimeText();
            this.UpdateClearButtonText();

            this._captureStrokes = new SignatureCanvasCaptureStrokes(this, CanvasBorder, SignatureCanvas, LoadedSignatureGrid, SignatureCanvas.Children.Count);
            this._captureStrokes.StrokesChanged += this.OnStrokesChanged;
        }

        /// <summary>
        /// SetOptions.
        /// </summary>
        public void SetOptions(bool showDateTime, bool showClearButton)
        {
            DateTimeAndClearGridLeft.Visibility = showDateTime ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            DateTimeAndClearGridRight.Visibility = showClearButton ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        /// <summary>
        /// IsEmptyStrokes.
        /// </summary>
        public bool IsEmptyStrokes()
        {
            return (_captureStrokes == null || _captureStrokes.IsEmptyStrokes());
        }

        /// <summary>
        /// ToClear.
        /// </summary>
        public void ToClear(bool showWarning)
        {
            if (!showWarning)
            {
                this.ClearTheSignature();
                this.UpdateDateTimeText();
                return;
            }

            String warningMessage = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                                        SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_CLEAR_SIGNATURE,
                                        SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET,
                                        "Are you sure you wish to clear the signature?");

            TortenexWarningYesNo warning = new TortenexWarningYesNo(
                warningMessage,
                (obj, arg) =>
                {
                    this.ClearTheSignature();
                    this.UpdateDateTimeText();
                });

            warning.Show(ClearButton);
        }

        /// <summary>
        /// CaptureSignatureToBase64.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CaptureSignatureToBase64()
        {
            return await this._captureStrokes.CaptureStrokesToBase64();
        }

        /// <summary>
        /// ToSave.
        /// </summary>
        public async void ToSave(Action<String, DateTime> callBackForData, System.Action callBackForAfterSaved = null, bool checkEmptySignature = true, Microsoft.UI.Xaml.UIElement sender = null)
        {
            // do nothing if no stroke set
            if (checkEmptySignature && this._captureStrokes.IsEmptyStrokes())
            {
                return;
            }

            // get the signature base64
            String signatureBase64 = await this.CaptureSignatureToBase64();
            // A failed capture gives no image: warn and save nothing rather than a blank signature.
            if (string.IsNullOrEmpty(signatureBase64))
            {
                new TortenexMessageOK(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_INVALID_SIGNATURE2,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_DEF_TABLET_INVALID_SIGNATURE2)).Show(sender);
                return;
            }
            if (callBackForData != null)
            {
                callBackForData(signatureBase64, this._signatureDateTime);
            }

            // do the call back for after saved
            if (callBackForAfterSaved != null)
            {
                callBackForAfterSaved();
            }

        }

        /// <summary>
        /// ToCancel.
        /// </summary>
        public void ToCancel(System.Action callBackForAfterCancelled)
        {
            this.ToClear(false);

            // do the call back for after cancelled
            if (callBackForAfterCancelled != null)
            {
                callBackForAfterCancelled();
            }
        }

        private void UpdateDateTimeText()
        {
            this._signatureDateTime = DateTime.Now;
            this.OptInDateTime.Text = this._signatureDateTime.ToString("f", Localization.LocalizationUtils.Culture);
        }

        private void UpdateClearButtonText()
        {
            String clearButtonText = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                                        SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_BUTTON_CLEAR_SIGNATURE,
                                        SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                                        "Clear Signature");
            this.ClearButton.Content = clearButtonText;
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this.ClearButton, clearButtonText);
        }

        private void ClearButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            this.ToClear(true);
        }

        private void ClearTheSignature()
        {
            this._captureStrokes.ClearStrokes();
        }

        private async void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // A Loaded after an Unloaded only re-attaches the pointer handlers, so the strokes
            // drawn so far stay and still match what ReportStrokesChanged last reported.
            if (this._isSignatureCanvasLoaded)
            {
                this._captureStrokes.ResumeSignatureCanvas();
                return;
            }

            this._isSignatureCanvasLoaded = true;
            await this._captureStrokes.LoadSignatureCanvas();
        }

        private void UserControl_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            this._captureStrokes.UnloadSignatureCanvas();
        }

        private void SignatureCanvas_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
            var canvas = sender as Microsoft.UI.Xaml.Controls.Canvas;
            canvas.Height = canvas.ActualWidth / 4.0;
            CanvasBorder.Height = canvas.Height + 8;
            CanvasBorder.Width = canvas.Width + 2;
        }

        private void OnStrokesChanged(bool hasStrokes)
        {
            ClearButton.IsEnabled = hasStrokes;
            ReportStrokesChanged?.Invoke(hasStrokes);
        }
    }
}


#pragma warning restore CS0108
#pragma warning restore CS0169
#pragma warning restore CS0649
#pragma warning restore CS1591
