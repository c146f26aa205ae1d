/*
 * A WinUI user control shows a progress ring while a page loads, then switches to an error message
 * with a retry button, or after a delay offers a cancel button. Setting DataLoading to true runs
 * Start, which clears the error, shows the ring and, when a cancel action exists, starts a timer.
 * Setting it to false runs Finish, which hides the control. Finish, retry mode, the timer tick and
 * unloading all tear the timer down through StopDispatcher. Retry and cancel callbacks come from
 * the constructor or the setters and are called from the button handlers.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Markup;
using WinRT;

namespace SeltaVo.View.Controls.ConnectedMode
{
    public sealed partial class PageProgressCancelRetry : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// The change callback runs when the value actually changes, so setting true twice does not
        /// restart loading; callers can also call Start and Finish directly.
        /// </summary>
        public static readonly DependencyProperty DataLoadingProperty =
                    DependencyProperty.Register("DataLoading", typeof(bool), typeof(PageProgressCancelRetry),
                            new PropertyMetadata(false, (d, a) =>
                            {
                                ((PageProgressCancelRetry)d).ChangeLoadingStatus();
                            }));



        public PageProgressCancelRetry()
        {
#pragma warning disable CS0618
            this.InitializeComponent();
#pragma warning restore CS0618
        }

        /// <summary>
        /// Either action may be null: with no retry action the retry button stays hidden, and with
        /// no cancel action no timer starts, so the cancel button never appears.
        /// </summary>
        public PageProgressCancelRetry(Action retryAction,  Action cancelAction)
        {
            _retryAction = retryAction;
            _cancelAction = cancelAction;
#pragma warning disable CS0618
            this.InitializeComponent();
#pragma warning restore CS0618
        }

        public bool DataLoading
        {
            get { return (bool)GetValue(DataLoadingProperty); }
            set { SetValue(DataLoadingProperty, value); }
        }

        /// <summary>
        /// Delay in whole seconds before the cancel button shows; with the default 10, Start builds
        /// a 10-second TimeSpan. A change takes effect on the next Start.
        /// </summary>
        int _interval = 10;
        DispatcherTimer _dispatcher = null;
        Action _retryAction, _cancelAction;

        #region Public Methods
        public int Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
            }
        }

        void ChangeLoadingStatus()
        {
            if (DataLoading)
                Start();
            else
                Finish();
        }

        public void Start()
        {
            this.ErrorText = String.Empty;
            this.Visibility = Visibility.Visible;
            this.ConnectedModeMainGrid.Visibility = Visibility.Visible;
            ConnectedModeTextBlock.Visibility = Visibility.Collapsed;
            ConnectedModeCancelButton.Visibility = Visibility.Collapsed;
            ConnectedModeRetryButton.Visibility = Visibility.Collapsed;
            ConnectedModeRing.Visibility = Visibility.Visible;
            ConnectedModeRing.IsActive = true;
            IsCtrlActive = true;
            // The earlier timer is stopped and unhooked first, so calling Start again leaves only
            // one pending tick.
            if (_dispatcher != null)
                StopDispatcher();
            if (_cancelAction != null)
            {
                _dispatcher = new DispatcherTimer();
                _dispatcher.Tick += _dispatcher_Tick;
                // The arguments are hours, minutes and seconds, so Interval is read as seconds.
                _dispatcher.Interval = new TimeSpan(0, 0, Interval);
                _dispatcher.Start();
            }
        }

        public void Finish()
        {
            StopDispatcher();
            this.Visibility = Visibility.Collapsed;
            ConnectedModeRing.IsActive = false;
            IsCtrlActive = false;
        }

        /// <summary>
        /// A null or empty message falls back to the catalog's default page-load message. SetError
        /// still hides the retry button if no retry action is set.
        /// </summary>
        public void InRetryMode(string msg = null)
        {
            StopDispatcher();
            if (String.IsNullOrEmpty(msg))
                msg = SeltaVo.ConnectedMode.EMUtils.UnableToLoadPageMsg();
            SetError(msg, true);
        }

        public void FinishOrRetry(bool isOK, string error = null)
        {
            if (isOK)
                Finish();
            else
                InRetryMode(error);
        }

        public void SetError(string errorMsg, bool retry = true)
        {
            // The requested retry flag is overridden here, so a retry button with nothing to call
            // is never shown.
            if (_retryAction == null)
                retry = false;
            ConnectedModeRing.Visibility = Visibility.Collapsed;
            ConnectedModeRing.IsActive = false;
            ConnectedModeTextBlock.Visibility = Visibility.Visible;
            ConnectedModeCancelButton.Visibility = Visibility.Collapsed;
            ConnectedModeRetryButton.Visibility = retry ? Visibility.Visible : Visibility.Collapsed;
            this.ErrorText = errorMsg;
            ConnectedModeTextBlock.Text = errorMsg;
        }

        public string LabelCancel
        {
            // The catalog is queried on each read, with "Cancel" as the fallback text.
            get { return MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"); }
        }

        public string LabelRetry
        {
            get { return MessageManager.getMessageCatalogWithDefault("RETRY", MessageCatalogConstants.MSG_CAT_COMMON, "Retry"); }
        }


        public string ErrorText { get; set; }

        public void SetRetryAction(Action retryAction)
        {
            _retryAction = retryAction;
        }

        public void SetCancelAction(Action cancelAction)
        {
            _cancelAction = cancelAction;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The timer is stopped on its first tick, so it acts as a one-shot delay: the cancel
        /// button appears while the ring keeps spinning.
        /// </summary>
        private void _dispatcher_Tick(object? sender, object e)
        {
            StopDispatcher();
            ConnectedModeCancelButton.Visibility = Visibility.Visible;
            ConnectedModeRetryButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// After the cancel callback runs, the control moves to retry mode with the default
        /// message. With no cancel action set, the click does nothing.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            if (_cancelAction != null)
            {
                _cancelAction();
                InRetryMode();
            }
        }

        private void RetryButtonClick(object sender, RoutedEventArgs e)
        {
            if (_retryAction != null)
                _retryAction();
        }

        /// <summary>
        /// Unhooking Tick and clearing the field means repeated calls do nothing, and the old timer
        /// no longer refers to this control.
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

        #endregion Private Methods

        /// <summary>
        /// Stopping the timer on unload keeps a tick from changing buttons on a control that is no
        /// longer shown.
        /// </summary>
        private void ConnectedModeMainGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            StopDispatcher();
        }


        /// <summary>
        /// Start sets this to true and Finish sets it to false. Retry mode leaves it unchanged, so
        /// it stays true while the error is shown.
        /// </summary>
        public bool IsCtrlActive
        {
            get { return (bool)GetValue(IsCtrlActiveProperty); }
            set { SetValue(IsCtrlActiveProperty, value); }
        }

        public static readonly DependencyProperty IsCtrlActiveProperty =
            DependencyProperty.Register("IsCtrlActive", typeof(bool), typeof(PageProgressCancelRetry), new PropertyMetadata(false));

        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when it has subscribers.
        /// </summary>
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
