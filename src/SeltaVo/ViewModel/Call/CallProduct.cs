/*
 * Wraps one product for a call screen as a bindable item. It holds the product, its sample lots,
 * and its selection and priority state, and raises change notices through the base class's
 * UI-dispatched RaisePropertyChanged. InitSampleLots needs Product to be set first. It reads
 * settings and the sample lot repository, drops expired lots when that is enabled, attaches
 * remaining-quantity and expiry warning texts, and for sample products puts a none lot first.
 * CompareTo and CompareWithDetailTopic sort products under their parent product and place detail
 * topics ahead of details.
 */
using System;
using SeltaVo.Model;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using SeltaVo.Settings;
using SeltaVo.Repository;
using SeltaVo.Localization;

namespace SeltaVo.ViewModel.Call
{
    public class CallProduct : TortenexObservableObject, IComparable<CallProduct>
    {
        private MProduct _product;
        /// <summary>
        /// Created once and only emptied and refilled by InitSampleLots, so anything bound to Lots
        /// keeps the same list instance.
        /// </summary>
        private IList<MSampleLot> _lots = new List<MSampleLot>();
        public int DefaultQuantity;
        private int _priorityInCall;
        private bool _isSelected;
        private bool _isDetailProductReadOnly;
        public CallProduct()
        {
        }

        public MProduct Product
        {
            get
            {
                return _product;
            }
            set
            {
                if (_product != value)
                {
                    _product = value;
                    RaisePropertyChanged(nameof(Product));
                }
            }
        }
        public IList<MSampleLot> Lots
        {
            get { return _lots; }
        }

        public bool Favorite { get; set; }

        public bool UsedInCall { get; set; }

