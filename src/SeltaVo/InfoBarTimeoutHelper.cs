using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;

public static class InfoBarTimeoutHelper
{
    public static void AttachTimeout(InfoBar infoBar, TimeSpan? timeout = null)
    {
        ArgumentNullException.ThrowIfNull(infoBar, nameof(infoBar));
        // Capture the actual timeout value (or default if null)
        TimeSpan Timeout = timeout ?? TimeSpan.FromSeconds(4);

        // Create the timer
        var timer = new DispatcherTimer();
        timer.Interval = Timeout;

        // Timer tick event
        timer.Tick += OnTimerTick;

        // IsOpen property change callback
        long isOpenToken = infoBar.RegisterPropertyChangedCallback(
            InfoBar.IsOpenProperty, OnIsOpenChanged);

        // Closed event
        infoBar.Closed += OnInfoBarClosed;

        // Handle unloading
        if (infoBar is FrameworkElement fe)
        {
            fe.Unloaded += OnInfoBarUnloaded;
        }

        // If it's already open at attach time, start timer
        if (infoBar.IsOpen)
        {
            // The IsOpen callback fires only on a change, so a bar that is already open needs its
            // countdown started here.
            StartTimer();
        }

        // ---------------- Local methods ----------------

        void OnIsOpenChanged(DependencyObject sender, DependencyProperty dp)
        {
            // Stopping first means reopening restarts a full countdown instead of continuing the
            // old one.
            timer.Stop(); // always stop first

            if (infoBar.IsOpen)
            {
                StartTimer();
            }
        }

        void StartTimer()
        {
            // Stop then Start resets the elapsed time, so each opening gets the whole interval,
            // e.g. the full 4 seconds by default.
            timer.Stop();
            timer.Start();
        }

        void OnTimerTick(object? sender, object? e)
        {
            timer.Stop();
            // This raises the IsOpen callback, which stops the timer again and does not restart
            // it.
            infoBar.IsOpen = false; // programmatically close
        }

        void OnInfoBarClosed(InfoBar sender, InfoBarClosedEventArgs args)
        {
            timer.Stop(); // stop countdown if closed manually
        }

        // Detaches everything wired up above. After unloading, the bar no longer closes itself,
        // even if it is loaded again.
        void OnInfoBarUnloaded(object? sender, RoutedEventArgs e)
        {
            // Cleanup timer and event handlers
            timer.Stop();
            timer.Tick -= OnTimerTick;

            infoBar.UnregisterPropertyChangedCallback(
                InfoBar.IsOpenProperty, isOpenToken);

            infoBar.Closed -= OnInfoBarClosed;

            if (infoBar is FrameworkElement fe)
            {
                fe.Unloaded -= OnInfoBarUnloaded;
            }
        }
    }
}
