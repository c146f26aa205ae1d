/*
 * Shows an email notification that slides in when loaded. It closes after seven seconds, when its
 * storyboard completes, or when the user swipes it to the right. The drag offset is kept in a
 * TranslateTransform used as the control's render transform. Closing works by shutting the Popup
 * that hosts the control.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Threading;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.View.Controls.Email
{
    public sealed partial class EmailNotificationPopup : UserControl
    {
        private TranslateTransform _dragTranslation;

        private readonly VMNotifcationObject _vm;

        public EmailNotificationPopup(VMNotifcationObject vm)
        {
            this.InitializeComponent();

            this._vm = vm;
            this.DataContext = this._vm;

            this.ManipulationMode =
                  ManipulationModes.TranslateX
                | ManipulationModes.TranslateInertia;

            _dragTranslation = new TranslateTransform();
            this.RenderTransform = _dragTranslation;
        }

        private System.Threading.Timer _timer;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.EnterStoryboard.Begin();
            // A one-shot timer: the delay is 7000 ms and the period is infinite, so ForceCloseMe
            // runs once.
            this._timer = new System.Threading.Timer(ForceCloseMe, null, 7000, Timeout.Infinite);
        }

        private void Storyboard_Completed(object sender, object e)
        {
            this.CloseMe();
        }

        #region manipulation

        private void UserControl_ManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
        {
            _dragTranslation.X += e.Delta.Translation.X;

            if (_dragTranslation.X < 0)
            {
                _dragTranslation.X = 0;
            }
            // Clamps the offset to the range 0 to 410, so the notification can only move right,
            // and no more than 410 pixels.
            if (_dragTranslation.X > 410)
            {
                _dragTranslation.X = 410;
            }
        }

        private void UserControl_ManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            // A release past 350 pixels dismisses the notification. Otherwise it snaps back to 0;
            // for example, a release at 300 restores the original position.
            if (_dragTranslation.X > 350)
            {
                CloseMe();
            }
            else
            {
                this._dragTranslation.X = 0;
            }
        }

        private void CloseMe()
        {
            // Does nothing unless the parent is an open Popup, so calling this more than once is
            // harmless.
            if (this.Parent is Popup popup)
            {
                if (popup.IsOpen)
                {
                    popup.IsOpen = false;
                }
            }
        }

        private void ForceCloseMe(object dummy)
        {
            // The timer callback runs on a thread-pool thread, so closing is passed to the UI
            // thread before the timer is disposed.
            ThreadingUtil.ForceOnUI(this.CloseMe);
            this._timer.Dispose();
        }

        private void UserControl_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingRoutedEventArgs e)
        {
            // 960 / 1000 / 1000 = 0.00096 pixels per ms², which equals 960 pixels per second
            // squared.
            e.TranslationBehavior.DesiredDeceleration = 960.0 / 1000.0 / 1000.0;
        }
        #endregion
    }
}
