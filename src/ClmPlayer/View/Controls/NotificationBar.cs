/*
 * Extends InfoBar so that opening it slides the bar in from the right, then closes it
 * automatically with a fade after a delay. The IsOpen change callback starts the slide-in
 * storyboard. Its Completed event starts a one-shot DispatcherTimer, and the timer's tick starts
 * the fade-out storyboard. The fade's Completed handler sets IsOpen to false and restores Opacity.
 * Closing the bar any other way stops the pending timer, and unloading stops everything and
 * detaches the handlers.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace ClmPlayer.View.Controls
{
    public sealed class NotificationBar : InfoBar
    {
        /// <summary>
        /// Read when the timer is created, so a change takes effect on the next open. With the 3
        /// second default and the two 500 ms animations, the bar is closed about 4 seconds after
        /// IsOpen turns true.
        /// </summary>
        public static readonly DependencyProperty AutoCloseDurationProperty =
            DependencyProperty.Register(
                nameof(AutoCloseDuration),
                typeof(TimeSpan),
                typeof(NotificationBar),
                new PropertyMetadata(TimeSpan.FromSeconds(3)));

        public TimeSpan AutoCloseDuration
        {
            get => (TimeSpan)GetValue(AutoCloseDurationProperty);
            set => SetValue(AutoCloseDurationProperty, value);
        }

        private DispatcherTimer? _autoCloseTimer;
        private Storyboard? _fadeOutStoryboard;
        private Storyboard? _slideInStoryboard;
        private TranslateTransform? _translateTransform;
        /// <summary>
        /// Token from RegisterPropertyChangedCallback, kept so the same callback can be removed on
        /// unload.
        /// </summary>
        private readonly long _tokenIsOpenChanged;

        public NotificationBar()
        {
            _tokenIsOpenChanged = RegisterPropertyChangedCallback(IsOpenProperty, OnIsOpenChanged);
            InitializeFadeOutStoryboard();
            InitializeSlideInStoryboard();
            Unloaded += NotificationBar_Unloaded;
        }

        private void OnIsOpenChanged(DependencyObject sender, DependencyProperty dp)
        {
            // A change to false, including the one made at the end of the fade, cancels any
            // pending timer so no fade starts on a bar that is already closed.
            if (IsOpen)
            {
                StartSlideInAnimation();
            }
            else
            {
                StopAutoCloseTimer();
            }
        }

        private void StartAutoCloseTimer()
        {
            // Stopping an earlier timer first keeps at most one countdown running.
            StopAutoCloseTimer();

            _autoCloseTimer = new DispatcherTimer
            {
                Interval = AutoCloseDuration
            };

            _autoCloseTimer.Tick += (s, e) =>
            {
                // The tick acts once, because the timer is stopped and dropped right after the
                // fade begins.
                StartFadeOutAnimation();
                StopAutoCloseTimer();
            };

            _autoCloseTimer.Start();
        }

        private void StopAutoCloseTimer()
        {
            if (_autoCloseTimer != null)
            {
                _autoCloseTimer.Stop();
                _autoCloseTimer = null;
            }
        }

        private void InitializeFadeOutStoryboard()
        {
            _fadeOutStoryboard = new Storyboard();

            var fadeOutAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(500),
                AutoReverse = false
            };

            Storyboard.SetTarget(fadeOutAnimation, this);
            Storyboard.SetTargetProperty(fadeOutAnimation, nameof(Opacity));

            _fadeOutStoryboard.Children.Add(fadeOutAnimation);
            _fadeOutStoryboard.Completed += FadeOutStoryboard_Completed;
        }

        private void StartFadeOutAnimation()
        {
            _fadeOutStoryboard.Begin();
        }

        private void FadeOutStoryboard_Completed(object? sender, object e)
        {
            // Closing before stopping the storyboard hides the bar while the animation still holds
            // Opacity at 0. Setting Opacity back to 1 keeps the next open fully visible.
            IsOpen = false;
            _fadeOutStoryboard?.Stop();
            Opacity = 1;
        }

        private void InitializeSlideInStoryboard()
        {
            _translateTransform = new TranslateTransform();
            RenderTransform = _translateTransform;
            // The bar starts shifted 400 pixels to the right. The animation below has no From, so
            // it moves X from its current value to 0 with a quadratic ease.
            _translateTransform.X = 400;

            _slideInStoryboard = new Storyboard();

            var slideInAnimation = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(500),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };

            Storyboard.SetTarget(slideInAnimation, _translateTransform);
            Storyboard.SetTargetProperty(slideInAnimation, "X");

            _slideInStoryboard.Children.Add(slideInAnimation);
            _slideInStoryboard.Completed += SlideInStoryboard_Completed;
        }

        private void StartSlideInAnimation()
        {
            _slideInStoryboard.Begin();
        }

        private void SlideInStoryboard_Completed(object? sender, object e)
        {
            StartAutoCloseTimer();
        }

        private void NotificationBar_Unloaded(object sender, RoutedEventArgs e)
        {
            StopAutoCloseTimer();
            _fadeOutStoryboard.Stop();
            _slideInStoryboard.Stop();

            UnregisterPropertyChangedCallback(IsOpenProperty, _tokenIsOpenChanged);

            _fadeOutStoryboard.Completed -= FadeOutStoryboard_Completed;
            _slideInStoryboard.Completed -= SlideInStoryboard_Completed;
            Unloaded -= NotificationBar_Unloaded;

            _fadeOutStoryboard = null;
            _slideInStoryboard = null;
            _autoCloseTimer = null;
            _translateTransform = null;
        }
    }
}
