/*
 * Code-behind for a chart control that passes its measured width to a
 * VMKOLProfileRelatedInfoSummaryChart view model, asks the model to rebuild the chart, and replays
 * the bar animation from the start. It runs on both DataContext and size changes, because either
 * the model or the width may arrive first.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using SeltaVo.ViewModel.Account.KOLProfile;

namespace SeltaVo.View.Controls.KOLProfile
{
    public sealed partial class KOLProfileRelatedInfoSummaryChart : UserControl
    {
        public KOLProfileRelatedInfoSummaryChart()
        {
            this.InitializeComponent();
        }

        private void UserControl_DataContextChanged(
            FrameworkElement sender,
            DataContextChangedEventArgs args) {
            SetWidthAndAnimation();
        }

        private void SetWidthAndAnimation() {
            try {
                // Nothing happens until layout gives mainGrid a positive width, so an early
                // DataContext change is skipped and the later SizeChanged call does the work.
                if (DataContext != null && DataContext is VMKOLProfileRelatedInfoSummaryChart 
                    && mainGrid.ActualWidth > 0) {
                    resetAnimation();
                    var vm = DataContext as VMKOLProfileRelatedInfoSummaryChart;
                    vm.ChartWidth = mainGrid.ActualWidth;
                    vm.UpdateChart();
                    startAnimation();
                }
            } catch {
            }
        }
        private void startAnimation() {
            if (startBarAnimation != null) {
                startBarAnimation.Begin();
            }
        }
        /// <summary>
        /// Stopping and seeking to zero makes the next Begin replay from the first frame.
        /// </summary>
        private void resetAnimation() {
            if (startBarAnimation != null) {
                startBarAnimation.Stop();
                startBarAnimation.Seek(TimeSpan.Zero);
            }
        }

        private void mainGrid_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e) {
            SetWidthAndAnimation();
        }
    }
}