        public int PriorityInCall
        {
            get
            {
                return _priorityInCall;
            }
            set
            {
                if (_priorityInCall != value)
                {
                    _priorityInCall = value;
                    RaisePropertyChanged("PriorityInCall");
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsSignable
        {
            get
            {
                // True only for the four listed product_type__v values, matched exactly and
                // case-sensitively; a null or empty type gives false.
                return !string.IsNullOrEmpty(Product.product_type__v) &&
                    (String.Equals(Product.product_type__v, "sample__v") ||
                     String.Equals(Product.product_type__v, "brc__v") ||
                     String.Equals(Product.product_type__v, "alternative_sample__v") ||
                    (String.Equals(Product.product_type__v, "high_value_promotional__v")))    ;
            }
        }

        public void InitSampleLots()
        {
            // Expiration filtering stays off unless the setting turns it on.
            bool filterSampleLots = TortenexSettings.GetBooleanWithDefault("enable_expiration_filter__v", "ENABLE_EXPIRATION_FILTER", MessageCatalogConstants.MSG_CAT_CALLREPORT, false, "tortenex_settings__v");
            var rawlots = new List<MSampleLot>();
            // Sample products look up lots by product name and every other type by product id; the
            // second argument also differs between the two calls.
            if (Product.eProductType == EnumProductType.Sample)
            {
                rawlots = RepoSampleLots.GetSampleLots(Product.name__v, false);
            } else
            {
                rawlots = RepoSampleLots.GetSampleLots(Product.id, true);
            }

            Lots.Clear();

            foreach (var l in rawlots)
            {
                if (filterSampleLots)
                {
                    // Lots with no expiration date are always kept. A lot dated yesterday is
                    // dropped, and one dated today is kept.
                    if (l.expiration_date__v != null)
                    {
                        if (l.expiration_date__v.Value.CompareTo(DateTime.Today) < 0)
                        {
                            continue;
                        }
                    }
                }
                Lots.Add(l);
            }

            // With no lots left, no warnings are computed and sample products get no leading none
            // entry.
            if (Lots.Count == 0)
            {
                return;
            }

            // Both thresholds default to 0. The quantity warning is then off, because it needs a
            // threshold above 0, while the expiry warning still marks lots expiring today or
            // earlier.
            var qtyThreshold = TortenexSettings.GetIntegerWithDefault("sample_lot_qty_warning_threshold__v", null, null, 0, "tortenex_settings__v");
            var daysThreshold = TortenexSettings.GetIntegerWithDefault("sample_lot_exp_warning_threshold__v", null, null, 0, "tortenex_settings__v");
            var qtyText = MessageManager.getMessageCatalogWithDefault("SAMPLE_LOT_QTY_WARNING_TEXT",
                SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_IPAD, "Remaining: {0}");
            var expText = MessageManager.getMessageCatalogWithDefault("SAMPLE_LOT_EXP_WARNING_TEXT",
                SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_IPAD, "Expires: {0}");

            foreach (var l in Lots)
            {
                // brc__v products measure stock by allocated quantity and others by
                // CalculatedQuantity. Example: with threshold 10, quantity 7 gives "Remaining: 7"
                // with the default text, and quantity 12 clears the text.
                long quantity = Product.product_type__v.Equals("brc__v") ? l.allocated_quantity__v : l.CalculatedQuantity;
                if (qtyThreshold > 0 && quantity <= qtyThreshold)
                {
                    l.RemainingQty = string.Format(qtyText, quantity);
                }
                else
                {
                    l.RemainingQty = null;
                }
                if (daysThreshold >= 0)
                {
                    if (l.expiration_date__v != null)
                    {
                        // Example: with threshold 30, a lot expiring 20 days from today gives 20
                        // <= 30, so its formatted date is shown; the continue then skips the reset
                        // below.
                        if ((l.expiration_date__v.Value - DateTime.Today).TotalDays <= daysThreshold)
                        {
                            l.RemainingDate = string.Format(expText, LocalizationUtils.DateToString(l.expiration_date__v, LocalizationUtils.Culture));
                            continue;
                        }
                    }
                }
                l.RemainingDate = null;
            }
            if (Product.eProductType == EnumProductType.Sample)
            {
                // Inserted after the warning loop, so the none entry gets no warning texts.
                Lots.Insert(0, MSampleLot.SampleLotNone);
            }
        }

        /// <summary>
        /// Placeholder item for no product, holding the none product and a single none lot, so a
        /// list can offer a selectable empty choice.
        /// </summary>
        public static CallProduct CallProductNone()
        {
            var noCallProduct = new CallProduct()
            {
                Product = MProduct.ProductNone,
            };
            noCallProduct.Lots.Add(MSampleLot.SampleLotNone);
            return noCallProduct;
        }

        #region IComparable<CallProduct> Members

        /// <summary>
        /// A product with a parent under parent_product__vr is compared as that parent, so variants
        /// sort beside their base product. A null Product sorts after everything, and a null other
        /// or null other Product sorts after this one.
        /// </summary>
        public int CompareTo(CallProduct other)
        {
            if (Product == null)
            {
                return 1;
            }
            if (other == null || other.Product == null)
            {
                return -1;
            }

            MProduct baseProduct = Product.GetParent("parent_product__vr") as MProduct;
            if (baseProduct == null)
            {
                baseProduct = Product;
            }

            MProduct baseOtherProduct = other.Product.GetParent("parent_product__vr") as MProduct;
            if (baseOtherProduct == null)
            {
                baseOtherProduct = other.Product;
            }

            return baseProduct.CompareTo(baseOtherProduct);
        }

        /// <summary>
        /// Static so it can serve as a Comparison&lt;CallProduct&gt;. Only the Detail_Topic and
        /// Detail pair is ordered by type, with topics first. Any other mix of types, or equal
        /// types, falls back to CompareTo.
        /// </summary>
        public static int CompareWithDetailTopic(CallProduct me, CallProduct other)
        {
            if (me == null || me.Product == null)
            {
                return 1;
            }
            if (other == null || other.Product == null)
            {
                return -1;
            }
            var myProductType = me.Product.eProductType;
            var otherProductType = other.Product.eProductType;
            if (myProductType != otherProductType)
            {
                if ((myProductType == EnumProductType.Detail_Topic) && (otherProductType == EnumProductType.Detail))
                {
                    return -1;
                }
                else if ((myProductType == EnumProductType.Detail) && (otherProductType == EnumProductType.Detail_Topic))
                {
                    return 1;
                }
                else
                    return me.CompareTo(other);
            }
            else
            {
                return me.CompareTo(other);
            }
        }
        #endregion

        public bool IsDetailProductReadOnly
        {
            get
            {
                return _isDetailProductReadOnly;
            }
            set
            {
                if (_isDetailProductReadOnly != value)
                {
                    _isDetailProductReadOnly = value;
                    RaisePropertyChanged("IsDetailProductReadOnly");
                }
            }
        }

    }
}
