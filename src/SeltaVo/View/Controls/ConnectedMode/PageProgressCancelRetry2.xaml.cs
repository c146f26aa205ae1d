/*
 * Runs a caller-supplied async job behind a spinning ring, then turns its PageProgressResult into
 * either a quiet success or an error view with Cancel and Retry. Start stores the callbacks,
 * starts the ring and an optional timer, and masks input when IsMaskInputs is set. It then awaits
 * the job and sends the result through FinishOrRetry to GoodFinish or InErrorMode. The Retry
 * button reruns the same path with the stored retry function. The stored callbacks, the timer and
 * the input-mask popup are shared by all these paths, and the XAML binds to the control's own
 * properties.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI;
using SeltaVo.ConnectedMode;
using SeltaVo.Settings;
using SeltaVo.Sync;
using CommonServiceLocator;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.ConnectedMode
{
    public sealed partial class PageProgressCancelRetry2 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Default number of seconds the spinner runs before Cancel appears; also the default value
        /// of WaitTimeBeforeRetryProperty.
        /// </summary>
        private const int WaitSecondsBeforeRetry = 10;
        private readonly string _reconnectInternetMsg;
        /// <summary>
        /// Timer that reveals Cancel during a long run; it exists only while spinning with a cancel
        /// action, and is null otherwise.
        /// </summary>
        private DispatcherTimer _dispatcher;
        /// <summary>
        /// Callbacks stored by Start and read later by the button handlers, so each Start call
        /// replaces the previous set.
        /// </summary>
        private Func<Task<PageProgressResult>> _workFunc;
        private Func<Task<PageProgressResult>> _retryFunc;
        private Action _cancelAction;
        private Action _successAction;
        private Popup _popup;

        public PageProgressCancelRetry2()
        {
            // Makes XAML bindings resolve against this control, for example LabelCancel,
            // LabelRetry and the dependency properties.
            this.DataContext = this;

            // Set before InitializeComponent, so a value given in the XAML markup still overrides
            // it.
            WaitTimeBeforeRetry = WaitSecondsBeforeRetry;

            this.InitializeComponent();
            // Cached so later comparisons can tell the offline message apart from any other error
            // text.
            _reconnectInternetMsg = EMUtils.ReconnectToInternetMessage();
        }

        /// <summary>
        /// Resets the view to the running state: it clears earlier error text and buttons, shows
        /// the ring, and clears IsGoodFinish so a rerun is not reported as finished.
        /// </summary>
        private void StartSpinningUI()
        {
            IsGoodFinish = false;
            IsCtrlActive = true;
            Visibility = Visibility.Visible;
            ConnectedModeMainSP.Visibility = Visibility.Visible;

            ConnectedModeTextBlock.Visibility = Visibility.Collapsed;
            ConnectedModeTextBlock.Text = string.Empty;

            ConnectedModeCancelButton.Visibility = HyperlinkCancel.Visibility = Visibility.Collapsed;
            ConnectedModeRetryButton.Visibility = HyperlinkRetry.Visibility = Visibility.Collapsed;

            ConnectedModeRing.Visibility = Visibility.Visible;
            ConnectedModeRing.IsActive = true;

            // Stops a timer left from an earlier run; otherwise its tick could reveal Cancel too
            // early in this run.
            if (_dispatcher != null)
            {
                StopDispatcher();
            }
            // The timer is armed only when there is something to cancel; with WaitTimeBeforeRetry
            // at 10, Cancel appears after 10 seconds if the job is still running.
            if (_cancelAction != null)
            {
                _dispatcher = new Microsoft.UI.Xaml.DispatcherTimer();
                _dispatcher.Tick += _dispatcher_Tick;
                _dispatcher.Interval = new TimeSpan(0, 0, WaitTimeBeforeRetry);
                _dispatcher.Start();
            }
        }

        public async Task Start(Func<Task<PageProgressResult>> workFunc)
        {
            await Start(workFunc, null, null, null);
        }

        public async Task Start(Func<Task<PageProgressResult>> workFunc, Func<Task<PageProgressResult>> retryFunc, Action cancelAction = null)
        {
            await Start(workFunc, retryFunc, cancelAction, null);
        }


        public async Task Start(Func<Task<PageProgressResult>> workFunc, Func<Task<PageProgressResult>> retryFunc, Action cancelAction, Action successAction)
        {
            _successAction = successAction;
            _workFunc = workFunc;
            _retryFunc = retryFunc;
            _cancelAction = cancelAction;

            // With no work function the callbacks are still stored, but nothing is shown.
            if (_workFunc == null) return;

            StartSpinningUI();
            MaskInputs();
            // Inputs stay masked for the whole await; the mask is closed even if workFunc throws.
            PageProgressResult result;
            try
            {
                result = await _workFunc();
            }
            finally
            {
                UnMaskInputs();
            }

            // An exception from workFunc propagates to the caller of Start instead of reaching
            // this line.
            FinishOrRetry(result.Result, result.DisplayMsg);
        }

        /// <summary>
        /// True only after a successful run, and reset to false by each new start or retry.
        /// </summary>
        public bool IsGoodFinish { get; private set; }

        private void GoodFinish()
        {
            // Set before the success callback runs, so the callback sees the finished state.
            IsGoodFinish = true;
            ConnectedModeRing.IsActive = false;
            StopDispatcher();
            IsCtrlActive = false;
            Visibility = Visibility.Collapsed;
            _successAction?.Invoke();
        }

        private void FinishOrRetry(bool isOK, string errorMsg)
        {
            if (isOK)
            {
                GoodFinish();
            }
            else
            {
                InErrorMode(errorMsg);
            }
        }

        /// <summary>
        /// Callers can use this to force the error view. The offline message wins over everything,
        /// then a non-empty msg, then the default text; for example, msg "Timeout" with no
        /// connection shows the reconnect message.
        /// </summary>
        public void InErrorMode(string msg = null)
        {
            // Stopped so that a pending tick cannot change the button layout after the error view
            // is shown.
            StopDispatcher();

            if (string.IsNullOrEmpty(msg))
            {
                msg = EMUtils.UnableToLoadPageMsg();
            }

            if (!CommFunc.IsInternet())
            {
                msg = _reconnectInternetMsg;
            }

            ShowErrorUIWithRetry(msg);
        }

        private void ShowErrorUIWithRetry(string errorMsg)
        {
            bool haveRetry = _retryFunc != null;

            ConnectedModeRing.Visibility = Visibility.Collapsed;
            ConnectedModeRing.IsActive = false;

            ConnectedModeTextBlock.Text = errorMsg;
            // Only the offline message is shown as text; other errors stay in the collapsed text
            // block, where ErrorIcon_Tapped reads them.
            ConnectedModeTextBlock.Visibility = errorMsg == _reconnectInternetMsg ? Visibility.Visible : Visibility.Collapsed;

            ConnectedModeCancelButton.Visibility = HyperlinkCancel.Visibility = Visibility.Visible;
            // Retry and its hyperlink appear only when a retry function was given, while Cancel
            // appears in every error view.
            ConnectedModeRetryButton.Visibility = haveRetry ? Visibility.Visible : Visibility.Collapsed;
            HyperlinkRetry.Visibility = ConnectedModeRetryButton.Visibility;
        }

        /// <summary>
        /// Looked up on each read, with the English text as the fallback.
        /// </summary>
        public string LabelCancel
        {
            get { return MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); }
        }

        public string LabelRetry
        {
            get { return MessageManager.getMessageCatalogWithDefault("RETRY", MessageCatalogConstants.MSG_CAT_COMMON, "Retry"); }
        }

        /// <summary>
        /// Fires once per run: it shows Cancel while the ring keeps spinning and keeps Retry
        /// hidden, since the job has not failed yet.
        /// </summary>
        private void _dispatcher_Tick(object sender, object e)
        {
            StopDispatcher();
            ConnectedModeCancelButton.Visibility = HyperlinkCancel.Visibility = Visibility.Visible;
            ConnectedModeRetryButton.Visibility = HyperlinkRetry.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only calls the callback; hiding or resetting the control is left to the caller.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            _cancelAction?.Invoke();
        }

        /// <summary>
        /// async void because it is an event handler; exceptions from retryFunc show the error
        /// view.
        /// </summary>
        private async void RetryButtonClick(object sender, RoutedEventArgs e)
        {
            if (_retryFunc == null) return;

            StartSpinningUI();
            MaskInputs();
            PageProgressResult result;
            try
            {
                result = await _retryFunc();
            }
            catch (Exception)
            {
                // InErrorMode gets no message here, so the default or offline text is shown rather
                // than the exception's.
                UnMaskInputs();
                InErrorMode();
                return;
            }
            UnMaskInputs();

            FinishOrRetry(result.Result, result.DisplayMsg);
        }

        private void ErrorIcon_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // There is nothing to show for empty text, and the offline message is already visible.
            if (string.IsNullOrEmpty(ConnectedModeTextBlock.Text) || ConnectedModeTextBlock.Text == _reconnectInternetMsg) return;

            // Passes the hidden error text as a single entry to the errors view model and opens it
            // as a modal.
            var vm = ServiceLocator.Current.GetInstance<VMViewRecordErrors>();
            vm.UpdateRecordErrors([ConnectedModeTextBlock.Text]);
            ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMediaLibraryRootVMCommon>().ShowModal(vm);
        }

        /// <summary>
        /// Unsubscribing and clearing the field drop the handler reference and let StartSpinningUI
        /// build a fresh timer; does nothing when no timer exists.
        /// </summary>
        private void StopDispatcher()
        {
            if (_dispatcher != null)
            {
                _dispatcher.Stop();
                _dispatcher.Tick -= _dispatcher_Tick;
                _dispatcher = null;
            }
        }

        /// <summary>
        /// Closes and drops the mask so that an unloaded control leaves no popup covering the
        /// window.
        /// </summary>
        private void CtrlUnloaded(object sender, RoutedEventArgs e)
        {
            if (_popup != null)
            {
                _popup.IsOpen = false;
                _popup = null;
            }

            IsCtrlActive = false;
            Visibility = Visibility.Collapsed;
            StopDispatcher();
        }

        private void MaskInputs()
        {
            if (!IsMaskInputs) return;
            if (_popup == null)
            {
                // The transparent (not null) background makes the canvas take pointer input, so
                // clicks beneath the popup are blocked; its size comes from the window when the
                // popup is first built and is reused afterwards.
                Canvas canvas = new Canvas { Background = new SolidColorBrush(Colors.Transparent), Width = App.Window.Bounds.Width, Height = App.Window.Bounds.Height };
                _popup = new Popup { XamlRoot = App.XamlRoot, IsLightDismissEnabled = false, VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Stretch, HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch };
                _popup.Child = canvas;
            }

            if (_popup != null)
            {
                // The same popup is reopened on each run instead of being rebuilt.
                _popup.IsOpen = true;
            }
        }

        private void UnMaskInputs()
        {
            if (!IsMaskInputs) return;
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        #region DependencyProperties
        public bool IsCtrlActive
        {
            get { return (bool)GetValue(IsCtrlActiveProperty); }
            set { SetValue(IsCtrlActiveProperty, value); }
        }

        public int WaitTimeBeforeRetry
        {
            get { return (int)GetValue(WaitTimeBeforeRetryProperty); }
            set { SetValue(WaitTimeBeforeRetryProperty, value); }
        }

        public bool IsSunriseStyle
        {
            get { return (bool)GetValue(IsSunriseStyleProperty); }
            set { SetValue(IsSunriseStyleProperty, value); }
        }

        public double RingSize
        {
            get { return (double)GetValue(RingSizeProperty); }
            set { SetValue(RingSizeProperty, value); }
        }

        /// <summary>
        /// Determine if inputs should be masked while I'm active
        /// </summary>
        public bool IsMaskInputs
        {
            get { return (bool)GetValue(IsMaskInputsProperty); }
            set { SetValue(IsMaskInputsProperty, value); }
        }

        /// <summary>
        /// Defaults: inactive, 10 seconds, style flag on, ring size 50, and no input mask.
        /// </summary>
        public static readonly DependencyProperty IsCtrlActiveProperty = DependencyProperty.Register("IsCtrlActive", typeof(bool), typeof(PageProgressCancelRetry2), new PropertyMetadata(false));
        public static readonly DependencyProperty WaitTimeBeforeRetryProperty = DependencyProperty.Register("WaitTimeBeforeRetry", typeof(int), typeof(PageProgressCancelRetry2), new PropertyMetadata(WaitSecondsBeforeRetry));
        public static readonly DependencyProperty IsSunriseStyleProperty = DependencyProperty.Register("IsSunriseStyle", typeof(bool), typeof(PageProgressCancelRetry2), new PropertyMetadata(true));
        public static readonly DependencyProperty RingSizeProperty = DependencyProperty.Register("RingSize", typeof(double), typeof(PageProgressCancelRetry2), new PropertyMetadata(50d));
        public static readonly DependencyProperty IsMaskInputsProperty = DependencyProperty.Register("IsMaskInputs", typeof(bool), typeof(PageProgressCancelRetry2), new PropertyMetadata(false));
        #endregion
    }
}
