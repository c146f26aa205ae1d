/*
 * Implements the quantity step of a sample wizard. Each constructor loads the negative-inventory
 * message and runs Init. Init decides whether the list/entry toggle appears, switches to list
 * view, and builds the quantity picklist. The picklist comes from the product's comma-separated
 * values, or from 1 to 20 when there are none, and the current quantity is always kept in it. The
 * warning text shows the negative-inventory message first, then the sample limit, then the lot's
 * remaining quantity. Switching back to list view rebuilds the picklist.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    public class VMWizardStepQuantity : VMSampleWizardStepBase
    {
        /// <summary>
        /// Both constructors load this message from the catalog. NegativeInventoryStringToShow
        /// returns it when the item flags negative inventory.
        /// </summary>
        private readonly string _negSampleErrorMessage;
        private decimal? _sampleQuantity;
        private bool _showQtyToggleButton;
        private SampleQuantityViewTypes _selectedViewType;

        private ObservableCollection<decimal> _sampleQuantityPicklist = new ObservableCollection<decimal>();

        public VMWizardStepQuantity(VMSampleWizardHostBase host) : base(host)
        {
            _negSampleErrorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_NEG_SAMPLE_ERROR, MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEFAULT_CALLREPORT_NEG_SAMPLE_ERROR);
            Init();
        }

        public VMWizardStepQuantity(VMSampleWizardHostBase host, int? quantity) : base(host)
        {
            // The quantity is set before Init, so InitializePicklist keeps it and adds it to the
            // list when it is missing.
            SampleQuantity = quantity;
            // Both constructors load the negative-sample message shown when the item flags
            // negative inventory.
            _negSampleErrorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_NEG_SAMPLE_ERROR, MessageCatalogConstants.MSG_CAT_CALLREPORT, MessageCatalogConstants.DEFAULT_CALLREPORT_NEG_SAMPLE_ERROR);
            Init();
        }

        /*--------------------- Private Methods ---------------------*/

        private void Init()
        {
            var selectedProd = SampleWizardHost.SelectedSampleItem.Product.Product;
            // Without a product, the toggle, view type and picklist keep their defaults.
            if (selectedProd == null) return;

            // The toggle is hidden only when the product is quantity-bound and also has a
            // non-empty picklist.
            ShowQtyToggleButton = !selectedProd.sample_quantity_bound__v ||
                                  string.IsNullOrEmpty(selectedProd.sample_quantity_picklist__v);
            // If this changes the view type, the setter already builds the picklist. Clearing at
            // the start of InitializePicklist keeps the second build from duplicating values.
            SelectedViewType = SampleQuantityViewTypes.ListView;
            InitializePicklist();
        }

        private void InitializePicklist()
        {
            var selectedProd = SampleWizardHost.SelectedSampleItem!.Product.Product;
            if (selectedProd == null) return;

            // Save off the value we are maybe overwriting. When this occurs it's from a
            // toggle or we are restoring the last used value when a wizard rewound to this step
            var sampleQuantity = SampleQuantity;

            // The quantity is saved before the clear and written back right after.
            SampleQuantityPicklist.Clear();

            // Restore to our saved value
            SampleQuantity = sampleQuantity;
            var values = new List<decimal>();
            if (!string.IsNullOrEmpty(selectedProd.sample_quantity_picklist__v))
            {
                // For example, "5,10,25" gives 5, 10 and 25. Empty entries are dropped.
                // Convert.ToDecimal parses with the current culture and throws on text that is not
                // a number.
                values = selectedProd.sample_quantity_picklist__v.Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => Convert.ToDecimal(x)).ToList();
            }
            else
            {
                // Without a product picklist, the choices are 1 through 20.
                const int max = 20;
                for (var i = 1; i <= max; i++) values.Add(i);
            }

            if (SampleQuantity != null)
            {
                var sampleQuantityValue = SampleQuantity.Value;
                // A current quantity that is not in the list goes first. For example, 7 with
                // choices 5, 10 and 25 gives 7, 5, 10, 25.
                if (!values.Contains(sampleQuantityValue))
                {
                    values.Insert(0, sampleQuantityValue);
                }
            }

            foreach (var value in values) SampleQuantityPicklist.Add(value);
        }

        /**The displayed title for this wizard step*/
        public override string StepTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SAMPLES_QUANTITY, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Qty");
            }
        }

        /** Holds the sample quantity to be entered by the user */
        public decimal? SampleQuantity
        {
            get => _sampleQuantity;

            set
            {
                // Notifies only on a real change, so restoring the same value raises nothing.
                if (_sampleQuantity != value)
                {
                    _sampleQuantity = value;
                    RaisePropertyChanged("SampleQuantity");
                }
            }
        }

        //This value will not change based on sample restrictions
        public bool ShowValueBoxZeroWhenDisabled => false;

        //Get the notification for under limits and negative samples
        public string QuantityWarniningMessage => 
            !string.IsNullOrEmpty(NegativeInventoryStringToShow) ? NegativeInventoryStringToShow :
            !string.IsNullOrEmpty(LimitStringToShow) ? LimitStringToShow : RemainingQtyToShow;

        /// <summary>
        /// True when the negative-inventory message is present, or when there is no limit text.
        /// </summary>
        public bool ShowQuantityWarningAsError =>
            !string.IsNullOrEmpty(NegativeInventoryStringToShow) || string.IsNullOrEmpty(LimitStringToShow);

        public string LimitStringToShow
        {
            get
            {
                //negative sample check has been done when the item was added
                if (SampleWizardHost.SelectedSampleItem != null && SampleWizardHost.SelectedSampleItem.SampleLimit != null)
                {
                    // An item with a limit object whose text is empty is treated as having no
                    // limit.
                    var limit = SampleWizardHost.SelectedSampleItem.SampleLimit.ToString();
                    if (!string.IsNullOrEmpty(limit))
                    {
                        return limit;
                    }
                }
                return string.Empty;
            }
        }

        public string NegativeInventoryStringToShow
        {
            get
            {
                // A missing item counts as "no error", so the string is empty.
                if (!(SampleWizardHost.SelectedSampleItem?.ShowNegativeInventoryError ?? false)) return string.Empty;
                return _negSampleErrorMessage;
            }
        }

        public string RemainingQtyToShow
        {
            get
            {
                if (SampleWizardHost.SelectedSampleItem != null && SampleWizardHost.SelectedSampleItem.SelectedLot != null)
                {
                    // The lot's remaining quantity is the last fallback in
                    // QuantityWarniningMessage.
                    return SampleWizardHost.SelectedSampleItem.SelectedLot.RemainingQty;
                }

                return string.Empty;
            }
        }

        public bool ShowQtyToggleButton
        {
            get => _showQtyToggleButton;

            set
            {
                if (_showQtyToggleButton != value)
                {
                    _showQtyToggleButton = value;
                    RaisePropertyChanged("ShowQtyToggleButton");
                }
            }
        }

        public ObservableCollection<decimal> SampleQuantityPicklist => _sampleQuantityPicklist;


        public SampleQuantityViewTypes SelectedViewType
        {
            get => _selectedViewType;

            set
            {
                if (_selectedViewType != value)
                {
                    _selectedViewType = value;
                    // Only a switch to list view rebuilds the picklist. The quantity is kept
                    // across the rebuild.
                    if (_selectedViewType == SampleQuantityViewTypes.ListView)
                    {
                        InitializePicklist();
                    }

                    RaisePropertyChanged("SelectedViewType");
                    // SampleQuantity is raised as well, so a view bound to it refreshes after the
                    // view type switches.
                    RaisePropertyChanged("SampleQuantity");
                }
            }
        }

    }
}
