/*
 * Hosts a call report's sampling and promotion lists and wires them to the VMCallSampling taken
 * from the report passed in. The constructor binds each list and tags its add button. Once the
 * control has loaded, it sizes the split columns from the measured container widths and only then
 * asks the view model to set up its collection-change handling. Header taps toggle a per-section
 * sort state and pass the column key and direction to the matching sort method on the view model.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;


namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSample : UserControl
    {
        /// <summary>
        /// The same instance becomes the DataContext, so the header handlers' cast of DataContext
        /// reaches this object.
        /// </summary>
        private VMCallSampling _callSampling;

        /// <summary>
        /// Last sorted column key and direction for the samples list; an empty key matches no
        /// header tag, so the first tap on any header sorts ascending.
        /// </summary>
        private string _columnSelected = "";
        private bool _isAscend = false;

        #region BRC
        /// <summary>
        /// Each section below keeps its own key and direction, so sorting one list leaves the
        /// others' toggles untouched.
        /// </summary>
        private string _columnSelectedBRC = "";
        private bool _isAscendBRC = false;
        #endregion

        #region AltSamples
        private string _columnSelectedAltSample = "";
        private bool _isAscendAltSample = false;
        #endregion

        #region HVPs
        private string _columnSelectedHVP = "";
        private bool _isAscendHVP = false;
        #endregion

        #region Promotions
        private string _columnSelectedPromo = "";
        private bool _isAscendPromo = false;
        #endregion

        /// <summary>
        /// The report must expose VMCallSampling with its CallReport collections already created,
        /// since every list is bound here and none is rebound later.
        /// </summary>
        public VCallSample(VMCallReport callReport)
        {
            this.InitializeComponent();
            _callSampling = callReport.VMCallSampling;

            this.DataContext = _callSampling;
            // The left and rest lists of each pair share one collection, so both halves show the
            // same rows in the same order.
            SampleLeft.ItemsSource = SampleRest.ItemsSource = _callSampling.CallReport.CallSamples;
            BRCLeft.ItemsSource = BRCRest.ItemsSource = _callSampling.CallReport.CallBRCSamples;
            AltSampleLeft.ItemsSource = AltSampleRest.ItemsSource = _callSampling.CallReport.CallAltSamples;
            HVPromoLeft.ItemsSource = HVPromoRest.ItemsSource = _callSampling.CallReport.CallHVPromotions;
            PromoLeft.ItemsSource = PromoRest.ItemsSource = _callSampling.CallReport.CallPromotions;
            OthersItemsControl.ItemsSource = _callSampling.OthersGroups;

            // These tag strings are fixed keys attached to the add buttons and are used as given.
            AddSampleBtn.Tag = "sample__v";
            AddBRCBtn.Tag = "brc__v";
            AddAltSampleBtn.Tag = "alternative_sample__v";
            AddHVPromoBtn.Tag = "high_value_promotional__v";
            AddPromoBtn.Tag = "promotional__v";
        }

        /// <summary>
        /// ActualWidth is only known after layout, so widths are set here rather than in the
        /// constructor. For example, a 600-wide sample border gives 198 to the left part and 402 to
        /// the rest, while the other three table pairs split evenly at 300 each.
        /// </summary>
        private void VCallSample_Loaded(object sender, RoutedEventArgs e)
        {
            if (_callSampling.ShowTableView)
            {
                SampleTopLeftHeaderBorder.Width = SampleLeft.Width = SampleListBorder.ActualWidth * .33;
                SampleTopHeaderBorder.Width = SampleRest.Width = SampleListBorder.ActualWidth * .67;
                BRCTopLeftHeaderBorder.Width = BRCLeft.Width = BRCTopHeaderBorder.Width = BRCRest.Width = BRCListBorder.ActualWidth * .5;
                AltSampleTopLeftHeaderBorder.Width = AltSampleLeft.Width = AltSampleTopHeaderBorder.Width = AltSampleRest.Width = AltSampleListBorder.ActualWidth * .5;
                HVPTopLeftHeaderBorder.Width = HVPromoLeft.Width = HVPTopHeaderBorder.Width = HVPromoRest.Width = HVPromoListBorder.ActualWidth * .5;
            }

            // The promotions table follows a separate flag from the other four tables but uses the
            // same one-third / two-thirds split.
            if (_callSampling.ShowTableViewInViewMode)
            {
                PromoTopLeftHeaderBorder.Width = PromoLeft.Width = PromoListBorder.ActualWidth * .33;
                PromoTopHeaderBorder.Width = PromoRest.Width = PromoListBorder.ActualWidth * .67;
            }
            // Called after the widths are set, and again on every Loaded event if the control is
            // reloaded.
            _callSampling.SetupCollectionsChanged();
        }

        /// <summary>
        /// Copies the measured height of a left row's Grid onto its CallSample; any other sender,
        /// or a row whose DataContext is not a CallSample, is ignored.
        /// </summary>
        private void SampleLeftRowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid senderElement = sender as Grid;

            if (senderElement is null)
                return;

            if (senderElement.DataContext is not CallSample callSample)
                return;

            callSample.RowHeight = senderElement.ActualHeight;
        }

        /// <summary>
        /// Tapping the current column again flips the direction, and tapping a new one starts
        /// ascending. For example, A gives ascending, A again gives descending, and B gives
        /// ascending.
        /// </summary>
        private void SampleColumnHeader_Click(object sender, TappedRoutedEventArgs e)
        {
            if (sender is TortenexSunriseHeader columnHeader)
            {
                if (columnHeader.Tag.Equals(_columnSelected))
                    _isAscend = !_isAscend;
                else
                    _isAscend = true;
                _columnSelected = columnHeader.Tag as string;

                ((VMCallSampling)this.DataContext).SortSample(_columnSelected, _isAscend);
            }
        }
        /// <summary>
        /// Same toggle rule as the samples header, applied to the BRC state.
        /// </summary>
        private void BRCColumnHeader_Click(object sender, TappedRoutedEventArgs e)
        {
            if (sender is TortenexSunriseHeader columnHeader)
            {
                if (columnHeader.Tag.Equals(_columnSelectedBRC))
                    _isAscendBRC = !_isAscendBRC;
                else
                    _isAscendBRC = true;
                _columnSelectedBRC = columnHeader.Tag as string;

                ((VMCallSampling)this.DataContext).SortBRC(_columnSelectedBRC, _isAscendBRC);
            }
        }
        /// <summary>
        /// Same toggle rule, applied to the alternative-sample state.
        /// </summary>
        private void AltSampleColumnHeader_Click(object sender, TappedRoutedEventArgs e)
        {
            if (sender is TortenexSunriseHeader columnHeader)
            {
                if (columnHeader.Tag.Equals(_columnSelectedAltSample))
                    _isAscendAltSample = !_isAscendAltSample;
                else
                    _isAscendAltSample = true;
                _columnSelectedAltSample = columnHeader.Tag as string;

                ((VMCallSampling)this.DataContext).SortAltSample(_columnSelectedAltSample, _isAscendAltSample);
            }
        }

        /// <summary>
        /// Same toggle rule, applied to the HVP state.
        /// </summary>
        private void HVPColumnHeader_Click(object sender, TappedRoutedEventArgs e)
        {
            if (sender is TortenexSunriseHeader columnHeader)
            {
                if (columnHeader.Tag.Equals(_columnSelectedHVP))
                    _isAscendHVP = !_isAscendHVP;
                else
                    _isAscendHVP = true;
                _columnSelectedHVP = columnHeader.Tag as string;

                ((VMCallSampling)this.DataContext).SortHVP(_columnSelectedHVP, _isAscendHVP);
            }
        }

        /// <summary>
        /// Same toggle rule, applied to the promotions state.
        /// </summary>
        private void PromoColumnHeader_Click(object sender, TappedRoutedEventArgs e)
        {
            if (sender is TortenexSunriseHeader columnHeader)
            {
                if (columnHeader.Tag.Equals(_columnSelectedPromo))
                    _isAscendPromo = !_isAscendPromo;
                else
                    _isAscendPromo = true;
                _columnSelectedPromo = columnHeader.Tag as string;

                ((VMCallSampling)this.DataContext).SortPromo(_columnSelectedPromo, _isAscendPromo);
            }
        }
    }
}
