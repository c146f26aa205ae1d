/*
 * A read-only view of a VMCallOtherSampleGroup, laid out as two lists that share one item source.
 * The left list takes a third of the width and the right list takes the rest. Each left row writes
 * its measured height back to its CallSample. Tapping a column header sorts the group through
 * SortOther.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using System;

using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSampleOtherForView : UserControl
    {
        /// <summary>
        /// This starts as an empty string rather than null, so the first header tap can call Equals
        /// without failing.
        /// </summary>
        private String _columnSelectedOther = "";
        private VMCallOtherSampleGroup vm;
        private bool _isAscendOther;

        public VCallSampleOtherForView()
        {
            this.InitializeComponent();
        }


        private void VCallSampleOtherForViewLoaded(object sender, RoutedEventArgs e)
        {
            vm = this.DataContext as VMCallOtherSampleGroup;

            if (vm == null) return;

            // Both lists are bound to the same collection, so their rows match one to one.
            this.OtherLeft.ItemsSource = this.OtherRest.ItemsSource = vm.SamplesInOtherGroup;

            // Widths are set once, from the border's width at load. For example, a 900 px border
            // gives 297 px on the left and 603 px on the right.
            this.OtherTopLeftHeaderBorder.Width = this.OtherLeft.Width = this.OtherListBorder.ActualWidth * 0.33;
            this.OtherTopHeaderBorder.Width = this.OtherRest.Width = this.OtherListBorder.ActualWidth * 0.67;
        }

        private void SampleLeftRowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid sampleRow = sender as Grid;

            if (sampleRow == null) return;

            SeltaVo.ViewModel.Call.CallSample sample = sampleRow.DataContext as SeltaVo.ViewModel.Call.CallSample;

            if (sample == null) return;

            sample.RowHeight = sampleRow.ActualHeight;
        }

        private void OtherColumnHeader_Click(object sender, TappedRoutedEventArgs e)
        {
            
            TortenexSunriseHeader sunriseHeader = sender as TortenexSunriseHeader;
            if (sunriseHeader != null)
            {
                var oldVaue = _columnSelectedOther;
                _columnSelectedOther = sunriseHeader.Tag as String;

                // Tapping the same column again flips the sort direction. A tap on a different
                // column always starts ascending.
                if (oldVaue.Equals(_columnSelectedOther))
                {
                    _isAscendOther = !_isAscendOther;
                }
                else
                {
                    _isAscendOther = true;
                }

                (this.DataContext as VMCallOtherSampleGroup).SortOther(_columnSelectedOther, _isAscendOther);
            }
        }
    }
}
