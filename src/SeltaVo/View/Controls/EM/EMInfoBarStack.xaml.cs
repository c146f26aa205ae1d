/*
 * Shows up to four independent banners, one for each of the success, error, warning and
 * informational severities. Each banner has a message dependency property and an open flag that
 * XAML can bind to. Callers use ShowMessage or its four wrappers, which set the text and then
 * raise the open flag. Each change to an open flag runs OnIsOpenChanged: opening starts a
 * five-second auto-close timer for that severity, and closing cancels it. The _timers dictionary
 * holds the live cancellation source for each severity.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SeltaVo.View.Controls.EM
{
    public sealed partial class EMInfoBarStack : UserControl
    {
        public EMInfoBarStack()
        {
            InitializeComponent();
        }

        /// <summary>
        /// How long a banner stays open before StartAutoCloseTimer closes it; all four severities
        /// use the same span.
        /// </summary>
        private static readonly TimeSpan MESSAGE_DISPLAY_TIME = TimeSpan.FromSeconds(5);

        public static readonly DependencyProperty SuccessMessageProperty = DependencyProperty.Register(nameof(SuccessMessage), typeof(string), typeof(EMInfoBarStack), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The lambda passes the severity along, so one static handler, OnIsOpenChanged, serves all
        /// four open flags.
        /// </summary>
        public static readonly DependencyProperty IsSuccessOpenProperty = DependencyProperty.Register(nameof(IsSuccessOpen), typeof(bool), typeof(EMInfoBarStack), new PropertyMetadata(false, (d, e) => OnIsOpenChanged(d, e, InfoBarSeverity.Success)));

        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(EMInfoBarStack), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsErrorOpenProperty = DependencyProperty.Register(nameof(IsErrorOpen), typeof(bool), typeof(EMInfoBarStack), new PropertyMetadata(false, (d, e) => OnIsOpenChanged(d, e, InfoBarSeverity.Error)));

        public static readonly DependencyProperty WarningMessageProperty = DependencyProperty.Register(nameof(WarningMessage), typeof(string), typeof(EMInfoBarStack), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsWarningOpenProperty = DependencyProperty.Register(nameof(IsWarningOpen), typeof(bool), typeof(EMInfoBarStack), new PropertyMetadata(false, (d, e) => OnIsOpenChanged(d, e, InfoBarSeverity.Warning)));

        public static readonly DependencyProperty InformationalMessageProperty = DependencyProperty.Register(nameof(InformationalMessage), typeof(string), typeof(EMInfoBarStack), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsInformationalOpenProperty = DependencyProperty.Register(nameof(IsInformationalOpen), typeof(bool), typeof(EMInfoBarStack), new PropertyMetadata(false, (d, e) => OnIsOpenChanged(d, e, InfoBarSeverity.Informational)));

        /// <summary>
        /// Holds at most one cancellation source per severity; StartAutoCloseTimer adds entries and
        /// only CancelTimer removes them.
        /// </summary>
        private readonly Dictionary<InfoBarSeverity, CancellationTokenSource> _timers = new();

        public string SuccessMessage
        {
            get => (string)GetValue(SuccessMessageProperty);
            set => SetValue(SuccessMessageProperty, value);
        }

        /// <summary>
        /// Any SetValue path reaches OnIsOpenChanged, not just this wrapper, because the callback
        /// is registered in the property metadata rather than in the setter.
        /// </summary>
        public bool IsSuccessOpen
        {
            get => (bool)GetValue(IsSuccessOpenProperty);
            set => SetValue(IsSuccessOpenProperty, value);
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public bool IsErrorOpen
        {
            get => (bool)GetValue(IsErrorOpenProperty);
            set => SetValue(IsErrorOpenProperty, value);
        }

        public string WarningMessage
        {
            get => (string)GetValue(WarningMessageProperty);
            set => SetValue(WarningMessageProperty, value);
        }

        public bool IsWarningOpen
        {
            get => (bool)GetValue(IsWarningOpenProperty);
            set => SetValue(IsWarningOpenProperty, value);
        }

        public string InformationalMessage
        {
            get => (string)GetValue(InformationalMessageProperty);
            set => SetValue(InformationalMessageProperty, value);
        }

        public bool IsInformationalOpen
        {
            get => (bool)GetValue(IsInformationalOpenProperty);
            set => SetValue(IsInformationalOpenProperty, value);
        }

        /// <summary>
        /// Dependency-property callbacks run only when the value actually changes, so setting true
        /// on a banner that is already open does not restart its timer.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e, InfoBarSeverity severity)
        {
            if (d is EMInfoBarStack control)
            {
                if ((bool)e.NewValue)
                {
                    control.StartAutoCloseTimer(severity);
                }
                else
                {
                    control.CancelTimer(severity);
                }
            }
        }

        /// <summary>
        /// The text is set before the open flag, so the banner has its new text when it opens and
        /// its timer starts. Example: ShowMessage("Saved", Success) sets SuccessMessage and flips
        /// IsSuccessOpen from false to true, which starts the Success timer; five seconds later
        /// IsSuccessOpen goes back to false. If the banner is already open, only the text changes.
        /// A severity outside the four cases does nothing.
        /// </summary>
        public void ShowMessage(string message, InfoBarSeverity severity)
        {
            switch (severity)
            {
                case InfoBarSeverity.Success:
                    SuccessMessage = message;
                    IsSuccessOpen = true;
                    break;

                case InfoBarSeverity.Error:
                    ErrorMessage = message;
                    IsErrorOpen = true;
                    break;

                case InfoBarSeverity.Warning:
                    WarningMessage = message;
                    IsWarningOpen = true;
                    break;

                case InfoBarSeverity.Informational:
                    InformationalMessage = message;
                    IsInformationalOpen = true;
                    break;
            }
        }

        public void ShowSuccess(string message)
        {
            ShowMessage(message, InfoBarSeverity.Success);
        }

        public void ShowError(string message)
        {
            ShowMessage(message, InfoBarSeverity.Error);
        }

        public void ShowWarning(string message)
        {
            ShowMessage(message, InfoBarSeverity.Warning);
        }

        public void ShowInformational(string message)
        {
            ShowMessage(message, InfoBarSeverity.Informational);
        }

        /// <summary>
        /// Runs as async void from the property callback, so the caller does not wait for the
        /// delay.
        /// </summary>
        private async void StartAutoCloseTimer(InfoBarSeverity severity)
        {
            // Cancel any existing timer for this severity
            CancelTimer(severity);

            // Storing the new source lets CancelTimer stop this run later without affecting the
            // other severities.
            var timerCts = new CancellationTokenSource();
            _timers[severity] = timerCts;

            var token = timerCts.Token;

            try
            {
                // If the token is cancelled before the span elapses, Task.Delay throws
                // TaskCanceledException, and the catch below swallows it.
                await Task.Delay(MESSAGE_DISPLAY_TIME, token);

                if (!token.IsCancellationRequested)
                {
                    // Closing sets the flag to false, which calls CancelTimer through
                    // OnIsOpenChanged, so this run's source is disposed and removed.
                    CloseBanner(severity);
                }
            }
            catch (TaskCanceledException)
            {
                // Timer was cancelled, do nothing
            }
        }

        /// <summary>
        /// Does nothing when no timer is stored for the severity.
        /// </summary>
        private void CancelTimer(InfoBarSeverity severity)
        {
            if (_timers.TryGetValue(severity, out var cts))
            {
                // Cancel runs before Dispose so that a pending Task.Delay on this token ends with
                // TaskCanceledException. Removing the entry afterwards keeps the disposed source
                // from being cancelled again.
                cts.Cancel();
                cts.Dispose();
                _timers.Remove(severity);
            }
        }

        /// <summary>
        /// Clears only the open flag and leaves the message text as it was; the flag change then
        /// triggers the timer cleanup.
        /// </summary>
        private void CloseBanner(InfoBarSeverity severity)
        {
            switch (severity)
            {
                case InfoBarSeverity.Success:
                    IsSuccessOpen = false;
                    break;

                case InfoBarSeverity.Error:
                    IsErrorOpen = false;
                    break;

                case InfoBarSeverity.Warning:
                    IsWarningOpen = false;
                    break;

                case InfoBarSeverity.Informational:
                    IsInformationalOpen = false;
                    break;
            }
        }
    }
}
