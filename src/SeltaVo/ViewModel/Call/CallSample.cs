/*
 * Wraps one call sample record as a view model row: the three-argument constructor links it to a
 * CallProduct, works out the starting lot and quantity, and reads the negative-sample settings and
 * messages. Afterwards, the SelectedLot and SelectedQty setters write back into the record, and
 * changes to the lot, quantity, earmarked quantity, limit or limit error rebuild a list of
 * FlyoutAlert messages. The icon and button flags are all computed from that list.
 * SampleLimitDisplay holds a limit's quantity, amount, price and hard-limit flag and formats them
 * as text. The width properties choose grid column sizes from the product type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Storage;
using Tortenex.CrmDesktop.ValroNor.Core;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.SynoTor.Storage.SqlHelper;
using Tortenex.CrmDesktop.Common.Infrastructure;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataModelsShared;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.UI.Composition.Scenes;
using WinRT;

namespace SeltaVo.ViewModel.Call
{
    public class CallSample : TortenexObservableObject, IComparable<CallSample>
    {
        private double _rowHeight = 0;
        private MCallSample _sample = null;
        private SampleLimitDisplay _sampleLimit = null;
        private CallProduct _product = null;
        private string _errorLot;
        private string _errorShipToAddress;
        private string _errorQuantity;
        private string _errorProduct;
        private string _errorRecipient;
        private string _errorLimit;
        internal string SavedAccount;
        private bool _showNegativeInventoryError;
        private RelayCommand<Button> _showSampleWarningcmd;
        private bool _isSampleWarningFlyoutOpen;
        private MSampleLot _selectedLot = null;
        /// <summary>
        /// Mirrors quantity__v on the record; the setter writes a null selection into the record as
        /// 0.
        /// </summary>
        private int? _selectedQty = null;
        /// <summary>
        /// Added to the selected quantity only in the prevent-negative-inventory check, not in the
        /// plain negative warning.
        /// </summary>
        private int _earmarkedQuantity;

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Replaced with a new list on every rebuild rather than cleared, so Alerts always returns
        /// the list from the latest rebuild.
        /// </summary>
        private List<FlyoutAlert> _alerts = [];
        private readonly string _NegSampleWarningMessage;
        private readonly string _NegSampleErrorMessage;
        private bool _IsNegSampleWarningEnabled;
        internal int SampleLotQtyWarningThreshold;
        internal int SampleLotExpWarningThreshold;

        public CallSample()
        {
        }

        /// <summary>
        /// Expects non-null sample and prod, with prod.Product set. Alerts are not built here, so
        /// Alerts stays empty until a setter or UpdateSampleLimit triggers a rebuild.
        /// </summary>
        public CallSample(MCallSample sample, CallProduct prod, bool isPreventNegSampleEnabled)
        {
            this._sample = sample;

            // A record with an empty id is treated as new: it gets an id, default values and
            // system fields before use.
            if (String.IsNullOrEmpty(_sample.id))
            {
                _sample.SetNewId();
                _sample.initDefaultValues();
                _sample.InitSystemFields();
            }

            _product = prod;

            _sampleLimit = new SampleLimitDisplay();

            if (sample.quantity__v > 0) // if populated RS should exist
            {
                // For example, a saved quantity of 7 with a picklist of 1, 2 and 5 adds an entry 7
                // labelled "7". The picklist belongs to the product, so every row sharing that
                // product sees the added entry.
                if (_product.Product.SampleQuantityPicklist.FirstOrDefault(x => x.Quantity == sample.quantity__v) == null)
                {
                    // since number field to pick vl happens later (creation) or earlier (editing) we need to populate picklist with quantity not equal to (maybe best to store in the entry) configured in Vault
                    _product.Product.SampleQuantityPicklist.Add(new SampleQuantity(sample.quantity__v, sample.quantity__v.ToString()));
                }
            }

            // Assigned to the field directly, so no change notifications or alert rebuild happen
            // during construction.
            _selectedQty = _sample.quantity__v;
            if (_product.Product.eProductType == EnumProductType.BRC)
            {
                // For BRC products, an empty lot on the record matches the lot whose id is empty;
                // otherwise the lot is matched by name.
                _selectedLot = _product.Lots.FirstOrDefault(x => x.name__v == _sample.lot__v || _sample.lot__v == string.Empty && x.id == string.Empty);
            }
            else
            {
                // For other types, an empty lot matches the lot named "No_Lot_vod". The record's
                // lot is then set to that name, so the record no longer holds an empty lot.
                _selectedLot = _product.Lots.FirstOrDefault(x => x.name__v == _sample.lot__v || _sample.lot__v == string.Empty && x.name__v == "No_Lot_vod");
                if (_selectedLot != null && _sample.lot__v == string.Empty)
                {
                    sample.lot__v = _selectedLot.name__v;
                }
            }
            _sample.PropertyChanged += Sample_PropertyChanged;
            // Getter-only, so the prevent-negative setting is fixed for the life of the row.
            IsPreventNegSampleEnabled = isPreventNegSampleEnabled;

            // Read once here with a default of false; turns on the plain negative-quantity warning
            // in RaiseSampleWarnings.
            _IsNegSampleWarningEnabled = SettingsManager.Instance.GetBooleanWithDefault("enable_neg_sample_indicator__v", false);

            _NegSampleWarningMessage = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_SM_NEG_SAMPLE_MSG,
                MessageCatalogConstants.MSG_CAT_SAMPLES_MGMT,
                MessageCatalogConstants.DEFAULT_SM_NEG_SAMPLE_MSG);

            _NegSampleErrorMessage = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_CALLREPORT_NEG_SAMPLE_ERROR,
                MessageCatalogConstants.MSG_CAT_CALLREPORT,
                MessageCatalogConstants.DEFAULT_CALLREPORT_NEG_SAMPLE_ERROR);
        }

        #region Design and data entry properties

        // This property holds the current RowGrid height for updating the mapping table on the left. It is run via CallSamplesControl's SizeChanged event.
        public double RowHeight
        {
            get
            {
                return _rowHeight;
            }
            set
            {
                if (_rowHeight != value)
                {
                    _rowHeight = value;
                    RaisePropertyChanged("RowHeight");
                }
            }
        }

        public MCallSample Sample
        {
            get { return _sample; }
            set
            {
                if (_sample != value)
                {
                    _sample = value;
                    RaisePropertyChanged("Sample");
                }
            }
        }

        public SampleLimitDisplay SampleLimit
        {
            get { return _sampleLimit; }
            set
            {
                if (_sampleLimit != value)
                {
                    _sampleLimit = value;
                    RaisePropertyChanged("SampleLimit");
                }
            }
        }

        public CallProduct Product
        {
            get { return _product; }
            set
            {
                if (_product != value)
                {
                    // A null assignment is replaced by CallProductNone, so this setter never
                    // stores null.
                    if (value == null)
                    {
                        value = CallProduct.CallProductNone();
                    }
                    _product = value;
                    RaisePropertyChanged("Product");
                }
            }
        }

        public string ErrorLot
        {
            get
            {
                return _errorLot;
            }
            set
            {
                if (_errorLot != value)
                {
                    _errorLot = value;
                    RaisePropertyChanged("ErrorLot");
                }
            }
        }

        public string ErrorShipToAddress
        {
            get
            {
                return _errorShipToAddress;
            }
            set
            {
                if (_errorShipToAddress != value)
                {
                    _errorShipToAddress = value;
                    RaisePropertyChanged("ErrorShipToAddress");
                }
            }
        }

        public string ErrorQuantity
        {
            get
            {
                return _errorQuantity;
            }
            set
            {
                if (_errorQuantity != value)
                {
                    _errorQuantity = value;
                    RaisePropertyChanged("ErrorQuantity");
                }
            }
        }

        public string ErrorProduct
        {
            get
            {
                return _errorProduct;
            }
            set
            {
                if (_errorProduct != value)
                {
                    _errorProduct = value;
                    RaisePropertyChanged("ErrorProduct");
                }
            }
        }

        public string ErrorRecipient
        {
            get
            {
                return _errorRecipient;
            }
            set
            {
                if (_errorRecipient != value)
                {
                    _errorRecipient = value;
                    RaisePropertyChanged("ErrorRecipient");
                }
            }
        }

        public string ErrorLimit
        {
            get
            {
                return _errorLimit;
            }
            // Besides its own notification, it refreshes the column width and rebuilds alerts,
            // because the limit text is itself one of the alerts.
            set
            {
                if (_errorLimit != value)
                {
                    _errorLimit = value;
                    RaisePropertyChanged("ErrorLimit");
                    RaisePropertyChanged("ErrorLimitFieldWidth");
                    RaiseSampleWarnings();
                }
            }
        }

        public GridLength ErrorLimitFieldWidth
        {
            get
            {
                // Collapses the limit-error column to zero pixels when there is no text, and gives
                // it the remaining space otherwise.
                if (String.IsNullOrWhiteSpace(ErrorLimit))
                {
                    return new GridLength(0, GridUnitType.Pixel);
                }
                else
                {
                    return new GridLength(1, GridUnitType.Star);
                }
            }
        }

        public String ProductText
        {
            get
            {
                // For example, product "X", quantity 3 and UMText " box " give "X (3, box)".
                // Entries failing IsSomething(true) are left out of the brackets. UMText must be
                // set before this is read, because it is trimmed.
                String[] productData = new string[]
                {
                    Sample.quantity__v.ToString(),
                    UMText.Trim()
                };

                return Product.Product.Name + " (" + String.Join(", ", productData.Where(x => x.IsSomething(true))) + ")";
            }
        }

        public String UMText { get; set; }
        public String LotText { get; set; }
        public String ManufacturedBy { get; set; }
        public String DistributedBy { get; set; }

        public String TitleQuantity
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_SAMPLES_QUANTITY, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Quantity");
            }
        }

        public String TitleLot
        {
            get
            {
                // The column title comes from the lot__v field label on call2_sample__v, with
                // "Lot" used when no definition is found.
                var fld = _metadataProvider.GetFieldDefn("call2_sample__v", "lot__v", true);
                if (fld != null)
                    return fld.Label;
                else
                    return "Lot";

            }
        }

        public String TitleProduct
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ITEM, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Item");
            }
        }

        public String TitleRecipient
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_RECIPIENT, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Recipient");
            }
        }

        public IEnumerable<FlyoutAlert> Alerts
        {
            get { return _alerts; }
        }

        public bool ShowNegativeInventoryError
        {
            get
            {
                return _showNegativeInventoryError;
            }
            // Raises no notification itself; RaiseSampleWarnings resets this field and raises the
            // change.
            set
            {
                _showNegativeInventoryError = value;
            }
        }

        /// <summary>
        /// For example, alerts [error, warning] make AnyError, ShowSampleMixedIcon and
        /// ShowSampleWarningButton true, and both single-kind icons false. An empty list makes
        /// every flag false.
        /// </summary>
        public bool AnyError { get { return Alerts.Any(a => a.IsError); } }
        public bool ShowSampleWarningIcon { get { return Alerts.Any() && Alerts.All(a => !a.IsError); } }
        public bool ShowSampleErrorIcon { get { return Alerts.Any() && Alerts.All(a => a.IsError); } }
        public bool ShowSampleMixedIcon { get { return Alerts.Any(a => a.IsError) && Alerts.Any(a => !a.IsError); } }
        public bool ShowSampleWarningButton { get { return Alerts.Any(); } }

        public RelayCommand<Button> ShowSampleWarningCommand
        {
            // Created on first access and reused afterwards.
            get => _showSampleWarningcmd ??= new RelayCommand<Button>(OnShowSampleWarning);
        }

        private void OnShowSampleWarning(Button button)
        {
            IsSampleWarningFlyoutOpen = true;
        }

        public bool IsSampleWarningFlyoutOpen
        {
            get => _isSampleWarningFlyoutOpen;
            set
            {
                if (_isSampleWarningFlyoutOpen != value)
                {
                    // SetProperty stores the value and raises the change, so the flyout opens when
                    // the command runs.
                    SetProperty(ref _isSampleWarningFlyoutOpen, value);
                }
            }
        }

        public MSampleLot SelectedLot
        {
            get
            {
                return _selectedLot;
            }
            set
            {
                // The alerts are rebuilt from the new field before the record's lot__v is updated;
                // a null lot writes an empty string.
                _selectedLot = value;
                RaiseSampleWarnings();
                _sample.lot__v = _selectedLot != null ? _selectedLot.name__v : string.Empty;
                RaisePropertyChanged("SelectedLot");
            }
        }

        public int? SelectedQty
        {
            get
            {
                return _selectedQty;
            }
            set
            {
                var prevSelectedQty = _selectedQty;
                _selectedQty = value;
                // The record always receives an int: the chosen value, or 0 when nothing is
                // selected.
                if (_selectedQty != null)
                {
                    _sample.quantity__v = value.Value;
                }
                else
                {
                    _sample.quantity__v = 0;
                }
                // The notification is raised only on a real change, but alerts are rebuilt on
                // every assignment.
                if (_selectedQty != prevSelectedQty)
                {
                    RaisePropertyChanged("SelectedQty");
                }
                RaiseSampleWarnings();
            }
        }

        public int EarmarkedQuantity
        {
            get
            {
                return _earmarkedQuantity;
            }
            // No change is raised for this property itself; only the alerts, which use it, are
            // refreshed.
            set
            {
                _earmarkedQuantity = value;
                RaiseSampleWarnings();
            }
        }

        public bool IsPreventNegSampleEnabled { get; }

        #endregion

        #region Methods

        /// <summary>
        /// A row without a product sorts after the other row; otherwise the order is the products'
        /// own order. other must not be null.
        /// </summary>
        public int CompareTo(CallSample other)
        {
            if (Product == null) { return 1; }
            return this.Product.CompareTo(other.Product);
        }

        /// <summary>
        /// Copies the four values into the instance created in the constructor instead of replacing
        /// it. Alerts are then rebuilt, because IsHardLimit decides whether the limit text shows as
        /// an error or a warning.
        /// </summary>
        public void UpdateSampleLimit(SampleLimitDisplay sld)
        {
            this.SampleLimit.Quantity = sld.Quantity;
            this.SampleLimit.Price = sld.Price;
            this.SampleLimit.Amount = sld.Amount;
            this.SampleLimit.IsHardLimit = sld.IsHardLimit;

            RaisePropertyChanged("SampleLimit");
            RaiseSampleWarnings();
        }

        /// <summary>
        /// Rebuilds the alert list in a fixed order. Each alert's index is the list count when it
        /// was added, so only the first has no separator. With no selected lot, the list ends up
        /// empty and every flag reads false.
        /// </summary>
        private void RaiseSampleWarnings()
        {
            _alerts = [];
            _showNegativeInventoryError = false;

            if (_selectedLot != null)
            {
                // BRC products measure availability by the lot's allocated quantity, and other
                // types by its calculated quantity.
                long availableQty = string.Equals(Product.Product.product_type__v, "brc__v")
                                            ? _selectedLot.allocated_quantity__v : _selectedLot.CalculatedQuantity;

                if (IsPreventNegSampleEnabled)
                {
                    // Lifted nullable arithmetic: a null SelectedQty makes the sum null and the
                    // comparison false, so no error is raised. For example, quantity 5 plus
                    // earmarked 3 against 7 available gives 8 > 7, which is an error.
                    if ((SelectedQty + EarmarkedQuantity) > availableQty) //Prevent Negative Inventory
                    {
                        _alerts.Add(new FlyoutAlert(_NegSampleErrorMessage, true, _alerts.Count));
                        _showNegativeInventoryError = true;
                    }
                }
                // A hard-limit error is left out when the negative-inventory error is already
                // present, so those two never both appear. A soft limit always shows as a warning.
                if (SampleLimit.IsHardLimit && !string.IsNullOrWhiteSpace(ErrorLimit) && !_showNegativeInventoryError)
                {
                    _alerts.Add(new FlyoutAlert(ErrorLimit, true, _alerts.Count));
                }
                if (!SampleLimit.IsHardLimit && !string.IsNullOrWhiteSpace(ErrorLimit))
                {
                    _alerts.Add(new FlyoutAlert(ErrorLimit, false, _alerts.Count));
                }
                // The lot's remaining-quantity and remaining-date texts are passed through as
                // warnings whenever they are non-blank.
                if (!string.IsNullOrWhiteSpace(_selectedLot?.RemainingQty))
                {
                    _alerts.Add(new FlyoutAlert(_selectedLot.RemainingQty, false, _alerts.Count));
                }
                if (!string.IsNullOrWhiteSpace(_selectedLot?.RemainingDate))
                {
                    _alerts.Add(new FlyoutAlert(_selectedLot.RemainingDate, false, _alerts.Count));
                }
                if (_IsNegSampleWarningEnabled)
                {
                    // This compares the selected quantity alone, without the earmarked amount.
                    // With 5 selected, 3 earmarked and 7 available, the prevent error fires but
                    // this warning does not; with 8 selected, both would appear if both settings
                    // are on.
                    if (SelectedQty > availableQty)
                    {
                        _alerts.Add(new FlyoutAlert(_NegSampleWarningMessage, false, _alerts.Count));
                    }
                }
            }

            #region Raise Property Changed events
            // Every flag below is computed from _alerts, so all of them are raised after each
            // rebuild.
            RaisePropertyChanged("Alerts");
            RaisePropertyChanged("ShowNegativeInventoryError");
            RaisePropertyChanged("ShowSampleWarningIcon");
            RaisePropertyChanged("ShowSampleErrorIcon");
            RaisePropertyChanged("ShowSampleMixedIcon");
            RaisePropertyChanged("ShowSampleWarningButton");
            RaisePropertyChanged("AnyError");
            #endregion
        }

        /// <summary>
        /// Only account changes on the record are forwarded, and they are raised as a change of
        /// Sample so bindings through it refresh.
        /// </summary>
        private void Sample_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "account__v")
            {
                RaisePropertyChanged("Sample");
            }
        }

        #endregion

        #region Other UI elements

        public GridLength ProductWidth
        {
            get
            {
                List<string> BRC_AlternativeSample_HighValuePromotional = ["brc__v", "alternative_sample__v", "high_value_promotional__v"];

                // With no product, the column is zero pixels wide. BRC, alternative-sample and
                // high-value promotional types get 3 stars, and all other types get 4.
                if (Product == null || Product.Product == null)
                {
                    return new GridLength(0, GridUnitType.Pixel);
                }
                if (BRC_AlternativeSample_HighValuePromotional.Contains(Product.Product.product_type__v))
                {
                    return new GridLength(3, GridUnitType.Star);
                }
                return new GridLength(4, GridUnitType.Star);
            }
        }

        public GridLength LotWidth
        {
            get
            {
                // The lot column is shown only for sample__v products.
                if (Product == null || Product.Product == null || Product.Product.product_type__v != "sample__v")
                {
                    return new GridLength(0, GridUnitType.Pixel);
                }
                return new GridLength(2, GridUnitType.Star);
            }
        }

        public GridLength RecipientWidth
        {
            get
            {
                // The recipient column is hidden for types listed in
                // VMCallUtils.NonPromoNonOtherSampleTypes, and when there is no product.
                if (Product == null || Product.Product == null || VMCallUtils.NonPromoNonOtherSampleTypes.Contains(Product.Product.product_type__v))
                {
                    return new GridLength(0, GridUnitType.Pixel);
                }
                return new GridLength(2, GridUnitType.Star);
            }
        }

        public GridLength QuantityWidth
        {
            get
            {
                return new GridLength(1, GridUnitType.Star);
            }
        }

        public bool ShowDeleteButton
        {
            get
            {
                // Delegates to the record's IsDeleteable.
                return _sample.IsDeleteable();
            }
        }
        #endregion
    }

    public class SampleLimitDisplay : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private decimal? _price;
        /// <summary>
        /// Backing field for Quantity; null means the limit sets no quantity.
        /// </summary>
        private long? _qauntity;
        private decimal? _amount;
        private bool _isHardLimit = false;

        public decimal? Price
        {
            get
            {
                return _price;
            }
            set
            {
                if (_price != value)
                {
                    _price = value;
                    RaisePropertyChanged("Price");
                }
            }
        }

        public long? Quantity
        {
            get
            {
                return _qauntity;
            }
            set
            {
                if (_qauntity != value)
                {
                    _qauntity = value;
                    RaisePropertyChanged("Quantity");
                }
            }
        }

        public decimal? Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                if (_amount != value)
                {
                    _amount = value;
                    RaisePropertyChanged("Amount");
                }
            }
        }

        public bool IsHardLimit
        {
            get
            {
                return _isHardLimit;
            }
            set
            {
                if (_isHardLimit != value)
                {
                    _isHardLimit = value;
                    RaisePropertyChanged("IsHardLimit");
                }
            }
        }

        /// <summary>
        /// Builds text from whichever values are set. For example, Quantity 10, Amount 50 and Price
        /// 5 give "Limit 10/" followed by 50 formatted, then "(# " with 5 formatted and ")". Price
        /// is shown only when Amount is set, and the result is empty when both Quantity and Amount
        /// are null.
        /// </summary>
        public override string ToString()
        {
            _metadataProvider.GetObjectField("limit_amount__v", "sample_limit__v", true);

            // The amount and the price are both formatted with the product_value__v field
            // definition and the current culture.
            var productValueField = _metadataProvider.GetObjectField("product_value__v", "product__v", true);
            var sb = new StringBuilder();

            if (Quantity != null)
            {
                sb.Append(String.Format("Limit {0}", Quantity.Value));
            }
            if (Amount != null)
            {
                if (sb.Length > 0) sb.Append("/");
                sb.Append(ValueFormatterAPI.ValueToString(Amount.Value, productValueField, LocalizationUtils.Culture));
                if (Price != null)
                {
                    sb.Append("(# ").Append(ValueFormatterAPI.ValueToString(Price.Value, productValueField, LocalizationUtils.Culture)).Append(")");
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// One alert line in the flyout. Index is the line's position, so HasSeparator is false only
    /// for the first line.
    /// </summary>
    public class FlyoutAlert(string message, bool isError, int index)
    {
        public string Message { get; init; } = message;
        public bool IsError { get; init; } = isError;
        public int Index { get; init; } = index;
        public bool HasSeparator => Index > 0;
    }
}
