/*
 * A busy overlay shown in a popup and driven by the BusyIndicatorAction dependency property. Start
 * opens the popup with a running spinner and, after a delay, shows a Cancel button unless an
 * outcome already arrived. Success closes the popup, and Fail keeps it open with a Retry button
 * instead of the spinner. The private _failed and _success flags are shared by the state handler
 * and the Cancel click, so the delayed Cancel reveal is skipped once either has run. Cancel
 * signals the bound CancellationTokenSource and Retry runs the bound RetryCommand, while the ring
 * grid's margin decides how gridRing_SizeChanged positions the popup.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;
using System.Threading;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls
{
    public sealed partial class BusyIndicator1 : UserControl
    {
        /// <summary>
        /// Source that the Cancel button signals; when it is null, pressing Cancel only hides the
        /// button and sets the flags.
        /// </summary>
        public CancellationTokenSource ActionCancellationTokenSource
        {
            get { return (CancellationTokenSource)GetValue(ActionCancellationTokenSourceProperty); }
            set { SetValue(ActionCancellationTokenSourceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ActionCancellationTokenSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ActionCancellationTokenSourceProperty =
            DependencyProperty.Register("ActionCancellationTokenSource", typeof(CancellationTokenSource), typeof(BusyIndicator1), new PropertyMetadata(null));

        /// <summary>
        /// The change callback runs UpdateOnBusyIndicatorAction only when the value actually
        /// changes, so assigning Start twice in a row does not restart the indicator.
        /// </summary>
        public BusyIndicatorAction BusyIndicatorAction
        {
            get { return (BusyIndicatorAction)GetValue(BusyIndicatorActionProperty); }
            set { SetValue(BusyIndicatorActionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for BusyIndicatorAction.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BusyIndicatorActionProperty =
            DependencyProperty.Register("BusyIndicatorAction", typeof(BusyIndicatorAction), typeof(BusyIndicator1), new PropertyMetadata(BusyIndicatorAction.None, (d, a) => ((BusyIndicator1)d).UpdateOnBusyIndicatorAction()));

        /// <summary>
        /// Runs as async void, so the Start branch resumes after its delay and then reads the
        /// flags, which may have been changed meanwhile by Success, Fail or a Cancel click.
        /// </summary>
        private async void UpdateOnBusyIndicatorAction()
        {
            switch (BusyIndicatorAction)
            {
                case BusyIndicatorAction.Start:
                    // Clearing both flags here makes the delayed check below react only to
                    // outcomes that arrive after this Start.
                    _failed = false;
                    _success = false;
                    // move ring
                    gridRing.Margin = new Thickness(-10000);

                    popupBusy.IsOpen = true;
                    progressSpinner.Visibility = Visibility.Visible;
                    progressSpinner.IsActive = true;
                    // The delay is given in seconds: a WaitTimeShowCancel of 5 waits 5000 ms, and
                    // 0 or a negative value falls back to 10000 ms.
                    if (WaitTimeShowCancel > 0)
                    {
                        await Task.Delay(WaitTimeShowCancel * 1000);
                    }
                    else
                    {
                        await Task.Delay(10000);
                    }

                    // If Success, Fail or a Cancel click happened during the delay, one flag is
                    // set and Cancel stays hidden.
                    if (_failed == false && _success == false)
                    {
                        btnCancel.Visibility = Visibility.Visible;
                        btnRetry.Visibility = Visibility.Collapsed;
                    }
                    break;

                case BusyIndicatorAction.Success:
                    _failed = false;
                    _success = true;
                    // back to default position
                    gridRing.Margin = new Thickness(0);

                    // Success is the only branch that closes the popup, and it hides both buttons.
                    popupBusy.IsOpen = false;
                    progressSpinner.Visibility = Visibility.Collapsed;
                    progressSpinner.IsActive = false;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnRetry.Visibility = Visibility.Collapsed;

                    break;

                case BusyIndicatorAction.Fail:
                    _failed = true;
                    _success = false;
                    // back to default position
                    gridRing.Margin = new Thickness(0);

                    // Fail leaves the popup open and swaps the spinner for Retry, so the user can
                    // run the action again.
                    popupBusy.IsOpen = true;
                    progressSpinner.Visibility = Visibility.Collapsed;
                    progressSpinner.IsActive = false;
                    btnCancel.Visibility = Visibility.Collapsed;
                    btnRetry.Visibility = Visibility.Visible;

                    break;
            }
        }

        /// <summary>
        /// A plain property rather than a dependency property, read only in UserControl_Loaded; a
        /// value of 0 or less keeps the spinner size from XAML.
        /// </summary>
        public double RingSize { get; set; }

        /// <summary>
        /// Number of seconds to wait until showing Cancel button
        /// 0 or less means the default of 10 seconds
        /// </summary>
        public int WaitTimeShowCancel
        {
            get { return (int)GetValue(WaitTimeShowCancelProperty); }
            set { SetValue(WaitTimeShowCancelProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WaitTimeShowCancel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WaitTimeShowCancelProperty =
            DependencyProperty.Register("WaitTimeShowCancel", typeof(int), typeof(BusyIndicator1), new PropertyMetadata(0));


        public RelayCommand RetryCommand
        {
            get { return (RelayCommand)GetValue(RetryCommandProperty); }
            set { SetValue(RetryCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for RetryCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RetryCommandProperty =
            DependencyProperty.Register("RetryCommand", typeof(RelayCommand), typeof(BusyIndicator1), new PropertyMetadata(null));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Message.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(BusyIndicator1), new PropertyMetadata("", (s, a) => ((BusyIndicator1)s).UpdateOnMessage()));

        /// <summary>
        /// txtFeedback becomes visible only for non-null, non-empty text, but its Text is assigned
        /// in every case, so clearing Message also clears the old text.
        /// </summary>
        private void UpdateOnMessage()
        {
            if (!string.IsNullOrEmpty(this.Message))
            {
                txtFeedback.Visibility = Visibility.Visible;
            }
            else
            {
                txtFeedback.Visibility = Visibility.Collapsed;
            }
            txtFeedback.Text = Message;
        }

        /// <summary>
        /// A number of seconds that the Cancel click uses to schedule a delayed cancel on
        /// ActionCancellationTokenSource.
        /// </summary>
        public int CancelTimeout
        {
            get { return (int)GetValue(CancelTimeoutProperty); }
            set { SetValue(CancelTimeoutProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CancelTimeout.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CancelTimeoutProperty =
            DependencyProperty.Register("CancelTimeout", typeof(int), typeof(BusyIndicator1), new PropertyMetadata(0));

        /// <summary>
        /// Localized label with "Cancel" as the fallback, applied to the button when the control
        /// loads.
        /// </summary>
        private string LabelCancel => MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

        private string LabelRetry => MessageManager.getMessageCatalogWithDefault("RETRY", MessageCatalogConstants.MSG_CAT_COMMON, "Retry");

        public BusyIndicator1()
        {
            InitializeComponent();
            // The popup receives App.XamlRoot at construction, so that value is read before the
            // control is loaded.
            popupBusy.XamlRoot = App.XamlRoot;
        }

        /// <summary>
        /// Set by Fail and by the Cancel click; together with _success it tells the delayed Start
        /// check that an outcome already arrived.
        /// </summary>
        private bool _failed;

        private bool _success;

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Marking the operation as failed stops a pending Start delay from showing Cancel
            // again.
            _failed = true;
            _success = false;
            btnCancel.Visibility = Visibility.Collapsed;
            // cancel thread
            if (ActionCancellationTokenSource != null)
            {
                if (CancelTimeout > 0)
                {
                    ActionCancellationTokenSource.CancelAfter(System.TimeSpan.FromSeconds(CancelTimeout));
                }
                // A cancelled token source stays cancelled, so a later operation needs a new
                // source bound to ActionCancellationTokenSource.
                ActionCancellationTokenSource.Cancel();
            }
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            // When no command is bound, the click does nothing and Retry stays visible.
            if (RetryCommand != null)
            {
                RetryCommand.Execute(null);
                // Only the feedback and Retry are hidden here; the spinner comes back only when
                // BusyIndicatorAction changes to Start.
                txtFeedback.Visibility = Visibility.Collapsed;
                btnRetry.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // localize
            this.btnCancel.Content = LabelCancel;
            btnRetry.Content = LabelRetry;
            // check if ring size is set
            if (RingSize > 0)
            {
                this.progressSpinner.Width = this.RingSize;
                this.progressSpinner.Height = this.RingSize;
            }
        }

        /// <summary>
        /// A zero left margin means the ring is in its default place (after Success or Fail), so
        /// the popup is shifted left by half the ring width, e.g. an ActualWidth of 80 gives an
        /// offset of -40. Start's -10000 margin gives an offset of 0.
        /// </summary>
        private void gridRing_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // when spinner is in default position align it to middle
            if (gridRing.Margin.Left == 0)
            {
                this.popupBusy.HorizontalOffset = -gridRing.ActualWidth / 2;
            }
            else
            {
                this.popupBusy.HorizontalOffset = 0;
            }
        }
    }
}
