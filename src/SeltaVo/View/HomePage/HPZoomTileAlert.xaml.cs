/*
 * Shows the alert zoom tile and swaps its widget content for a progress ring after a delay. Start
 * and stop share one cancellation source, so a stop or a second start cancels any wait still
 * pending.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;
using SeltaVo.View.HomePage.WidgetTypes;
using SeltaVo.View.Utility;
using WinRT;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPZoomTileAlert : UserControl
    {
        private CancellationTokenSource _cts;

        public HPZoomTileAlert()
        {
            this.InitializeComponent();
        }
        public void StartProgressRing()
        {
            // Cancelling the earlier source restarts the 3.2 second wait instead of leaving two
            // waits running.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            _ = StartProgressRingAfterDelayAsync(TimeSpan.FromSeconds(3.2), _cts.Token);
        }
        private async Task StartProgressRingAfterDelayAsync(TimeSpan delay, CancellationToken token)
        {
            try
            {
                // Cancellation during the wait throws TaskCanceledException, which is caught, so
                // the ring never appears.
                await Task.Delay(delay, token);

                this.HPCntWidget.Visibility = Visibility.Collapsed;
                this.PrgRing.Visibility = Visibility.Visible;
                this.PrgRing.IsActive = true;
            }
            catch (TaskCanceledException)
            {
            }
        }
        public void StopProgressRing()
        {
            // This shows the widget again even when no start was pending.
            _cts?.Cancel();

            this.PrgRing.IsActive = false;
            this.PrgRing.Visibility = Visibility.Collapsed;
            this.HPCntWidget.Visibility = Visibility.Visible;
        }
    }
}
