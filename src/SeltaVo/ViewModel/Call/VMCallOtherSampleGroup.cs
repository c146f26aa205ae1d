/*
 * Models one titled group of "other" call samples that share a product type. The constructor
 * builds a filtered view over the report's CallOtherSamples. It also copies the matching samples
 * into SamplesInOtherGroup, which is the collection that SortOther reorders. Six flags drive the
 * ascending and descending arrows for the Recipient, Product and Quantity columns, and at most one
 * of them is true after a sort. While sorting, the sampling view model's collection-changed
 * handler is detached from CallOtherSamples.
 */
using CommunityToolkit.WinUI.Collections;
using System.Collections.ObjectModel;

namespace SeltaVo.ViewModel.Call
{
    public class VMCallOtherSampleGroup : TortenexObservableObject
    {
        public VMCallOtherSampleGroup(VMCallSampling callSampling, string productType, string label)
        {
            CallSampling = callSampling;
            ProductType = productType;
            BorderTitleOtherProducts = label;
            // Live shaping is off, so a change to a sample's properties does not by itself re-run
            // the product type filter.
            FilteredSource = new AdvancedCollectionView(CallSampling.CallReport.CallOtherSamples, isLiveShaping: false);
            FilteredSource.Filter = x => ((CallSample)x).Product.Product.product_type__v == ProductType;
            // SamplesInOtherGroup is filled only here, so later additions to CallOtherSamples are
            // not copied into it by this class.
            foreach (CallSample sample in callSampling.CallReport.CallOtherSamples)
            {
                if (sample.Product.Product.product_type__v == productType)
                {
                    SamplesInOtherGroup.Add(sample);
                }
            }
        }

        public VMCallSampling CallSampling { get; }
        public ObservableCollection<CallSample> SamplesInOtherGroup { get; } = [];

        public string ProductType { get; }

        public AdvancedCollectionView FilteredSource { get; }

        /// <summary>
        /// True once the group holds at least one sample.
        /// </summary>
        public bool HasOtherSamples => SamplesInOtherGroup?.Count > 0;

        public string BorderTitleOtherProducts { get; }

        /// <summary>
        /// AddSamplePromoItemText is used as a format string and the group label fills its
        /// placeholder. For example, "Add {0}" with the label "Devices" gives "Add Devices".
        /// </summary>
        public string AddOtherSampleButtonText => string.Format(CallSampling.AddSamplePromoItemText, BorderTitleOtherProducts);

        public VMCallReport CallReport => CallSampling.CallReport;
        #region Sorting For Other Product Group
        private bool _isSortDescendingOtherRecipient;
        private bool _isSortAscendingOtherRecipient;
        private bool _isSortDescendingOtherProduct;
        private bool _isSortAscendingOtherProduct;
        private bool _isSortDescendingOtherQuantity;
        private bool _isSortAscendingOtherQuantity;

        public bool IsSortDescendingOtherRecipient
        {
            get => _isSortDescendingOtherRecipient;
            set => SetProperty(ref _isSortDescendingOtherRecipient, value);
        }

        public bool IsSortAscendingOtherRecipient
        {
            get => _isSortAscendingOtherRecipient;
            set => SetProperty(ref _isSortAscendingOtherRecipient, value);
        }

        public bool IsSortDescendingOtherProduct
        {
            get => _isSortDescendingOtherProduct;
            set => SetProperty(ref _isSortDescendingOtherProduct, value);
        }

        public bool IsSortAscendingOtherProduct
        {
            get => _isSortAscendingOtherProduct;
            set => SetProperty(ref _isSortAscendingOtherProduct, value);
        }

        public bool IsSortDescendingOtherQuantity
        {
            get => _isSortDescendingOtherQuantity;
            set => SetProperty(ref _isSortDescendingOtherQuantity, value);
        }

        public bool IsSortAscendingOtherQuantity
        {
            get => _isSortAscendingOtherQuantity;
            set => SetProperty(ref _isSortAscendingOtherQuantity, value);
        }

        public void SortOther(string sortingcolumnTag, bool isAscend)
        {

            // The handler is removed before the indicators are set and the group is sorted, and
            // re-added afterwards, so it does not run during the sort.
            CallSampling.CallReport.CallOtherSamples.CollectionChanged -= CallSampling.CallOtherSamples_CollectionChanged;

            SetOtherSortIndicatorText(sortingcolumnTag, isAscend);
            VMCallUtils.SortSample(sortingcolumnTag, isAscend, SamplesInOtherGroup);

            CallSampling.CallReport.CallOtherSamples.CollectionChanged += CallSampling.CallOtherSamples_CollectionChanged;
        }

        private void ClearOtherIndicator()
        {
            // The chained assignment sets all six flags through their setters, so each one that
            // was true raises a change notification.
            IsSortDescendingOtherRecipient
                = IsSortAscendingOtherRecipient
                = IsSortDescendingOtherProduct
                = IsSortAscendingOtherProduct
                = IsSortDescendingOtherQuantity
                = IsSortAscendingOtherQuantity = false;
        }

        /// <summary>
        /// Every arrow is cleared first, so a tag other than Product, Quantity or Recipient leaves
        /// all six flags false.
        /// </summary>
        private void SetOtherSortIndicatorText(string tag, bool isAscending)
        {
            ClearOtherIndicator();
            switch (tag)
            {
                case "Product":
                    // Exactly one flag of the pair becomes true. For example, isAscending true
                    // sets the ascending flag true and the descending flag false.
                    IsSortDescendingOtherProduct = !isAscending;
                    IsSortAscendingOtherProduct = isAscending;
                    break;
                case "Quantity":
                    IsSortDescendingOtherQuantity = !isAscending;
                    IsSortAscendingOtherQuantity = isAscending;
                    break;
                case "Recipient":
                    IsSortDescendingOtherRecipient = !isAscending;
                    IsSortAscendingOtherRecipient = isAscending;
                    break;
            }
        }
        #endregion
    }
}
