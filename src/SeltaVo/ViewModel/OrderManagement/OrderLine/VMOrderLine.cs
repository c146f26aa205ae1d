/*
 * Wraps one order line model so an order screen can bind to it and edit it. Property setters write
 * quantities, discounts, payments and free goods into the model, copy brand and group values
 * across sibling lines, and report each change to the parent order's rule engine. The class also
 * keeps per-delivery-date split quantities, split free goods and split amounts, and turns rule
 * limits and min/max overrides into errors, warnings and line information. The constructor
 * subscribes to the model's PropertyChanged event and to SplitFreeGoods.MapChanged. Cleanup
 * removes both subscriptions and ReAttachEvent adds them back. Most members read shared state from
 * Parent: delivery dates, the rule engine, and brand and group lookups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using global::Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.Controls;
using SeltaVo.Validation;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
    /// <summary>
    /// Line view model for an order. CompareTo lets List.Sort order lines, which
    /// UpdateSplitQuantityDescriptions relies on when it sorts bundle pack lines.
    /// </summary>
    [DebuggerDisplay("{Product.Product.FormattedName}, Qty={Quantity}")]
    public class VMOrderLine : VMBase, IComparable<VMOrderLine>
    {
        /// <summary>
        /// Shared static empty lists that base-class kit lookups return for lines that are not
        /// kits. Every such line returns the same instance, so anything added to one of these lists
        /// would appear for all lines.
        /// </summary>
        internal static List<VMOrderLine> EmptyLines = new List<VMOrderLine>();
        internal static List<VMKitItemOrderLine> EmptyKitItemLines = new List<VMKitItemOrderLine>();

        /// <summary>
        /// Sets only the object name and the default discount ceiling. Parent, Product and
        /// OrderLine stay unset, so members that dereference them cannot be used until they are
        /// assigned.
        /// </summary>
        public VMOrderLine()
        {
            SObjectName = "order_line__v";
            MaxDiscountOverride = 1;
        }

        /// <summary>
        /// Read from the order once at construction. IsBundlePack reports a bundle pack only when
        /// this flag was true at that moment.
        /// </summary>
        private bool _enhancedBundleAllowed = false;
        /// <summary>
        /// Steps run in this order: parent and state, model wiring, edit flags, published custom
        /// fields, currency, record type, picklists, payment options, net-price conversion,
        /// delivery seeding, inventory-monitoring lookup, pull-in fields, fixed-UM check, and
        /// finally the free-goods map subscription.
        /// </summary>
        public VMOrderLine(VMOrder order, OrderProduct product, MOrderLine line)
        {
            Parent = order;
            _enhancedBundleAllowed = order?.EnhancedBundlePacksSupported ?? false;

            VMState = order.VMState;

            SObjectName = "order_line__v";

            Product = product;
            // When the product has a name, it becomes the prefix of validation messages, such as
            // "Widget: ". Without a name, ValidationErrorMsgLabel falls back to the base label.
            if (Product != null && Product.Product != null && !string.IsNullOrEmpty(Product.Product.name__v))
            {
                _valdiationErrorMsgLabel = Product.Product.name__v + ": ";
            }

            OrderLine = line;
            Model = OrderLine;
            // Links the line model to the order model, so reference lookups from the line can
            // reach the order.
            OrderLine.References["order__vr"] = order.Order;

            // Add listener for OrderLine model property change events
            OrderLine.PropertyChanged += OrderLine_PropertyChanged;

            //CHAIN RULES: Need to monitor quantity on model itself so that updates
            // from chain rule product don't reset quantity in cataglog
            Product.Quantity = OrderLine.LineQuantity;

            // Every edit flag starts enabled except CanEditGroupPayment, which the check below
            // sets.
            CanEdit = true;
            CanEditBrandDiscount = true;
            CanEditBrandPayment = true;
            CanEditDiscount = true;
            CanEditGroupDiscount = true;
            CanEditFreeGoods = true;
            CanEditPayment = true;

            // Stores references to the live split collections. Later edits to these collections
            // are visible through CustomFields without reassigning them. UpdateSpltInfo and
            // UpdateBundleSplitInfo still reassign the same instances.
            Model.CustomFields["nvod_SplitQuantity"] = RawSplitQuantityDescription;
            Model.CustomFields["nvod_SplitFreeGoods"] = RawSplitFreeGoodsDescription;
            Model.CustomFields["nvod_CanManualSplitFree"] = Parent.IsSplitManualFreeGoodsEnabled;
            Model.CustomFields["nvod_DeliveryDiscountInfo"] = SplitDeliveryDiscountDetails;

            // Compares against string.Empty only, so a null product group also enables group
            // payment editing.
            if (line.product_group__v != string.Empty)
            {
                CanEditGroupPayment = true;
            }

            // A line without a local currency inherits the one from the order model.
            if (line.local_currency__sys.IsNothing())
            {
                line.local_currency__sys = order.Order.local_currency__sys;
            }

            if (order.OrderLineRecordType != null)
            {
                // Only new lines, or lines in an order whose record type is changing, take the
                // order's line record type. Existing lines keep their stored object_type__v.
                if (order.RecordTypeChangeInProgress || line.IsNew_vod)
                {
                    line.object_type__v = order.OrderLineRecordType.id;
                    line.References["object_type__v"] = order.OrderLineRecordType;
                }
            }

            // RecordTypeId must be set before LoadPicklistValues, because the picklists depend on
            // the record type.
            RecordTypeId = line.object_type__v;
            LoadPicklistValues();

            MaxDiscountOverride = 1;

            // Copies the order's payment values into a collection owned by this line. Adding or
            // removing options refreshes ShowPaymentOptions and re-applies the current payment
            // values.
            PaymentOptions = new ObservableCollection<PaymentOption>(order.TortenexPaymentValues);
            PaymentOptions.CollectionChanged += delegate
            {
                UpdateShowPaymentOptions();
            };

            // A path of 1 is what the NetPrice setter stores; the LineDiscount setter stores 0.
            // For lines opened as a clone or for edit, the line discount is derived again from the
            // stored net price, so the two stay consistent.
            if (line.discount_calculation_path__v == 1)
            {
                if (VMState == eObjectState.Clone || VMState == eObjectState.Edit)
                {
                    line.NetPriceToLineDiscount();
                }
            }
            // Seeds a zero split entry for each delivery date before the free-goods map
            // subscription at the end. The seeding therefore does not run the MapChanged handler.
            UpdateDeliveryQuantities();

            // Picks the inventory-monitoring line for this product with the lowest line_rank__v
            // from the order's last inventory monitoring. The lookup leaves IMLine null when no
            // line matches.
            if (Parent.LastInvMon != null && Parent.LastInvMon.Children.ContainsKey("inventory_monitoring_lines__vr"))
            {
                IMLine = Parent.LastInvMon.Children["inventory_monitoring_lines__vr"].Cast<MInventoryMonitoringLine>()
                    .Where(x => x.product__v == Product.Product.id).OrderBy(x => x.line_rank__v).FirstOrDefault();
            }

            // Must run after IMLine is set, because one of the pull-in sources is the
            // inventory-monitoring line.
            PopulateZvodFields();

            // The fixed unit-of-measure check runs only when the order is editable. A view-only
            // order gets no multiple-of-case error here.
            if (!Parent.IsViewMode())
            {
                ValidateFixedUM();
            }

            // Subscribed last. From this point, every write to SplitFreeGoods runs
            // SplitFreeGoods_MapChanged.
            SplitFreeGoods.MapChanged += SplitFreeGoods_MapChanged;
        }

        #region Attributes
        public MInventoryMonitoringLine IMLine { get; set; }
        public bool AddedByCrossProduct { get; set; }
        public VMOrder Parent { get; set; }
        public MOrderLine OrderLine { get; set; }
        public MProductInformation ProductInformation
        {
            get
            {
                return Product?.ProductInformation;
            }
        }
        public OrderProduct Product { get; set; }
        /// <summary>
        /// Product-level limit rules. SetErrorsOrWarnings turns each non-null rule into an error
        /// when it has limit_bound__v, and into a warning otherwise.
        /// </summary>
        public OrderRule ProductQtyLimt { get; set; }
        public OrderRule ProductListAmtLimit { get; set; }
        public OrderRule ProductNetAmtLimit { get; set; }
        /// <summary>
        /// Per-line ceilings and floors checked in ValidateLineOrderInfo; a null value turns the
        /// check off. MaxDiscountOverride defaults to 1, which the "p" format shows as 100%.
        /// </summary>
        public int? MaxFreeGoods { get; set; }
        public decimal? MaxDiscountOverride { get; set; }
        public decimal? MinNetPriceOverride { get; set; }
        /// <summary>
        /// Rule sets the rule engine fills. SaveRuleIds copies their ids into the id sets further
        /// down, and the ResetOverride methods compare the current rules against that copy.
        /// </summary>
        public HashSet<OrderRule> DiscountRules { get; } = new HashSet<OrderRule>();
        public HashSet<OrderRule> PaymentTerms { get; } = new HashSet<OrderRule>();
        public HashSet<OrderRule> FreeGoodsRules { get; } = new HashSet<OrderRule>();
        public HashSet<OrderRule> CrossProductLimits { get; } = new HashSet<OrderRule>();
        /// <summary>
        /// Limit rules hit on individual delivery dates, keyed by date. SetErrorsOrWarnings walks
        /// the keys in date order and dates each error or warning.
        /// </summary>
        public Dictionary<DateTime, HashSet<OrderRule>> DeliveryWarning { get; } = new Dictionary<DateTime, HashSet<OrderRule>>();
        /// <summary>
        /// Rebuilt from scratch at the end of ValidateLineOrderInfo, in this order: errors,
        /// warnings, up-sell suggestions, contract, chain rule notes, kit parent.
        /// </summary>
        public ObservableCollection<LineInfo> LineInformation { get; } = new ObservableCollection<LineInfo>();
        public bool CanEdit { get; set; }
        public bool CanEditDiscount { get; set; }
        public bool CanEditPayment { get; set; }
        public bool CanEditBrandDiscount { get; set; }
        public bool CanEditGroupDiscount { get; set; }
        public bool CanEditBrandPayment { get; set; }
        public bool CanEditGroupPayment { get; set; }
        public bool CanEditFreeGoods { get; set; }

        /// <summary>
        /// The "Now" variants also require the line to be in the order. The AddedToOrder setter
        /// raises their change notifications; changing one of the underlying CanEdit flags raises
        /// nothing.
        /// </summary>
        public bool CanEditDiscountNow { get { return CanEditDiscount && AddedToOrder; } }
        public bool CanEditPaymentNow { get { return CanEditPayment && AddedToOrder; } }
        public bool CanEditBrandDiscountNow { get { return CanEditBrandDiscount && AddedToOrder; } }
        public bool CanEditGroupDiscountNow { get { return CanEditGroupDiscount && AddedToOrder; } }
        public bool CanEditBrandPaymentNow { get { return CanEditBrandPayment && AddedToOrder; } }
        public bool CanEditGroupPaymentNow { get { return CanEditGroupPayment && AddedToOrder; } }
        public bool CanEditFreeGoodsNow { get { return CanEditFreeGoods && AddedToOrder; } }

        private RelayCommand _rlItemSelectedCommand;
        /// <summary>
        /// Created on first use. CanSetRLSelected keeps the command disabled while the line is
        /// being manipulated or the order is in signing mode.
        /// </summary>
        public override RelayCommand RLItemSelectedCommand
        {
            get
            {
                if (_rlItemSelectedCommand == null)
                {
                    _rlItemSelectedCommand = new RelayCommand(SetRLSelected, CanSetRLSelected);
                }
                return _rlItemSelectedCommand;
            }
        }
        private RelayCommand<string> _rlItemSelectedColumnCommand;
        public RelayCommand<string> RLItemSelectedColumnCommand
        {
            get
            {
                return _rlItemSelectedColumnCommand ??= new RelayCommand<string>(OnRLItemSelectedColumnCommand);
            }
        }

        private string _selectedColumnField;
        /// <summary>
        /// A read-only column clears the selected column instead of selecting it. The line still
        /// becomes the parent's selected line either way.
        /// </summary>
        void OnRLItemSelectedColumnCommand(string fieldName)
        {
            if (GetFieldReadOnly(fieldName))
            {
                SelectedColumnField = string.Empty;
            }
            else
            {
                SelectedColumnField = fieldName;
            }

            Parent.RLSelectedLine = this;
        }

        /// <summary>
        /// Maps split column names such as "qty3" to a shared key through ConvertFieldName, then
        /// checks the edit flag for that field. Unknown fields fall to the default case, which
        /// compares the raw field name.
        /// </summary>
        public bool GetFieldReadOnly(string fieldName)
        {
            var readonlyReturn = false;
            switch (ConvertFieldName(fieldName))
            {
                case "brand_discount__v":
                    if (!CanEditBrandDiscount)
                    {
                        readonlyReturn = true;
                    }
                    break;

                case "payment_brand__v":
                    if (!CanEditBrandPayment)
                    {
                        readonlyReturn = true;
                    }
                    break;

                case "line_discount__v":
                    if (!CanEditDiscount)
                    {
                        readonlyReturn = true;
                    }
                    break;

                case "free_goods__v":
                    if (!CanEditFreeGoods)
                    {
                        readonlyReturn = true;
                    }
                    break;

                case "group_discount__v":
                    // Group discount is read-only when the line has no product group, and also
                    // when group discount editing is not currently allowed (a flag that includes
                    // AddedToOrder).
                    if (this.OrderLine.product_group__v == string.Empty)
                    {
                        readonlyReturn = true;
                    }
                    if (!CanEditGroupDiscountNow)
                    {
                        readonlyReturn = true;
                    }
                    break;

                case "payment_group__v":
                    if (!CanEditGroupPayment)
                    {
                        readonlyReturn = true;
                    }
                    break;

                case "net_price__v":
                    if (!CanEditDiscount)
                    {
                        readonlyReturn = true;
                    }
                    break;

                case "payment__v":
                    if (!CanEditPayment)
                    {
                        readonlyReturn = true;
                    }
                    break;

                case "quantity__v":
                    if (!CanEdit)
                    {
                        readonlyReturn = true;
                    }

                    // When kit components are fixed, the quantity of a kit item line is never
                    // editable, whatever CanEdit says.
                    if (!readonlyReturn && TortenexSettings.KitComponentsFixed && this is VMKitItemOrderLine)
                    {
                        readonlyReturn = true;
                    }

                    break;
                case "qtyIndex":
                    // A delivery split quantity cell is editable only when all of these hold: the
                    // order is not a delivery order, the page config declares new split flags that
                    // exclude delivery_date__v, the line is not a fixed kit component, and the
                    // line is in the order.
                    if (!(Parent != null && !Parent.Order.delivery_order__v &&
                        Parent.DescrPageControl as DescribeOrderPageConfig is { NewSplitFieldFlags: not null } orderPageConfig &&
                        !orderPageConfig.NewSplitFieldFlags.Contains("delivery_date__v") &&
                        (!TortenexSettings.KitComponentsFixed || this is not VMKitItemOrderLine) &&
                        AddedToOrder))
                    {
                        readonlyReturn = true;
                    }
                    break;
                case "freeGoodIndex":
                    // A per-date free goods cell is editable only when the order is not a delivery
                    // order, manual free-goods splitting is on, the line is neither a bundle pack
                    // nor a fixed kit, and the line can currently split free goods manually.
                    if (!(Parent != null && !Parent.Order.delivery_order__v && Parent.IsSplitManualFreeGoodsEnabled && !IsBundlePack && this is not VMBundlePackOrderLine && !Product.IsFixedKit() && CanManualSplitFree))
                    {
                        readonlyReturn = true;
                    }

                    break;

                default:
                    if (this != null && !CanEdit)
                    {
                        readonlyReturn = true;
                    }
                    // Bundle pack lines are read-only for every other field except the three
                    // split-related columns NewSplitSection, NewSplitFreeGoods and Remaining.
                    if (this != null && this is VMBundlePackOrderLine && fieldName != "NewSplitSection" && fieldName != "NewSplitFreeGoods" && fieldName != "Remaining")
                    {
                        readonlyReturn = true;
                    }
                    break;
            }
            return readonlyReturn;
        }
        /// <summary>
        /// Only a prefix followed by digits maps to an index key. For example, "qty12" becomes
        /// "qtyIndex" and "freeGood0" becomes "freeGoodIndex". "qty", "qtyA" and null are returned
        /// unchanged.
        /// </summary>
        private string ConvertFieldName(string fieldName)
        {
            string result = fieldName;
            if (!string.IsNullOrEmpty(fieldName))
            {
                if (fieldName.StartsWith("qty") && fieldName.Length > 3 && IsStringDigit(fieldName.Substring(3)))
                {
                    result = "qtyIndex";
                }
                else if (fieldName.StartsWith("freeGood") && fieldName.Length > 8 && IsStringDigit(fieldName.Substring(8)))
                {
                    result = "freeGoodIndex";
                }
            }
            return result;
        }

        /// <summary>
        /// True only for a non-empty string made entirely of digits. char.IsDigit also accepts
        /// Unicode decimal digits from other scripts.
        /// </summary>
        private bool IsStringDigit(string s)
        {
            var result = true;
            if (string.IsNullOrEmpty(s))
            {
                result = false;
            }

            for (var i = 0; i < s.Length; i++)
            {
                if (!char.IsDigit(s[i]))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        public string SelectedColumnField
        {
            get
            {
                return _selectedColumnField;
            }
            set
            {
                SetProperty(ref this._selectedColumnField, value);
            }
        }

        private bool _isInManipulation;
        public bool IsInManipulation
        {
            get { return _isInManipulation; }
            set
            {
                if (_isInManipulation != value)
                {
                    _isInManipulation = value;
                    RaisePropertyChanged("IsInManipulation");
                }
            }
        }

        private bool _addedToOrder;
        /// <summary>
        /// Raises every derived "Now" flag and CanManualSplitFree, then refreshes the dependent
        /// picklists, because their enabled state depends on AddedToOrder.
        /// </summary>
        public bool AddedToOrder
        {
            get { return _addedToOrder; }
            set
            {
                if (_addedToOrder != value)
                {
                    _addedToOrder = value;
                    RaisePropertyChanged("AddedToOrder");
                    RaisePropertyChanged("CanEditDiscountNow");
                    RaisePropertyChanged("CanEditFreeGoodsNow");
                    RaisePropertyChanged("CanEditPaymentNow");
                    RaisePropertyChanged("CanEditBrandDiscountNow");
                    RaisePropertyChanged("CanEditBrandPaymentNow");
                    RaisePropertyChanged("CanEditGroupDiscountNow");
                    RaisePropertyChanged("CanEditGroupPaymentNow");
                    RaisePropertyChanged("CanManualSplitFree");
                    UpdateDependantEnablePicklists();
                }
            }
        }

        /// <summary>
        /// Manual free-goods splitting needs the line to be in the order and the order setting to
        /// be on. Parent must be set, because it is dereferenced.
        /// </summary>
        public bool CanManualSplitFree
        {
            get
            {
                return AddedToOrder && Parent.IsSplitManualFreeGoodsEnabled;
            }
        }

        private bool _showPaymentOptions = false;
        /// <summary>
        /// Payment options are hidden while the parent order is recalculating or when the option
        /// list is empty.
        /// </summary>
        public bool ShowPaymentOptions
        {
            get
            {
                return !Parent.Recalculate && PaymentOptions.Count > 0;
            }
        }
        private bool _allowPaymentTextEdit = false;
        public bool AllowPaymentTextEdit
        {
            get
            {
                return !Parent.Recalculate;
            }
        }

        private bool _hasInvalidContractTimeframe = false;

        /// <summary>
        /// The contract icon appears only when a contract line is assigned and its timeframe is not
        /// marked invalid.
        /// </summary>
        public bool ShowContractIcon
        {
            get
            {
                if (ContractLine == null || HasInvalidContractTimeframe)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Raises its notifications on every assignment, even when the value is unchanged,
        /// including the ShowContract name.
        /// </summary>
        public bool HasInvalidContractTimeframe {
            get { return _hasInvalidContractTimeframe; }
            set
            {
                _hasInvalidContractTimeframe = value;
                RaisePropertyChanged(nameof(HasInvalidContractTimeframe));
                RaisePropertyChanged(nameof(ShowContractIcon));
                RaisePropertyChanged("ShowContract");
            }
        }

        private double _backGroundOpacity = 1;
        public double BackGroundOpacity
        {
            get
            {
                return _backGroundOpacity;
            }
            set
            {
                if (_backGroundOpacity != value)
                {
                    _backGroundOpacity = value;
                    RaisePropertyChanged("BackGroundOpacity");
                }

            }
        }

        /// <summary>
        /// A bundle pack is a line with a bundle pack name, and only in orders that supported
        /// enhanced bundle packs when this line was built.
        /// </summary>
        public bool IsBundlePack
        {
            get
            {
                if (_enhancedBundleAllowed)
                {
                    return !string.IsNullOrEmpty(OrderLine?.bundle_pack_name__v);
                }
                return false;
            }
        }

        public ObservableCollection<PaymentOption> PaymentOptions { get; set; }

        public OrderBrand OrdBrand { get; set; }

        public OrderGroup OrdGroup { get; set; }

        /// <summary>
        /// Field name mapped to its limit message. ValidateLineOrderInfo clears and refills it,
        /// then copies each entry into RecordErrors and DisplayErrors.
        /// </summary>
        internal Dictionary<string, string> OverrideErrors = new Dictionary<string, string>();

        public virtual bool FixedKitItem { get { return false; } }

        /// <summary>
        /// Checks, in order: kit item, up-sell text, valid contract, warnings, record errors. The
        /// first match becomes the icon and a second match returns Multiple at once. For example, a
        /// kit item with one warning shows Multiple.
        /// </summary>
        public LineIcon LineIcon
        {
            get
            {
                LineIcon result = LineIcon.None;
                if (Product.IsKitItem)
                {
                    if (result != LineIcon.None)
                    {
                        return LineIcon.Multiple;
                    }
                    else
                    {
                        result = LineIcon.KitItem;
                    }
                }
                if (!string.IsNullOrEmpty(OrderLine.suggestion_text__v))
                {
                    if (result != LineIcon.None)
                    {
                        return LineIcon.Multiple;
                    }
                    else
                    {
                        result = LineIcon.UpSell;
                    }
                }
                if (ContractLine != null && !HasInvalidContractTimeframe)
                {
                    if (result != LineIcon.None)
                    {
                        return LineIcon.Multiple;
                    }
                    else
                    {
                        result = LineIcon.Contract;
                    }
                }
                if (Warnings.Count > 0)
                {
                    if (result != LineIcon.None)
                    {
                        return LineIcon.Multiple;
                    }
                    else
                    {
                        result = LineIcon.Warning;
                    }
                }
                if (RecordErrors.Count > 0)
                {
                    if (result != LineIcon.None)
                    {
                        return LineIcon.Multiple;
                    }
                    else
                    {
                        result = LineIcon.Error;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Messages for this line's own display, mostly without the product name prefix that
        /// RecordErrors entries carry.
        /// </summary>
        public ObservableCollection<string> DisplayErrors { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Errors and Warnings pair an order rule with an optional delivery date.
        /// SetErrorsOrWarnings clears and rebuilds both.
        /// </summary>
        public ObservableCollection<Tuple<OrderRule, DateTime?>> Errors { get; } =
            new ObservableCollection<Tuple<OrderRule, DateTime?>>();
        public ObservableCollection<Tuple<OrderRule, DateTime?>> Warnings { get; } =
            new ObservableCollection<Tuple<OrderRule, DateTime?>>();
        /// <summary>
        /// Copies of rule ids taken by SaveRuleIds, used later to detect whether the applied rules
        /// changed.
        /// </summary>
        internal HashSet<string> FreeGoodsRuleIds = new HashSet<string>();
        internal HashSet<string> DiscountRuleIds = new HashSet<string>();
        internal HashSet<string> PaymentRuleIds = new HashSet<string>();

        private bool _showDelete = false;
        public bool ShowDelete
        {
            get
            {
                return _showDelete;
            }
            set
            {
                if (_showDelete != value)
                {
                    _showDelete = value;
                    RaisePropertyChanged("ShowDelete");
                }
            }
        }

        private RelayCommand _deleteLineCommand;
        public RelayCommand DeleteLineCommand
        {
            get
            {
                if (_deleteLineCommand == null)
                {
                    _deleteLineCommand = new RelayCommand(DeleteMe);
                }
                return _deleteLineCommand;
            }
        }

        /// <summary>
        /// Deleting goes through the parent's delete command with this line as the argument.
        /// </summary>
        private void DeleteMe()
        {
            Parent.CommandDeleteLine.Execute(this);
        }

        public ObservableCollection<string> Suggestions { get; } =
            new ObservableCollection<string>();
        public List<string> IMChainRulesDescriptions { get; } = new List<string>();

        private MContractLine _contractLine;
        /// <summary>
        /// Raises every contract-dependent property only when the assigned line actually changes.
        /// </summary>
        public MContractLine ContractLine
        {
            get
            {
                return _contractLine;
            }
            set
            {
                if (_contractLine != value)
                {
                    _contractLine = value;
                    RaisePropertyChanged("ContractLine");
                    RaisePropertyChanged("ShowContract");
                    RaisePropertyChanged("ShowContractIcon");
                    RaisePropertyChanged("ShowContractColor");
                }
            }
        }

        private string _valdiationErrorMsgLabel;
        /// <summary>
        /// Uses the product-name prefix set in the constructor when one exists, otherwise the base
        /// label.
        /// </summary>
        protected override string ValidationErrorMsgLabel
        {
            get
            {
                if (_valdiationErrorMsgLabel != null)
                {
                    return _valdiationErrorMsgLabel;
                }
                return base.ValidationErrorMsgLabel;
            }
        }

        protected bool _isSectionOpen = true;
        public virtual bool IsSectionOpen
        {
            get
            {
                return _isSectionOpen;
            }
            set
            {
                if (_isSectionOpen != value)
                {
                    _isSectionOpen = value;
                    RaisePropertyChanged(nameof(IsSectionOpen));
                }
            }
        }

        /// <summary>
        /// Sets net price from the discount and marks discount as the entered value (path 0). For
        /// example, list price 20 with discount 0.25 gives net price 15.
        /// </summary>
        public decimal LineDiscount
        {
            get
            {
                return OrderLine.line_discount__v;
            }
            set
            {
                OrderLine.line_discount__v = value;
                RaisePropertyChanged("LineDiscount");
                OrderLine.IsChanged_vod = true;
                OrderLine.net_price__v = OrderLine.list_price_rule__v * (1 - OrderLine.line_discount__v);
                OrderLine.discount_calculation_path__v = 0;

                // With rebate mixing disabled, a positive discount clears free goods and notifies
                // a discount change. A zero discount instead clears the free-goods rule quantity
                // and recalculates the whole order.
                if (Parent.RuleEngine.IsDisableRebateMixing)
                {
                    if (OrderLine.line_discount__v > 0)
                    {
                        OrderLine.free_goods__v = 0;
                        OrderLine.IsDiscountFromFreeGoods = false;
                        Parent.RuleEngine.OnLineDiscountChanged(this);
                    }
                    else
                    {
                        OrderLine.free_goods_rule__v = 0;
                        Parent.RuleEngine.OnCalculateOrder();
                    }
                }
                else
                {
                    Parent.RuleEngine.OnLineDiscountChanged(this);
                }
            }
        }

        /// <summary>
        /// Copies the payment to related kit lines. A kit pushes it to all its items; a kit item
        /// pushes it to the kit's other items but not to the kit line itself.
        /// </summary>
        public string LinePayment
        {
            get
            {
                return OrderLine.payment__v;
            }
            set
            {
                OrderLine.payment__v = value;
                RaisePropertyChanged("LinePayment");
                OrderLine.IsChanged_vod = true;
                if (this is VMKitOrderLine)
                {
                    foreach (var itemLine in GetKitItemLines())
                    {
                        itemLine.OrderLine.payment__v = OrderLine.payment__v;
                        itemLine.OrderLine.IsChanged_vod = true;
                    }
                }
                else if (this is VMKitItemOrderLine kitItemLine)
                {
                    foreach (VMKitItemOrderLine item in kitItemLine.KitOrderLine.GetKitItemLines())
                    {
                        if (!item.Equals(this))
                        {
                            item.OrderLine.payment__v = OrderLine.payment__v;
                            item.OrderLine.IsChanged_vod = true;
                        }
                    }
                }

                Parent.RuleEngine.OnLinePaymentChanged(this);
            }
        }

        /// <summary>
        /// Makes the brand discount shared: it is stored on the brand and copied to every brand
        /// line except kits and kit items. This line keeps the typed value either way, because it
        /// is written first. The rule engine is then notified with the brand.
        /// </summary>
        public decimal BrandDiscount
        {
            get
            {
                return OrderLine.brand_discount__v;
            }
            set
            {
                OrderLine.brand_discount__v = value;
                RaisePropertyChanged("BrandDiscount");
                OrderLine.IsChanged_vod = true;

                var brand = Parent.GetBrand(Product.Brand.id);
                brand.Discount = OrderLine.brand_discount__v;

                //Set discount for all lines with this brand
                foreach (VMOrderLine line in brand.Lines)
                {
                    if (line.AllowBrandDiscount())
                    {
                        line.OrderLine.brand_discount__v = brand.Discount;
                    }
                }
                Parent.RuleEngine.OnBrandDiscountChanged(brand);
            }
        }

        /// <summary>
        /// Unlike the brand discount, the brand payment is copied to every line of the brand, kits
        /// included.
        /// </summary>
        public string BrandPayment
        {
            get
            {
                return OrderLine.payment_brand__v;
            }
            set
            {
                OrderLine.payment_brand__v = value;
                RaisePropertyChanged("BrandPayment");
                OrderLine.IsChanged_vod = true;

                var brand = Parent.GetBrand(Product.Brand.id);
                brand.Payment = OrderLine.payment_brand__v;

                //Set payment for all lines with this brand
                foreach (VMOrderLine line in brand.Lines)
                {
                    line.OrderLine.payment_brand__v = brand.Payment;
                }

                Parent.RuleEngine.OnBrandPaymentChanged(brand);
            }
        }

        /// <summary>
        /// The group comes from this line's product_group__v. The discount is copied to lines of
        /// that group and to lines with no group of their own.
        /// </summary>
        public decimal GroupDiscount
        {
            get
            {
                return OrderLine.group_discount__v;
            }
            set
            {
                OrderLine.group_discount__v = value;
                RaisePropertyChanged("GroupDiscount");
                OrderLine.IsChanged_vod = true;

                var group = Parent.GetGroup(OrderLine.product_group__v);
                group.Discount = OrderLine.group_discount__v;

                //Set discount for all lines with this group
                foreach (var line in group.Lines)
                {
                    if (line.AllowGroupDiscount(group.Group.id))
                    {
                        line.OrderLine.group_discount__v = group.Discount;
                    }
                }

                Parent.RuleEngine.OnGroupDiscountChanged(group);
            }
        }

        /// <summary>
        /// Every line in the group gets the payment, with no per-line filter, before the rule
        /// engine is notified.
        /// </summary>
        public string GroupPayment
        {
            get
            {
                return OrderLine.payment_group__v;
            }
            set
            {
                OrderLine.payment_group__v = value;
                RaisePropertyChanged("GroupPayment");
                OrderLine.IsChanged_vod = true;

                var group = Parent.GetGroup(OrderLine.product_group__v);
                group.Payment = OrderLine.payment_group__v;

                //Set payment for all lines with this group
                foreach (var line in group.Lines)
                {
                    line.OrderLine.payment_group__v = group.Payment;
                }

                Parent.RuleEngine.OnGroupPaymentChanged(group);
            }
        }

        /// <summary>
        /// With rebate mixing disabled, entering free goods removes the line discount and resets
        /// net price to list price. Otherwise the line is re-evaluated and validated. In both cases
        /// the whole order is recalculated afterwards.
        /// </summary>
        public int FreeGoods
        {
            get
            {
                return OrderLine.free_goods__v;
            }
            set
            {
                OrderLine.free_goods__v = value;
                RaisePropertyChanged("FreeGoods");
                OrderLine.IsChanged_vod = true;

                if (Parent.RuleEngine.IsDisableRebateMixing)
                {
                    OrderLine.line_discount__v = 0;
                    OrderLine.IsDiscountFromFreeGoods = true;
                    OrderLine.net_price__v = OrderLine.list_price_rule__v;
                    Parent.RuleEngine.OnLineDiscountChanged(this);
                }
                else
                {
                    Parent.RuleEngine.OnLineDeliveryDateChanged(this);

                    ValidateLineOrderInfo();
                }
                Parent.RuleEngine.OnCalculateOrder();
            }
        }

        /// <summary>
        /// Recalculates the order only when the value changes. The change notification comes from
        /// the model's PropertyChanged handler, not from here.
        /// </summary>
        public decimal? SuggestedRetailPrice
        {
            get { return OrderLine.suggested_retail_price__v; }

            set
            {
                if (OrderLine.suggested_retail_price__v != value)
                {
                    OrderLine.suggested_retail_price__v = value;
                    Parent.RuleEngine.OnCalculateOrder();
                }
            }
        }

        /// <summary>
        /// Derives the line discount from the entered net price and marks net price as the entered
        /// value (path 1). With rebate mixing disabled, free goods are cleared when that discount
        /// comes out positive.
        /// </summary>
        public decimal NetPrice
        {
            get
            {
                return OrderLine.net_price__v;
            }
            set
            {
                OrderLine.net_price__v = value;
                RaisePropertyChanged("NetPrice");
                OrderLine.IsChanged_vod = true;
                OrderLine.NetPriceToLineDiscount();
                OrderLine.discount_calculation_path__v = 1;

                if (Parent.RuleEngine.IsDisableRebateMixing && OrderLine.line_discount__v > 0)
                {
                    OrderLine.free_goods__v = 0;
                }

                Parent.RuleEngine.OnLineDiscountChanged(this);
            }
        }

        private Dictionary<string, bool> _dependentPicklistEnabled = new Dictionary<string, bool>();
        /// <summary>
        /// Field name mapped to whether its dependent picklist is enabled.
        /// UpdateDependantEnablePicklists maintains it.
        /// </summary>
        public Dictionary<string, bool> DependentPicklistEnabled
        {
            get
            {
                return _dependentPicklistEnabled;
            }
        }

        private bool _isRLSelected = false;
        /// <summary>
        /// Selecting makes this the parent's selected line. Any change of selection hides the
        /// delete button.
        /// </summary>
        public override bool IsRLSelected
        {
            get
            {
                return _isRLSelected;
            }
            set
            {
                if (_isRLSelected != value)
                {
                    _isRLSelected = value;
                    if (_isRLSelected)
                    {
                        Parent.RLSelectedLine = this;
                    }
                    ShowDelete = false;
                    RaisePropertyChanged(nameof(IsRLSelected));
                }
            }
        }

        private bool _isSplitError = false;
        public bool IsSplitError
        {
            get
            {
                return _isSplitError;
            }
            set
            {
                if (_isSplitError != value)
                {
                    _isSplitError = value;
                    RaisePropertyChanged("IsSplitError");
                }
            }
        }

        /// <summary>
        /// Delivery boxes are disabled only for fixed-UM products with a positive case size when
        /// Remaining is a whole number of cases. With case 12, Remaining 24 or 0 disables them;
        /// Remaining 5 enables them.
        /// </summary>
        public bool DeliveryBoxesEnabled
        {
            get
            {
                if (Product.Product.quantity_per_case__v.HasValue)
                {
                    if (Product.Product.quantity_per_case__v.Value > 0 && Product.Product.fixed_um__v)
                    {
                        if (Remaining % Product.Product.quantity_per_case__v.Value == 0)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        private long _remaining = 0;
        /// <summary>
        /// Publishes the value under "nvod_Remaining" and refreshes the split flags. The parent's
        /// EnableSplit then becomes true only when no editable line still has an incomplete split.
        /// </summary>
        public long Remaining
        {
            get { return _remaining; }

            set
            {
                _remaining = value;
                Model.CustomFields["nvod_Remaining"] = _remaining;

                RaisePropertyChanged("Remaining");
                RaisePropertyChanged("EnableSplit");
                RaisePropertyChanged("AllFreeGoodsAllocated");
                RaisePropertyChanged(nameof(DeliveryBoxesEnabled));

                if (Parent != null)
                {
                    if (Parent.OrderLines.FirstOrDefault(x => x.CanEdit && false == x.EnableSplit) == null)
                    {
                        Parent.EnableSplit = true;
                    }
                    else
                    {
                        Parent.EnableSplit = false;
                    }
                }
            }
        }

        /// <summary>
        /// A split is complete when nothing is left to allocate. With manual free-goods splitting,
        /// all free goods must also be allocated across dates.
        /// </summary>
        public virtual bool EnableSplit
        {
            get
            {
                if (Parent.IsSplitManualFreeGoodsEnabled)
                {
                    return _remaining == 0 && AllFreeGoodsAllocated;
                }
                return _remaining == 0;
            }
        }

        /// <summary>
        /// With manual splitting, the per-date free goods must add up exactly to the line's free
        /// goods. For example, 3 free goods split as 1 and 2 is complete; 1 and 1 is not.
        /// </summary>
        public bool AllFreeGoodsAllocated
        {
            get
            {
                return (!Parent.IsSplitManualFreeGoodsEnabled || SplitFreeGoods.Values.Sum() == OrderLine.free_goods__v);
            }
        }

        private bool _deliveryChangeFromCalc = false;
        /// <summary>
        /// Marks split changes as computed rather than typed. While it is set, the indexer skips
        /// the unchanged-value shortcut and does not mark the model changed, and the free-goods
        /// handler only refreshes text. UpdateSpltInfo skips its recalculation. Fixed kits pass the
        /// flag on to their item lines.
        /// </summary>
        public bool DeliveryChangeFromCalc
        {
            get
            {
                return _deliveryChangeFromCalc;
            }
            set
            {
                if (_deliveryChangeFromCalc != value)
                {
                    _deliveryChangeFromCalc = value;
                    RaisePropertyChanged("DeliveryChangeFromCalc");
                    if (Product.IsFixedKit())
                    {
                        foreach (var kitItemLine in GetKitItemLines())
                        {
                            kitItemLine.DeliveryChangeFromCalc = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-date paid quantity and amounts, keyed by delivery date index. CalcSplitPrices fills
        /// them.
        /// </summary>
        public Dictionary<int, decimal> SplitListAmount { get; } = new Dictionary<int, decimal>();
        public Dictionary<int, long> SplitPaidQuantity { get; } = new Dictionary<int, long>();
        public Dictionary<int, decimal> SpiltNeAmount { get; } = new Dictionary<int, decimal>();
        /// <summary>
        /// Only this line's own quantity per date index. SplitQuantity holds the displayed value,
        /// which for non-bundle lines also includes bundle pack quantities of the same product.
        /// </summary>
        private readonly Dictionary<int, long> _splitQuantity = new Dictionary<int, long>();
        /// <summary>
        /// Reading a missing index creates it with 0. With manual free goods, reading also seeds
        /// that date's free goods under the computed-change flag, so the map handler only refreshes
        /// text.
        /// </summary>
        public virtual long this[int index]
        {
            get
            {
                if (!_splitQuantity.ContainsKey(index))
                {
                    _splitQuantity[index] = 0;
                }
                if (Parent != null && Parent.IsSplitManualFreeGoodsEnabled && !SplitFreeGoods.ContainsKey(index))
                {
                    var deliveryChangeFromCalc = DeliveryChangeFromCalc;
                    DeliveryChangeFromCalc = true;
                    SplitFreeGoods[index] = 0;
                    DeliveryChangeFromCalc = deliveryChangeFromCalc;
                }
                return _splitQuantity[index];
            }

            set
            {
                // A typed value equal to the stored one is ignored. Computed writes always go
                // through, so they can refresh the split data.
                if (!DeliveryChangeFromCalc && _splitQuantity.ContainsKey(index) && _splitQuantity[index] == value)
                {
                    return;
                }

                _splitQuantity[index] = value;
                // Only a typed positive quantity marks the model as changed; zero and computed
                // values do not.
                if (!DeliveryChangeFromCalc && value > 0)
                {
                    OrderLine.IsChanged_vod = true;
                }

                // A count mismatch means delivery dates were added or removed. Bundle packs
                // rebuild SplitQuantity from their own entries, and other lines rebuild it
                // together with the bundle contributions.
                if (SplitQuantity.Count != Parent.DeliveryDates.Count)
                {
                    if(IsBundlePack)
                    {
                        SplitQuantity.Clear();
                        if (Parent != null && Parent.IsSplitManualFreeGoodsEnabled)
                        {
                            SplitFreeGoods.Clear();
                        }

                        // Adds one entry per delivery date, using 0 for any index this line has no
                        // quantity for.
                        for (var i = 0; i < Parent.DeliveryDates.Count; i++)
                        {
                            SplitQuantity.Add(_splitQuantity.ContainsKey(i) ? _splitQuantity[i] : 0);

                            if (Parent != null && Parent.IsSplitManualFreeGoodsEnabled)
                            {
                                var deliveryChangeFromCalc = DeliveryChangeFromCalc;
                                DeliveryChangeFromCalc = true;
                                SplitFreeGoods[index] = 0;
                                DeliveryChangeFromCalc = deliveryChangeFromCalc;
                            }
                        }
                    }
                    else
                    {
                        UpdateSplitQuantityDescriptions();
                    }
                }
                else if (_splitQuantity.ContainsKey(index) && SplitQuantity.Count > index)
                {
                    if(IsBundlePack)
                    {
                        SplitQuantity[index] = _splitQuantity[index];
                    }
                    else
                    {
                        SplitQuantity[index] = GetSplitQuantity(index);
                    }
                }

                // Bundle packs use the simpler split update, with no free goods, no Remaining and
                // no recalculation.
                if(IsBundlePack)
                {
                    UpdateBundleSplitInfo();
                }
                else
                {
                    UpdateSpltInfo();
                }
            }
        }
        /// <summary>
        /// Free goods per delivery date index. Every write runs SplitFreeGoods_MapChanged once the
        /// constructor has subscribed.
        /// </summary>
        public ObservableDictionary<int, int> SplitFreeGoods { get; } = new ObservableDictionary<int, int>();
        public ObservableCollection<VMDeliveryDiscountDetails> SplitDeliveryDiscountDetails { get; } = new ObservableCollection<VMDeliveryDiscountDetails>();
        /// <summary>
        /// Display strings per delivery date, published through CustomFields. Free goods are shown
        /// as "(free) paid" when they are calculated automatically.
        /// </summary>
        public ObservableCollection<string> RawSplitQuantityDescription { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> RawSplitFreeGoodsDescription { get; } = new ObservableCollection<string>();

        public Dictionary<int, string> SplitQuantityDescription { get; } = new Dictionary<int, string>();
        public ObservableCollection<long> SplitQuantity { get; } = new ObservableCollection<long>();
        public ObservableCollection<VMBundleSplitDescription> BundleSplits { get; } = new ObservableCollection<VMBundleSplitDescription>();

        /// <summary>
        /// A null quantity is stored as 0. The product quantity is kept equal to the line quantity,
        /// and the change is handled as user-made.
        /// </summary>
        public virtual long? Quantity
        {
            get
            {
                return OrderLine.LineQuantity;
            }
            set
            {
                OrderLine.LineQuantity = value.GetValueOrDefault();
                Product.Quantity = OrderLine.LineQuantity;
                RaisePropertyChanged(nameof(Quantity));
                OnQuantityChanged(true);
            }
        }

        /// <summary>
        /// Bundle pack conflict messages with their level. SetErrorsOrWarnings adds them as
        /// warnings and to the matching warning text.
        /// </summary>
        public List<Tuple<string, ConflictSource>> BundlePackConflicts { get; } = new List<Tuple<string, ConflictSource>>();

        /// <summary>
        /// Unlike the icon, the contract color is also hidden while the order is in signing mode.
        /// </summary>
        public bool ShowContractColor
        {
            get
            {
                return ContractLine != null && !Parent.ForSign && !HasInvalidContractTimeframe;
            }
        }

        private bool _changeFromEnter = false;
        public bool ChangeFromEnter
        {
            get
            {
                return _changeFromEnter;
            }
            set
            {
                if (_changeFromEnter != value)
                {
                    _changeFromEnter = value;
                    RaisePropertyChanged("ChangeFromEnter");
                }
            }
        }

        internal int RemainingFreeGoods = 0;
        internal int RemainingFreeGoodsRule = 0;

        /// <summary>
        /// For each delivery date, adds discount details when delivery discount rules are on and
        /// that date has none yet. It also seeds a zero quantity for any missing index. The seeding
        /// runs under the computed-change flag, which is then set to false rather than restored to
        /// its earlier value.
        /// </summary>
        public virtual void UpdateDeliveryQuantities()
        {
            for (var i = 0; i < Parent.DeliveryDates.Count; i++)
            {
                if (MOrder.AreDeliveryDiscountRulesEnabled() && SplitDeliveryDiscountDetails.Count < i + 1)
                {
                    SplitDeliveryDiscountDetails.Add(new VMDeliveryDiscountDetails(this, Parent.DeliveryDates[i]));
                }

                if (!_splitQuantity.ContainsKey(i))
                {
                    DeliveryChangeFromCalc = true;
                    this[i] = 0;
                    if (Parent.IsSplitManualFreeGoodsEnabled)
                    {
                        SplitFreeGoods[i] = 0;
                    }
                    DeliveryChangeFromCalc = false;
                }
            }
        }

        private RelayCommand _cmdDelete;
        /// <summary>
        /// Records the parent id on the model before the rule engine removes the line.
        /// </summary>
        public virtual RelayCommand CommandDelete
        {
            get
            {
                return _cmdDelete ?? (_cmdDelete = new RelayCommand(() =>
                {
                    Model.Parent_Id = Parent.Model.id;
                    Parent.RuleEngine.OnDeleteLine(this);
                }));
            }
        }

        public bool InDeliverySplit { get; set; }

        /// <summary>
        /// Sets the quantity a bundle pack contributes. The line's total is the pack quantity plus
        /// the user's own override. Lines with no pack quantity and no reason to stay are deleted
        /// instead.
        /// </summary>
        internal virtual void UpdateBundlePackQuantity(long? qtyFromPack, bool fromSmartEdit, bool fromDelete)
        {
            bool removeLine = false;
            // Deleting a pack removes any kit item whose kit is not fixed, whatever its
            // quantities.
            if (fromDelete && Product.IsKitItem && !(Product as KitItemOrderProduct).Kit.IsFixed)
            {
                removeLine = true;
            }
            // The line is kept when a pack quantity is given, when this is not a delete, when
            // there is a positive override, or when free goods differ from the rule's or come from
            // chain or cross-product rules.
            if (!removeLine && (qtyFromPack != null || !fromDelete || (OrderLine.quantity_override__v != null && OrderLine.quantity_override__v > 0) || (OrderLine.HasFreeGoods() && (OrderLine.free_goods_rule__v != OrderLine.free_goods__v || FreeGoodsRules.Any(x => x.chain_rule__v || x.cross_product_rule__v)))))
            {
                var packQuantityChanged = OrderLine.quantity_from_pack__v != qtyFromPack.GetValueOrDefault();
                OrderLine.quantity_from_pack__v = qtyFromPack.GetValueOrDefault();

                if (packQuantityChanged)
                {
                    // When the pack quantity changes, a negative override is raised to 0.
                    if (OrderLine.quantity_override__v != null)
                    {
                        if (OrderLine.quantity_override__v.Value < 0)
                        {
                            OrderLine.quantity_override__v = 0;
                        }
                    }
                }
                // For a line not yet from a pack, its whole current quantity becomes the override.
                // For example, a line of 5 joined by a pack of 10 gets override 5 and quantity 15.
                if (!OrderLine.added_from_pack__v)
                {
                    OrderLine.quantity_override__v = Convert.ToInt32(OrderLine.LineQuantity);
                }
                OrderLine.LineQuantity = qtyFromPack.GetValueOrDefault() + OrderLine.quantity_override__v.GetValueOrDefault();
                OrderLine.added_from_pack__v = true;
                // Removing the pack keeps the override as the quantity, then clears it. In the
                // example above, quantity goes back to 5 with override 0 and the line is no longer
                // marked as from a pack.
                if (qtyFromPack == null)
                {
                    OrderLine.quantity_override__v = 0;
                    OrderLine.added_from_pack__v = false;
                }

                // Kit items get the pack quantity scaled by their default count. For example, a
                // pack of 2 with a count of 3 gives 6.
                foreach (VMKitItemOrderLine kitItemOrderLine in GetKitItemLines())
                {
                    if (kitItemOrderLine.Product.DefaultOrderCount != null)
                    {
                        if (qtyFromPack != null)
                        {
                            kitItemOrderLine.OrderLine.quantity_from_pack__v = qtyFromPack.Value * kitItemOrderLine.Product.DefaultOrderCount.Value;
                        }
                        else
                        {
                            kitItemOrderLine.OrderLine.quantity_from_pack__v = 0;
                        }
                    }
                    kitItemOrderLine.OrderLine.added_from_pack__v = true;
                    if (qtyFromPack == null)
                    {
                        kitItemOrderLine.OrderLine.quantity_override__v = 0;
                        kitItemOrderLine.OrderLine.added_from_pack__v = false;
                    }
                }

                RaisePropertyChanged(nameof(Quantity));
                // Passes calcAllowed false, so the rule engine is not called and the product
                // search selection does not move from here.
                OnQuantityChanged(true, false);
            }
            else
            {
                // Deleting through the rule engine with false. During smart edit, the product is
                // recorded so it can be reported as removed.
                Parent.RuleEngine?.DeleteLine(this, false);
                if (fromSmartEdit)
                {
                    // Keep track of what products were removed from the cart. These will be shown in the UI.
                    Parent.SmartEditRemovedProducts.Add(Product.Product);
                }
            }
        }

        /// <summary>
        /// Syncs the product quantity, seeds delivery entries, and keeps the pack override equal to
        /// quantity minus pack quantity. It adds the line to the order on its first quantity. When
        /// something changed, it recomputes kit components and notifies the rule engine.
        /// </summary>
        internal void OnQuantityChanged(bool changeMade = false, bool calcAllowed = true)
        {
            var addToOrderCalled = false;
            Product.Quantity = (long)Quantity;
            UpdateDeliveryQuantities();
            // Keep the quantity_override__v updated
            if (Parent.EnhancedBundlePacksSupported && OrderLine.added_from_pack__v)
            {
                OrderLine.quantity_override__v = Convert.ToInt32(OrderLine.LineQuantity - OrderLine.quantity_from_pack__v);
            }

            VMKitItemOrderLine kit = this as VMKitItemOrderLine;
            // A kit item line is added to its product's lines. The whole kit is added to the order
            // only once every sibling item has lines and the kit itself has none; any sibling
            // without lines returns early.
            if (kit != null)
            {
                if (kit.Product.Lines.Count == 0)
                {
                    Product.Lines.Add(this);
                }

                foreach (var item in kit.KitOrderLine.KitItemLines)
                {
                    if (item.Product.Lines.Count == 0)
                    {
                        return;
                    }
                }

                if (kit.KitOrderLine.Product.Lines.Count == 0)
                {
                    foreach (VMKitItemOrderLine line in kit.KitOrderLine.KitItemLines)
                    {
                        line.AddToOrder();
                    }
                    addToOrderCalled = true;
                }
            }
            else if (Product.Lines.Count == 0)
            {
                AddToOrder();
                addToOrderCalled = true;
            }

            if (Parent.Recalculate || addToOrderCalled || changeMade)
            {
                if (Parent.SelectedProduct != null && calcAllowed)
                {
                    // When a product is selected and a move direction is pending, the product
                    // search moves the selection up or down and marks the move as handled.
                    if (Parent.ProductSearch.IsInMoveUp.HasValue)
                    {
                        if (Parent.ProductSearch.IsInMoveUp.Value)
                        {
                            if (Parent.ProductSearch.CanMoveUp())
                            {
                                Parent.ProductSearch.MoveUp();
                                Parent.ProductSearch.MoveHandled = true;
                            }
                        }
                        else
                        {
                            if (Parent.ProductSearch.CanMoveDown())
                            {
                                Parent.ProductSearch.MoveDown();
                                Parent.ProductSearch.MoveHandled = true;
                            }
                        }
                    }
                }
                OrderLine.IsChanged_vod = true;
                // Kit Components Calculation
                foreach (var item in GetKitItemLines())
                {
                    // Each kit component's quantity is the kit quantity times its default count; 4
                    // kits with a count of 3 give 12. At kit quantity 0, the component's display
                    // quantity shows the default count.
                    if (item.Product.DefaultOrderCount != null)
                    {
                        item.OrderLine.LineQuantity = OrderLine.LineQuantity * (long)item.Product.DefaultOrderCount;
                        item.Product.Quantity = item.OrderLine.LineQuantity;
                        // Keep the quantity_override__v updated
                        if (Parent.EnhancedBundlePacksSupported && item.OrderLine.added_from_pack__v)
                        {
                            item.OrderLine.quantity_override__v = Convert.ToInt32(item.OrderLine.LineQuantity - item.OrderLine.quantity_from_pack__v);
                        }
                        if (OrderLine.LineQuantity == 0)
                        {
                            if (item.Product.DefaultOrderCount != null)
                            {
                                item.OrderLine.DisplayQuantity = (long)item.Product.DefaultOrderCount;
                            }
                        }
                    }
                    item.OrderLine.IsChanged_vod = true;
                }
                if (calcAllowed)
                {
                    Parent.RuleEngine.OnQuantityChanged();
                }
            }
        }

        private void SetRLSelected()
        {
            IsRLSelected = true;
        }

        /// <summary>
        /// Selection is blocked while the line is being manipulated or the order is in signing
        /// mode.
        /// </summary>
        private bool CanSetRLSelected()
        {
            return !IsInManipulation && !Parent.ForSign;
        }

        /// <summary>
        /// Removes all split data. The observable lists are emptied one item at a time, so
        /// observers get a Remove notification for each item rather than a single Reset.
        /// </summary>
        internal void ClearSplitQuantity()
        {
            _splitQuantity.Clear();
            SplitFreeGoods.Clear();
            SplitListAmount.Clear();
            SpiltNeAmount.Clear();

            while (SplitQuantity.Count > 0)
            {
                SplitQuantity.RemoveAt(0);
            }
            SplitQuantityDescription.Clear();
            while (RawSplitQuantityDescription.Count > 0)
            {
                RawSplitQuantityDescription.RemoveAt(0);
            }
            while (RawSplitFreeGoodsDescription.Count > 0)
            {
                RawSplitFreeGoodsDescription.RemoveAt(0);
            }
        }

        public void ClearDeliveryDiscountRules()
        {
            foreach (var delivery in SplitDeliveryDiscountDetails)
            {
                delivery.ClearRules();
            }
        }

        /// <summary>
        /// Marking the line deleted records the parent order's id on the model; undeleting clears
        /// it to an empty string.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return Model.IsDeleted;
            }

            set
            {
                Model.IsDeleted = value;
                if (value)
                {
                    if (Parent?.Model != null)
                    {
                        Model.Parent_Id = Parent.Model.id;
                    }
                }
                else
                {
                    Model.Parent_Id = string.Empty;
                }
            }
        }

        /// <summary>
        /// Applies the brand discount for one delivery date to every line of this line's brand that
        /// has that date index, then recalculates the delivery discounts. Lines with fewer dates
        /// are skipped.
        /// </summary>
        public void UpdateBrandDeliveryDiscounts(int index, decimal? discount)
        {
            foreach (var line in OrdBrand.Lines)
            {
                if (line.SplitDeliveryDiscountDetails.Count > index)
                {
                    line.SplitDeliveryDiscountDetails[index].BrandDiscount = discount;
                }
            }
            Parent.RuleEngine.OnDeliveryDiscountChanged();
        }

        /// <summary>
        /// Group counterpart of the brand update: it writes the group discount for one delivery
        /// date index on every line of the group.
        /// </summary>
        public void UpdateGroupDeilveryDiscounts(int index, decimal? discount)
        {
            foreach (var line in OrdGroup.Lines)
            {
                if (line.SplitDeliveryDiscountDetails.Count > index)
                {
                    line.SplitDeliveryDiscountDetails[index].GroupDiscount = discount;
                }
            }
            Parent.RuleEngine.OnDeliveryDiscountChanged();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Both overrides refresh dependent picklist enablement after the base has replaced the
        /// fields or picklists.
        /// </summary>
        internal override void SetVMFields(IDictionary<string, VMField> fields, bool keepErrors = false)
        {
            base.SetVMFields(fields, keepErrors);
            UpdateDependantEnablePicklists();
        }

        internal override void ResetPicklistValues(Field field, bool isNew)
        {
            base.ResetPicklistValues(field, isNew);
            UpdateDependantEnablePicklists();
        }

        /// <summary>
        /// A dependent picklist is enabled only when the line is in the order and its field is not
        /// read-only. One notification covers the whole dictionary.
        /// </summary>
        private void UpdateDependantEnablePicklists()
        {
            if (VMFields == null)
            {
                return;
            }
            foreach (var vmField in VMFields.Values)
            {
                if (vmField.DescribeControl.DefnField.DependentPicklist)
                {
                    string key = vmField.DescribeControl.DefnField.Name;

                    if (DependentPicklistEnabled.ContainsKey(key))
                    {
                        DependentPicklistEnabled[key] = AddedToOrder && !vmField.ReadOnly;
                    }
                    else
                    {
                        DependentPicklistEnabled.Add(key, AddedToOrder && !vmField.ReadOnly);
                    }
                }
            }
            RaisePropertyChanged("DependentPicklistEnabled");
        }

        /// <summary>
        /// Each non-empty payment value is cleared and then set back, so the model reports the
        /// value again after the option list changed.
        /// </summary>
        public void UpdateShowPaymentOptions()
        {
            RaisePropertyChanged("ShowPaymentOptions");
            RaisePropertyChanged("AllowPaymentTextEdit");
            if (!string.IsNullOrEmpty(OrderLine.payment__v))
            {
                var line_payment = OrderLine.payment__v;
                OrderLine.payment__v = null;
                OrderLine.payment__v = line_payment;
            }
            if (!string.IsNullOrEmpty(OrderLine.payment_brand__v))
            {
                var b_payment = OrderLine.payment_brand__v;
                OrderLine.payment_brand__v = null;
                OrderLine.payment_brand__v = b_payment;
            }
            if (!string.IsNullOrEmpty(OrderLine.payment_group__v))
            {
                var g_payment = OrderLine.payment_group__v;
                OrderLine.payment_group__v = null;
                OrderLine.payment_group__v = g_payment;
            }
        }

        /// <summary>
        /// Copies configured product, product-information and inventory-monitoring fields onto the
        /// line. Any source that is null, such as a missing IMLine, is skipped by
        /// PopulatePullInFields.
        /// </summary>
        protected void PopulateZvodFields()
        {
            PopulatePullInFields(Product.Product, MOrderLine.GetZvodOrderLineProductFields());
            PopulatePullInFields(ProductInformation, MOrderLine.GetZvodOrderLineProductInformation());
            PopulatePullInFields(IMLine, MOrderLine.GetZvodOrderLineInvMonLineFields());
        }

        /// <summary>
        /// Turns model field names into the view model property names that bindings watch. A change
        /// in delivery quantity also reprices the splits and recomputes Remaining.
        /// </summary>
        protected virtual void OrderLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OrderLine.delivery_quantity__v):
                    CalcSplitPrices();
                    // With manual free goods, Remaining is measured against the line quantity;
                    // otherwise against the delivery quantity. For example, quantity 10 split as 4
                    // and 3 leaves 3.
                    if (Parent.IsSplitManualFreeGoodsEnabled)
                    {
                        Remaining = OrderLine.LineQuantity - SplitQuantity.Sum();
                    }
                    else
                    {
                        Remaining = OrderLine.delivery_quantity__v - SplitQuantity.Sum();
                    }
                    break;

                case nameof(OrderLine.quantity__v):
                    RaisePropertyChanged("Quantity");
                    break;

                case nameof(OrderLine.brand_discount__v):
                    RaisePropertyChanged("BrandDiscount");
                    break;

                case nameof(OrderLine.payment_brand__v):
                    RaisePropertyChanged("BrandPayment");
                    break;

                case nameof(OrderLine.line_discount__v):
                    RaisePropertyChanged("LineDiscount");
                    break;

                case nameof(OrderLine.payment__v):
                    RaisePropertyChanged("LinePayment");
                    break;

                case nameof(OrderLine.group_discount__v):
                    RaisePropertyChanged("GroupDiscount");
                    break;

                case nameof(OrderLine.payment_group__v):
                    RaisePropertyChanged("GroupPayment");
                    break;

                case nameof(OrderLine.free_goods__v):
                    RaisePropertyChanged("FreeGoods");
                    RaisePropertyChanged(nameof(CanManualSplitFree));
                    break;

                case nameof(OrderLine.net_price__v):
                    RaisePropertyChanged("NetPrice");
                    break;

                case nameof(OrderLine.suggested_retail_price__v):
                    RaisePropertyChanged("SuggestedRetailPrice");
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Removes both event subscriptions the constructor added, after cleaning up the brand and
        /// group.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            OrdBrand?.Cleanup();
            OrdGroup?.Cleanup();
            if (OrderLine != null)
            {
                OrderLine.PropertyChanged -= OrderLine_PropertyChanged;
            }

            if (SplitFreeGoods != null)
            {
                SplitFreeGoods.MapChanged -= SplitFreeGoods_MapChanged;
            }
        }

        /// <summary>
        /// Adds both subscriptions again, so it should follow a Cleanup. Calling it twice without
        /// Cleanup would run each handler twice per event.
        /// </summary>
        internal void ReAttachEvent()
        {
            if (OrderLine != null)
            {
                OrderLine.PropertyChanged += OrderLine_PropertyChanged;
            }
            if (SplitFreeGoods != null)
            {
                SplitFreeGoods.MapChanged += SplitFreeGoods_MapChanged;
            }
        }

        /// <summary>
        /// Kits and kit items never take the shared brand discount.
        /// </summary>
        internal bool AllowBrandDiscount()
        {
            return !Product.IsKitItem && !Product.IsKit;
        }

        /// <summary>
        /// A line takes a group's discount when it has no group of its own or its group is that
        /// one.
        /// </summary>
        internal bool AllowGroupDiscount(string groupId)
        {
            return string.IsNullOrEmpty(this.OrderLine.product_group__v) || this.OrderLine.product_group__v.Equals(groupId);
        }

        /// <summary>
        /// Lines that are not kits have no item lines or siblings; kit subclasses override these.
        /// </summary>
        internal virtual List<VMKitItemOrderLine> GetKitItemLines()
        {
            return EmptyKitItemLines;
        }

        internal virtual List<VMKitItemOrderLine> GetKitItemSiblings()
        {
            return EmptyKitItemLines;
        }

        public virtual void CalculateListAmount()
        {
            OrderLine.CalculateListAmount();
        }
        internal virtual void CalculateNetAmount(bool roundOnTotal, int roundingScale)
        {
            OrderLine.CalculateNetAmount(roundOnTotal, roundingScale, UseAmountForDiscount());
        }

        internal virtual void CalculateNetAmountRule(bool roundOnTotal, int roundingScale)
        {
            OrderLine.CalculateNetAmountRule(roundOnTotal, roundingScale);
        }

        /// <summary>
        /// Bundle packs never use amounts for discount or total; other lines follow their product.
        /// </summary>
        internal virtual bool UseAmountForDiscount()
        {
            return !IsBundlePack && Product.UseAmountForDiscount();
        }

        internal virtual bool UseAmountForTotal()
        {
            return !IsBundlePack && Product.UseAmountForTotal();
        }

        /// <summary>
        /// Uses the parent's related-list sort when one targets another object or names a sort
        /// field for order lines. Otherwise it compares the line models, falling back to the
        /// products when the model is not an order line.
        /// </summary>
        public int CompareTo(VMOrderLine other)
        {
            if (Parent.RelatedlistSortCmdParam != null)
            {
                if ((Parent.RelatedlistSortCmdParam.SObjectName != "order_line__v") ||
                    (Parent.RelatedlistSortCmdParam.SObjectName == "order_line__v" &&
                    !string.IsNullOrEmpty(Parent.RelatedlistSortCmdParam.SortFieldName)))
                {
                    return new RelatedListComparer(SObjectBuilder.GetModelType(Parent.RelatedlistSortCmdParam.SObjectName),
                        Parent.RelatedlistSortCmdParam.SortFieldName,
                        Parent.RelatedlistSortCmdParam.Ascending,
                        Parent.RelatedlistSortCmdParam.RefFieldName)
                        .Compare(Model, other.Model);
                }

            }
            return (this.Model as MOrderLine)?.CompareTo(other.Model as MOrderLine) ?? Product.CompareTo(other.Product);
        }

        /// <summary>
        /// Applies the price rule's list price and suggested retail price. The line discount
        /// returns to the rule discount only when an earlier positive list price changed. For
        /// example, 10 becoming 12 resets it; a first price from 0 does not.
        /// </summary>
        internal virtual void SetProductListPrice()
        {
            if (Product.ListPriceRule != null)
            {
                var oldListPrice = OrderLine.list_price_rule__v;
                OrderLine.list_price_rule__v = Product.ListPriceRule.list_price__v;

                var suggestedEqualsSuggestedRule = OrderLine.suggested_retail_price__v == OrderLine.suggested_retail_price_rule__v;
                OrderLine.suggested_retail_price_rule__v = Product.ListPriceRule.suggested_retail_price__v;
                // If the price was pending approval from the price rule check, then upon approval:
                // For the SRP, only set it to the value returned from the price rule check if it was equal to suggested_retail_price_rule__v
                // (i.e. the user agreed to the default SRP set from selecting the product). Could be a manual override from the user, so
                // if it is, don't set it to the new SRP value returned by the price rule (which is the default SRP in the item master)
                if (suggestedEqualsSuggestedRule)
                {
                    OrderLine.suggested_retail_price__v = Product.ListPriceRule.suggested_retail_price__v;
                }

                if (oldListPrice > 0)
                {
                    if (oldListPrice != Product.ListPriceRule.list_price__v)
                    {
                        OrderLine.line_discount__v = OrderLine.line_discount_rule__v;
                        OrderLine.discount_calculation_path__v = null;
                    }
                }
            }
        }

        internal virtual bool CanStackDiscounts()
        {
            return true;
        }

        /// <summary>
        /// Inserts the line where the parent says this product belongs, rather than appending it.
        /// </summary>
        internal virtual void AddToOrder()
        {
            Parent.OrderLines.Insert(Parent.GetIndexForInsert(Product), this);
        }

        /// <summary>
        /// Builds a readable summary for diagnostics: product name, brand, discount groups, then
        /// free-goods, discount and payment rules, each on its own line.
        /// </summary>
        internal string Explain(bool verbose)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine(Product.Product.name__v);

            var brand = Parent.GetBrand(Product.Brand.id);
            if (brand != null)
            {
                result.AppendLine(" Brand:" + brand.Brand.name__v);
            }

            StringBuilder groupInfo = new StringBuilder();
            List<OrderGroup> groups = GetDiscountGroups();
            foreach (var group in groups)
            {
                groupInfo.Append(group.Group.name__v).Append(" ");
            }
            if (groupInfo.Length > 0)
            {
                result.AppendLine(" Groups:" + groupInfo);
            }

            foreach (var rule in FreeGoodsRules)
            {
                result.AppendLine(rule.ToString());
            }

            foreach (var rule in DiscountRules)
            {
                result.AppendLine(rule.ToString());
            }

            foreach (var rule in PaymentTerms)
            {
                result.AppendLine(rule.ToString());
            }

            return result.ToString();
        }
        #endregion
        /// <summary>
        /// Bundle packs and lines without a model always pass. The base validation always runs with
        /// page layout on, whatever argument is given. A line discarded before save counts as valid
        /// unless it was added by a cross-product rule.
        /// </summary>
        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            if (OrderLine == null || IsBundlePack)
            {
                return true;
            }
            RecordErrors.Clear();
            base.Validate(true, useCloneValidation);
            if(OrderLine.DiscardBeforeSave() && !AddedByCrossProduct)
            {
                return true;
            }
            return RecordErrors.Count == 0;
        }

        /// <summary>
        /// Runs the line checks without clearing RecordErrors, so errors from the base validation
        /// are kept.
        /// </summary>
        public override void CustomValidations()
        {
            base.CustomValidations();
            ValidateLineOrderInfo(false);
        }

        public override bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            if (IsBundlePack)
            {
                return true;
            }
            return base.RunOfflineValidationRules(usePageLayout);
        }

        /// <summary>
        /// For each validation rule on the line object whose error locations include this field,
        /// removes the rule's message from every location where it is present.
        /// </summary>
        public void ClearValidationRuleErrors(string fieldName)
        {
            if (IsBundlePack || OrderLine == null || fieldName.IsNothing())
            {
                return;
            }
            foreach (var rule in RepoValidationRules.GetValidationRules(this.OrderLine.SObjName, string.Empty))
            {
                if (!rule.ErrorMsg.IsNothing() && rule.ErrorLocations.Contains(fieldName))
                {
                    foreach (var loc in rule.ErrorLocations)
                    {
                        if (HasFieldError(loc, rule.ErrorMsg))
                        {
                            ClearFieldError(loc, rule.ErrorMsg);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds this line's errors and line information: field errors, min/max overrides,
        /// fixed-UM, per-date limits, pack minimum, rule errors, split completeness, then warnings
        /// and info. RecordErrors is kept while the parent is validating or when called with false.
        /// </summary>
        public virtual void ValidateLineOrderInfo(bool clearRecordErrors = true)
        {
            if (IsBundlePack)
            {
                return;
            }
            if (clearRecordErrors && !Parent.InValidation)
            {
                RecordErrors.Clear();
            }
            DisplayErrors.Clear();
            OverrideErrors.Clear();
            // Field errors are merged into RecordErrors without duplicates, then every record
            // error is shown.
            foreach (var error in GetFieldErrors())
            {
                if (!RecordErrors.Contains(error))
                {
                    RecordErrors.Add(error);
                }
            }

            foreach (var error in RecordErrors)
            {
                DisplayErrors.Add(error);
            }

            // Line Max per Line
            if (MaxFreeGoods != null && this.OrderLine.free_goods__v > MaxFreeGoods)
            {
                OverrideErrors["free_goods__v"] = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_OVER_MAX,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Limit (max): {0}",
                    (MaxFreeGoods.Value).ToString(LocalizationUtils.Culture));
            }

            // The limit is shown as a percentage with two fewer decimals than the value's scale,
            // never negative. For example, 0.125 gives "p1" (12.5%) and 0.25 gives "p0" (25%).
            if (MaxDiscountOverride != null && this.OrderLine.line_discount__v > MaxDiscountOverride)
            {
                OverrideErrors["line_discount__v"] = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_OVER_MAX,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Limit (max): {0}",
                    ((decimal)MaxDiscountOverride).ToString("p" + Math.Max(0, ((decimal)MaxDiscountOverride).Scale - 2), LocalizationUtils.Culture));
            }

            if (MinNetPriceOverride != null && this.OrderLine.net_price__v < MinNetPriceOverride)
            {
                // The minimum net price uses the scale of the pricing rule's net_price_min__v
                // field, or 2 when that field is not found.
                var net_price__v_FieldDefn = MetadataProvider.GetFieldDefn("pricing_rule__v", "net_price_min__v", true);
                int NetPriceScale = net_price__v_FieldDefn != null ? net_price__v_FieldDefn.Scale : 2;

                OverrideErrors["net_price__v"] = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_UNDER_MIN,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Limit (min): {0}",
                    ((decimal)MinNetPriceOverride).ToString("n" + NetPriceScale, LocalizationUtils.Culture));
            }

            // The fixed-UM check adds its messages directly to DisplayErrors and RecordErrors.
            ValidateFixedUM();

            // Line Max per Brand
            var ordBrand = Parent.GetBrand(Product.Brand.id);
            // The brand ceiling comes from this product's brand on the order.
            if (ordBrand != null && this.OrderLine.brand_discount__v > ordBrand.MaxDiscountOverride)
            {
                OverrideErrors["brand_discount__v"] = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_OVER_MAX,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Limit (max): {0}",
                    ordBrand.MaxDiscountOverride.ToString("p" + Math.Max(0, ordBrand.MaxDiscountOverride.Scale - 2), LocalizationUtils.Culture));
            }

            //Line Max per group
            Decimal? groupMaxDiscount = null;
            // Uses the highest ceiling among the product's groups, or 1 when none sets one. For
            // example, groups at 0.1 and 0.2 allow 0.2.
            foreach (var item in Product.GroupIds)
            {
                OrderGroup group = Parent.GetGroup(item);
                if (group != null && group.MaxDiscountOverride != null)
                {
                    if (groupMaxDiscount == null || groupMaxDiscount < (decimal)group.MaxDiscountOverride)
                    {
                        groupMaxDiscount = group.MaxDiscountOverride.Value;
                    }
                }
            }
            var maxDiscountDefault = (decimal)(groupMaxDiscount == null ? 1 : groupMaxDiscount);
            if (this.OrderLine.group_discount__v > maxDiscountDefault)
            {
                OverrideErrors["group_discount__v"] = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_OVER_MAX,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Limit (max): {0}",
                    maxDiscountDefault.ToString("p" + Math.Max(0, maxDiscountDefault.Scale - 2), LocalizationUtils.Culture));
            }

            //Add errors due to the min max discounts/price
            SetErrorsOrWarnings();
            // Each override becomes "product - label: message" in RecordErrors and "label:
            // message" in DisplayErrors. The prefixed form is taken out of the display list, and
            // fields without a definition are skipped.
            foreach (var remainingError in OverrideErrors)
            {
                var field = MetadataProvider.GetFieldDefn("order_line__v", remainingError.Key, true);
                if (field != null)
                {
                    var line = $"{Product.Product.name__v} - {field.Label}: {remainingError.Value}";
                    if (!RecordErrors.Contains(line))
                    {
                        RecordErrors.Add(line);
                    }

                    if (DisplayErrors.Contains(line))
                    {
                        DisplayErrors.Remove(line);
                    }

                    var display = $"{field.Label}: {remainingError.Value}";
                    if (!DisplayErrors.Contains(display))
                    {
                        DisplayErrors.Add(display);
                    }
                }
            }

            // Delivery Line Max
            List<Tuple<string, string, string>> splitRulesMax = new List<Tuple<string, string, string>>();
            // The same ceilings and the net price floor, checked per delivery date. Each message
            // is collected with that date's text and a delivery field name.
            foreach (var item in SplitDeliveryDiscountDetails)
            {
                if (item.ProductDiscount != null && item.MaxDiscountOverride != null && item.ProductDiscount > item.MaxDiscountOverride)
                {
                    splitRulesMax.Add(new Tuple<string, string, string>(item.DeliveryDate.DateString, "delivery_line_discount__v", MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_COMMON_OVER_MAX,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "Limit (max): {0}",
                        ((decimal)item.MaxDiscountOverride).ToString("p" + Math.Max(0, ((decimal)item.MaxDiscountOverride).Scale - 2), LocalizationUtils.Culture))));
                }

                if (item.NetPrice != null && item.MinNetPriceOverride != null && item.NetPrice < item.MinNetPriceOverride)
                {
                    var net_price__v_FieldDefn = MetadataProvider.GetFieldDefn("pricing_rule__v", "net_price_min__v", true);
                    int NetPriceScale = net_price__v_FieldDefn != null ? net_price__v_FieldDefn.Scale : 2;
                    splitRulesMax.Add(new Tuple<string, string, string>(item.DeliveryDate.DateString, "delivery_net_price__v", MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_COMMON_UNDER_MIN,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "Limit (min): {0}",
                        ((decimal)item.MinNetPriceOverride).ToString("n" + NetPriceScale, LocalizationUtils.Culture))));
                }

                if (item.BrandDiscount != null && item.BrandMaxDiscountOverride != null && item.BrandDiscount > item.BrandMaxDiscountOverride)
                {
                    splitRulesMax.Add(new Tuple<string, string, string>(item.DeliveryDate.DateString, "delivery_brand_discount__v", MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_COMMON_OVER_MAX,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "Limit (max): {0}",
                        ((decimal)item.BrandMaxDiscountOverride).ToString("p" + Math.Max(0, ((decimal)item.BrandMaxDiscountOverride).Scale - 2), LocalizationUtils.Culture))));
                }

                if (item.GroupDiscount != null && item.GroupMaxDiscountOverride != null && item.GroupDiscount > item.GroupMaxDiscountOverride)
                {
                    splitRulesMax.Add(new Tuple<string, string, string>(item.DeliveryDate.DateString, "delivery_group_discount__v", MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_COMMON_OVER_MAX,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "Limit (max): {0}",
                        ((decimal)item.GroupMaxDiscountOverride).ToString("p" + Math.Max(0, ((decimal)item.GroupMaxDiscountOverride).Scale - 2), LocalizationUtils.Culture))));
                }
            }
            // Per-date messages start with the date text. Record entries also name the product;
            // display entries do not.
            foreach (var item in splitRulesMax)
            {
                var field = MetadataProvider.GetFieldDefn("order_line__v", item.Item2, true);
                if (field != null)
                {
                    var line = $"{item.Item1} {Product.Product.Name} - {field.Label}: {item.Item3}";
                    if (!RecordErrors.Contains(line))
                    {
                        RecordErrors.Add(line);
                    }

                    if (DisplayErrors.Contains(line))
                    {
                        DisplayErrors.Remove(line);
                    }

                    var display = $"{item.Item1} {field.Label}: {item.Item3}";
                    if (!DisplayErrors.Contains(display))
                    {
                        DisplayErrors.Add(display);
                    }
                }
            }

            //Add errors due to the minimum quantity
            if (this.OrderLine.LineQuantity < this.OrderLine.quantity_from_pack__v)
            {
                // A line cannot hold fewer units than its bundle pack set. For example, a pack
                // quantity of 10 with a line quantity of 6 is an error.
                string quantityError = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_OM_BELOW_PACK_QUANTITY,
                    MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT,
                    "Quantity entered for {0} cannot be less than the Bundle Pack pre-set quantity {1}",
                    Product.Product.name__v,
                    this.OrderLine.quantity_from_pack__v.ToString(LocalizationUtils.Culture));

                if (!RecordErrors.Contains(quantityError))
                {
                    RecordErrors.Add(quantityError);
                }
                if (!DisplayErrors.Contains(quantityError))
                {
                    DisplayErrors.Add(quantityError);
                }
            }

            //Add errors/warnings
            foreach (var error in Errors)
            {
                // Rule messages prefer the suggestion text over the rule name. Cross-product limit
                // rules leave out the product name, and dated rules start with the short date.
                var msgTxt = string.IsNullOrEmpty(error.Item1.suggestion_text__v) ? error.Item1.name__v : error.Item1.suggestion_text__v;
                string line;
                if (error.Item2 != null)
                {
                    if (error.Item1.cross_product_rule__v && error.Item1.RuleType == PricingRuleType.limit_rule__v)
                    {
                        line = string.Format("{0}: {1}", error.Item2.Value.ToString("d", LocalizationUtils.Culture), msgTxt);
                    }
                    else
                    {
                        line = string.Format("{0}: {1} - {2}", error.Item2.Value.ToString("d", LocalizationUtils.Culture), Product.Product.name__v, msgTxt);
                    }
                }
                else
                {
                    if (error.Item1.cross_product_rule__v && error.Item1.RuleType == PricingRuleType.limit_rule__v)
                    {
                        line = msgTxt;
                    }
                    else
                    {
                        line = string.Format("{0} - {1}", Product.Product.name__v, msgTxt);
                    }
                }

                if (!RecordErrors.Contains(line))
                {
                    RecordErrors.Add(line);
                }
                if (DisplayErrors.Contains(line))
                {
                    DisplayErrors.Remove(line);
                }

                // Display text never includes the product name, only the optional date and the
                // message.
                string display = error.Item2 == null ? msgTxt : string.Format("{0}: {1}", error.Item2.Value.ToString("d", LocalizationUtils.Culture), msgTxt);
                if (!DisplayErrors.Contains(display))
                {
                    DisplayErrors.Add(display);
                }
            }

            //Add error when a split isn't defined
            if(MOrder.NewSplitModeEnabled() && !EnableSplit && Parent.DeliveryDates.Count > 0)
            {
                // The split discrepancy error appears only in new split mode, when delivery dates
                // exist and the split is incomplete. IsSplitError mirrors this check.
                string splitError = string.Format(MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_OM_SPLIT_DISCREPANCY_ERROR,
                        MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT,
                        "Not all Delivery Lines correspond to the defined Quantity for {0}"),
                        Product.Product.name__v);

                if (!RecordErrors.Contains(splitError))
                {
                    RecordErrors.Add(splitError);
                }
                if (!DisplayErrors.Contains(splitError))
                {
                    DisplayErrors.Add(splitError);
                }
                IsSplitError = true;
            }
            else
            {
                IsSplitError = false;
            }

            //Add line warnings
            LineInformation.Clear();
            // Error entries come first, one per distinct message.
            foreach (var warning in DisplayErrors)
            {
                if (!LineInformation.Any(x => x.LineInfoType == LineInfoType.Error && x.Message == warning))
                {
                    LineInformation.Add(new LineInfo() { LineInfoType = LineInfoType.Error, Message = warning });
                }
            }

            // Warnings are removed as duplicates by their final text, so the same rule on the same
            // date shows once.
            List<string> warnings = new List<string>();
            foreach (var licence in Warnings)
            {
                if (licence.Item2 != null)
                {
                    string line = string.Format("{0}: {1}", licence.Item2.Value.ToString("d", LocalizationUtils.Culture), string.IsNullOrEmpty(licence.Item1.suggestion_text__v) ? licence.Item1.name__v : licence.Item1.suggestion_text__v);
                    if (!warnings.Contains(line))
                    {
                        warnings.Add(line);
                    }
                }
                else
                {
                    var line = string.IsNullOrEmpty(licence.Item1.suggestion_text__v) ? licence.Item1.name__v : licence.Item1.suggestion_text__v;
                    if (!warnings.Contains(line))
                    {
                        warnings.Add(line);
                    }
                }
            }

            foreach (var warning in warnings)
            {
                LineInformation.Add(new LineInfo() { LineInfoType = LineInfoType.Warning, Message = warning });
            }

            foreach (var suggestion in Suggestions)
            {
                LineInformation.Add(new LineInfo() { LineInfoType = LineInfoType.UpSell, Message = suggestion });
            }

            // The contract entry shows the parent order's contract name, not the line's.
            if (ShowContractIcon)
            {
                LineInformation.Add(new LineInfo() { LineInfoType = LineInfoType.Contract, Message = Parent.OrderContract.name__v });
            }

            foreach (var chainInfo in IMChainRulesDescriptions)
            {
                LineInformation.Add(new LineInfo() { LineInfoType = LineInfoType.KitItem, Message = chainInfo });
            }

            // Kit items also list the name of the kit product they belong to.
            if (Product.IsKitItem)
            {
                LineInformation.Add(new LineInfo() { LineInfoType = LineInfoType.KitItem, Message = (Product as KitItemOrderProduct).Kit.Product.name__v });
            }

            // The icon depends on Warnings and RecordErrors, which have just been rebuilt.
            RaisePropertyChanged("LineIcon");
        }

        /// <summary>
        /// For fixed-UM products with a positive case size, a quantity that is not a multiple of
        /// the case is an error. For example, case 12 with quantity 30 leaves 6. The
        /// zero-when-disabled flag is set here and never cleared by this method.
        /// </summary>
        private void ValidateFixedUM()
        {
            if (Product.Product.fixed_um__v)
            {
                if (Product.Product.quantity_per_case__v != null && Product.Product.quantity_per_case__v.Value > 0)
                {
                    if (Quantity % Product.Product.quantity_per_case__v != 0)
                    {
                        string errorMsg = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_OM_FIXED_UM_ERROR,
                            MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT,
                            "This product may only be ordered in multiples of {0}.",
                            (Product.Product.quantity_per_case__v.Value).ToString(LocalizationUtils.Culture));

                        DisplayErrors.Add(errorMsg);
                        RecordErrors.Add($"{Product.Product.name__v}: {errorMsg}");
                        ShowValueBoxZeroWhenDisabled = true;
                    }
                }
            }
        }

        private bool _showValueBoxZeroWhenDisabled = false;
        public bool ShowValueBoxZeroWhenDisabled
        {
            get => _showValueBoxZeroWhenDisabled;
            set => SetProperty(ref _showValueBoxZeroWhenDisabled, value);
        }
        /// <summary>
        /// Recomputes Remaining, spreads fixed-kit components over the dates, reprices the splits,
        /// republishes the custom fields and, when allowed, recalculates the order.
        /// </summary>
        internal void UpdateSpltInfo()
        {
            if (Parent.IsSplitManualFreeGoodsEnabled)
            {
                Remaining = OrderLine.LineQuantity - SplitQuantity.Sum();
            }
            else
            {
                Remaining = OrderLine.delivery_quantity__v - SplitQuantity.Sum();
            }

            if (Product.IsFixedKit())
            {
                foreach (var kitItemLine in GetKitItemLines())
                {
                    if (OrderLine.LineQuantity > 0)
                    {
                        // The component count is item quantity divided by kit quantity, using
                        // integer division; 12 items over 4 kits gives 3. At kit quantity 0 the
                        // previous count is kept.
                        kitItemLine.Product.DefaultOrderCount = kitItemLine.OrderLine.LineQuantity / OrderLine.LineQuantity;
                    }
                    long freeGoods = kitItemLine.OrderLine.free_goods__v;
                    if (Parent.IsSplitManualFreeGoodsEnabled)
                    {
                        freeGoods = 0;
                    }
                    // Each date gets count times the kit split. Without manual splitting, the
                    // item's free goods go to the first date with a positive kit quantity. For
                    // example, count 3, splits 2, 0, 1 and 2 free goods give 8, 0, 3.
                    for (int i = 0; i < SplitQuantity.Count; i++)
                    {
                        long quantity = SplitQuantity[i];
                        long componentQuantity = (kitItemLine.Product.DefaultOrderCount.GetValueOrDefault() * quantity);
                        if (SplitQuantity[i] > 0)
                        {
                            componentQuantity += freeGoods;
                            freeGoods = 0;
                        }
                        kitItemLine[i] = componentQuantity;
                    }
                }
            }

            CalcSplitPrices();

            Model.CustomFields["nvod_SplitQuantity"] = RawSplitQuantityDescription;
            Model.CustomFields["nvod_SplitFreeGoods"] = RawSplitFreeGoodsDescription;
            Model.CustomFields["nvod_CanManualSplitFree"] = Parent.IsSplitManualFreeGoodsEnabled;
            Model.CustomFields["nvod_DeliveryDiscountInfo"] = SplitDeliveryDiscountDetails;

            // Recalculates only in edit mode or old split mode, and never while delivery dates are
            // being set up or during computed changes. Old split mode recalculates the delivery
            // order instead of the whole order.
            if(IsEditMode() || Parent.InOldSplit)
            {
                if (!Parent.InInitDeliveryDates && !DeliveryChangeFromCalc)
                {
                    if (Parent.InOldSplit)
                    {
                        Parent.RuleEngine.CalculateDeliveryOrder();
                    }
                    else
                    {
                        Parent.RuleEngine.OnCalculateOrder();
                    }
                }
            }

            RaisePropertyChanged("SplitQuantity");
            // "Item[]" is the indexer's change notification, so bindings to this[i] read the
            // values again.
            RaisePropertyChanged("Item[]");
        }

        /// <summary>
        /// Rebuilds the displayed split for a line that is not a bundle pack. Each date takes this
        /// line's own quantity plus any positive quantity that bundle pack lines of the same
        /// product hold on that date. Bundle entries come from the sorted bundle lines.
        /// </summary>
        internal void UpdateSplitQuantityDescriptions()
        {
            SplitQuantity.Clear();
            BundleSplits.Clear();
            var bundleLines = Parent.OrderLines.Where((x) => x.IsBundlePack == true && x.Product.Product.id == Product.Product.id).ToList();
            bundleLines.Sort();

            for (var index = 0; index < Parent.DeliveryDates.Count; index++)
            {
                foreach (var line in bundleLines)
                {
                    if (line[index] > 0)
                    {
                        // The bundle name comes from the parent's bundle whose product id matches
                        // the line's bundle pack name; it is left empty when there is no match.
                        BundleGroup bundleGroup = Parent.Bundles.FirstOrDefault((x) => x.Product.id == line.OrderLine.bundle_pack_name__v);
                        string bundleName = string.Empty;
                        if (bundleGroup != null)
                        {
                            bundleName = bundleGroup.OrderProduct.Product.name__v;
                        }
                        VMBundleSplitDescription description = new()
                        {
                            BundlePackName = bundleName,
                            DeliveryQuantity = line[index],
                            Index = index,
                        };
                        BundleSplits.Add(description);
                    }
                }
            }

            for (var i = 0; i < Parent.DeliveryDates.Count; i++)
            {
                SplitQuantity.Add(GetSplitQuantity(i));
            }
        }

        /// <summary>
        /// For example, an own quantity of 2 with bundle entries of 5 and 3 on the same date gives
        /// 10.
        /// </summary>
        protected virtual long GetSplitQuantity(int index)
        {
            long bundleSum = BundleSplits.Where(x => x.Index == index).Sum(x => x.DeliveryQuantity);
            return this[index] + bundleSum;
        }

        /// <summary>
        /// Bundle pack counterpart of UpdateSpltInfo: it spreads fixed-kit components without free
        /// goods, leaves Remaining alone and never recalculates.
        /// </summary>
        internal void UpdateBundleSplitInfo()
        {
            if (Product.IsFixedKit())
            {
                foreach (var kitItemLine in GetKitItemLines())
                {
                    if (OrderLine.LineQuantity > 0)
                    {
                        kitItemLine.Product.DefaultOrderCount = kitItemLine.OrderLine.LineQuantity / OrderLine.LineQuantity;
                    }
                    for (int i = 0; i < SplitQuantity.Count; i++)
                    {
                        long quantity = SplitQuantity[i];
                        long componentQuantity = (kitItemLine.Product.DefaultOrderCount.GetValueOrDefault() * quantity);
                        kitItemLine[i] = componentQuantity;
                    }
                }
            }

            CalcBundleSplitPrices();

            Model.CustomFields["nvod_SplitQuantity"] = RawSplitQuantityDescription;
            Model.CustomFields["nvod_SplitFreeGoods"] = RawSplitFreeGoodsDescription;
            Model.CustomFields["nvod_CanManualSplitFree"] = Parent.IsSplitManualFreeGoodsEnabled;
            Model.CustomFields["nvod_DeliveryDiscountInfo"] = SplitDeliveryDiscountDetails;
            RaisePropertyChanged("SplitQuantity");
            RaisePropertyChanged("Item[]");
        }

        /// <summary>
        /// Bundle packs carry no free goods: each present date's free goods is set to 0 as a
        /// computed change, and the description is the plain quantity. Both raw lists are then
        /// trimmed or padded to the date count.
        /// </summary>
        internal void CalcBundleSplitPrices()
        {
            foreach (var i in Parent.GetDeliveryDateFreeGoodOrder())
            {
                if (_splitQuantity.ContainsKey(i))
                {
                    var deliveryChangeFromCalc = DeliveryChangeFromCalc;
                    DeliveryChangeFromCalc = true;
                    SplitFreeGoods[i] = 0;
                    DeliveryChangeFromCalc = deliveryChangeFromCalc;
                    SplitQuantityDescription[i] = SplitQuantity[i].ToString();
                }
            }

            while (RawSplitQuantityDescription.Count > Parent.DeliveryDates.Count)
            {
                RawSplitQuantityDescription.RemoveAt(RawSplitQuantityDescription.Count - 1);
            }
            while (RawSplitFreeGoodsDescription.Count > Parent.DeliveryDates.Count)
            {
                RawSplitFreeGoodsDescription.RemoveAt(RawSplitFreeGoodsDescription.Count - 1);
            }

            for (int i = 0; i < Parent.DeliveryDates.Count; i++)
            {
                var quantityText = "0";
                if (SplitQuantityDescription.ContainsKey(i))
                {
                    quantityText = SplitQuantityDescription[i];
                }
                if (RawSplitQuantityDescription.Count > i)
                {
                    RawSplitQuantityDescription[i] = quantityText;
                }
                else
                {
                    RawSplitQuantityDescription.Add(quantityText);
                }

                if (RawSplitFreeGoodsDescription.Count > i)
                {
                    RawSplitFreeGoodsDescription[i] = "0";
                }
                else
                {
                    RawSplitFreeGoodsDescription.Add("0");
                }
            }
        }

        /// <summary>
        /// Takes automatic free goods out of the date quantities in the order the parent gives. For
        /// example, 5 free over splits 3 and 10 gives 3 free with 0 paid, then 2 free with 8 paid.
        /// With manual splitting, nothing is taken out and all quantity is paid.
        /// </summary>
        internal void CalcSplitPrices()
        {
            long free = OrderLine.free_goods__v;
            if (Parent.IsSplitManualFreeGoodsEnabled)
            {
                free = 0;
            }
            Dictionary<int, string> rawSplitQuantityDescs = new Dictionary<int, string>();
            foreach (var i in Parent.GetDeliveryDateFreeGoodOrder())
            {
                if (_splitQuantity.ContainsKey(i) && SplitQuantity.Count > i)
                {
                    // A negative result means this date is fully covered by free goods. The
                    // shortfall carries over to the next date in the free-goods order.
                    long quantity_val = _splitQuantity[i] - free;
                    if (quantity_val < 0)
                    {
                        free = quantity_val * -1;
                        quantity_val = 0;
                    }
                    else
                    {
                        free = 0;
                    }

                    long paid_quantity = 0;
                    if (Parent.IsSplitManualFreeGoodsEnabled)
                    {
                        paid_quantity = SplitQuantity[i];
                    }
                    else
                    {
                        SplitFreeGoods[i] = (int)(_splitQuantity[i] - quantity_val);
                        paid_quantity = SplitQuantity[i] - SplitFreeGoods[i];
                    }

                    if (paid_quantity < 0)
                    {
                        paid_quantity = 0;
                    }

                    // Automatic free goods are shown as "(free) paid", for example "(2) 8".
                    // Otherwise the plain quantity is shown.
                    if (SplitFreeGoods[i] > 0 && !Parent.IsSplitManualFreeGoodsEnabled)
                    {
                        SplitQuantityDescription[i] = $"({SplitFreeGoods[i]}) {quantity_val}";
                        rawSplitQuantityDescs[i] = $"({SplitFreeGoods[i]}) {paid_quantity}";
                    }
                    else
                    {
                        SplitQuantityDescription[i] = _splitQuantity[i].ToString();
                        rawSplitQuantityDescs[i] = SplitQuantity[i].ToString();
                    }

                    SplitPaidQuantity[i] = paid_quantity;
                    // Amounts are based on the paid quantity only. Net uses the total discount and
                    // the currency scale with midpoint rounding away from zero.
                    SplitListAmount[i] = OrderLine.list_price_rule__v * paid_quantity;

                    var discTerms = (1 - OrderLine.total_discount__v);
                    // Rounding the total can differ from rounding per unit. List price 1.05 at 50%
                    // for 3 units gives 1.58 rounded on the total but 0.53 × 3 = 1.59 per unit.
                    if (Parent.RuleEngine.RoundOnTotalPrice)
                    {
                        SpiltNeAmount[i] = Math.Round(SplitListAmount[i] * discTerms, Parent.RuleEngine.CurrencyRoundingScale, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        var linePrice = Math.Round(OrderLine.list_price_rule__v * (discTerms), Parent.RuleEngine.CurrencyRoundingScale, MidpointRounding.AwayFromZero);
                        SpiltNeAmount[i] = linePrice * paid_quantity;
                    }

                    RaisePropertyChanged("SplitQuantityDescription");
                }
            }
            // The raw lists are trimmed to the date count. Every date then gets a text, using "0"
            // when no quantity or free goods were computed for it.
            while (RawSplitQuantityDescription.Count > Parent.DeliveryDates.Count)
            {
                RawSplitQuantityDescription.RemoveAt(RawSplitQuantityDescription.Count - 1);
            }
            while (RawSplitFreeGoodsDescription.Count > Parent.DeliveryDates.Count)
            {
                RawSplitFreeGoodsDescription.RemoveAt(RawSplitFreeGoodsDescription.Count - 1);
            }

            for (int i = 0; i < Parent.DeliveryDates.Count; i++)
            {
                var quantityText = "0";
                if (rawSplitQuantityDescs.ContainsKey(i))
                {
                    quantityText = rawSplitQuantityDescs[i];
                }
                if (RawSplitQuantityDescription.Count > i)
                {
                    RawSplitQuantityDescription[i] = quantityText;
                }
                else
                {
                    RawSplitQuantityDescription.Add(quantityText);
                }

                var freeGoodsText = "0";
                if (SplitFreeGoods.ContainsKey(i))
                {
                    freeGoodsText = SplitFreeGoods[i].ToString();
                }
                if (RawSplitFreeGoodsDescription.Count > i)
                {
                    RawSplitFreeGoodsDescription[i] = freeGoodsText;
                }
                else
                {
                    RawSplitFreeGoodsDescription.Add(freeGoodsText);
                }
            }
        }
        /// <summary>
        /// Records the ids of the currently applied rules, including those of each delivery date,
        /// so the ResetOverride methods can later tell whether the rule set changed.
        /// </summary>
        internal virtual void SaveRuleIds()
        {
            FreeGoodsRuleIds.Clear();
            FreeGoodsRuleIds.UnionWith(FreeGoodsRules.Select(x => x.id));
            DiscountRuleIds.Clear();
            DiscountRuleIds.UnionWith(DiscountRules.Select(x => x.id));
            PaymentRuleIds.Clear();
            PaymentRuleIds.UnionWith(PaymentTerms.Select(x => x.id));

            foreach (var delivery in SplitDeliveryDiscountDetails)
            {
                delivery.SaveRuleIds();
            }
        }

        /// <summary>
        /// True when the current free-goods rules differ from the recorded ids in count or
        /// membership. For example, recorded A, B against current A, C has equal counts but C is
        /// new, so it returns true.
        /// </summary>
        internal virtual bool ResetOverrideFreeGoods()
        {
            if (FreeGoodsRuleIds.Count != FreeGoodsRules.Count)
            {
                return true;
            }
            if (FreeGoodsRules.FirstOrDefault(x => !FreeGoodsRuleIds.Contains(x.id)) != null)
            {
                return true;
            }
            return false;
        }

        internal virtual bool ResetOverrideDiscounts()
        {
            if (DiscountRules.Count != DiscountRuleIds.Count)
            {
                return true;
            }
            if (DiscountRules.FirstOrDefault(x => !DiscountRuleIds.Contains(x.id)) != null)
            {
                return true;
            }
            return false;
        }

        internal virtual bool ResetOverridePayments()
        {
            if (PaymentRuleIds.Count != PaymentTerms.Count)
            {
                return true;
            }
            if (PaymentTerms.FirstOrDefault(x => !PaymentRuleIds.Contains(x.id)) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sorts every applicable limit rule into Errors or Warnings and stores the warning texts
        /// on the model as line, brand and group warnings, joined by "; ". Only warnings add text;
        /// bounding rules only become errors.
        /// </summary>
        private void SetErrorsOrWarnings()
        {
            Errors.Clear();
            Warnings.Clear();

            List<string> lineErrors = new List<string>();
            List<string> brandErrors = new List<string>();
            List<string> groupErrors = new List<string>();

            //Product Errors/Warnings
            AddErrorOrWarning(ProductQtyLimt, lineErrors);
            AddErrorOrWarning(ProductListAmtLimit, lineErrors);
            AddErrorOrWarning(ProductNetAmtLimit, lineErrors);

            //Line Errors/Warnings
            if (DeliveryWarning.Keys.Count > 0)
            {
                // Dated limits go only into Errors or Warnings with their date; they add no text
                // to the stored warnings.
                foreach (var day in DeliveryWarning.Keys.OrderBy(x => x.Date))
                {
                    foreach (var rule in DeliveryWarning[day])
                    {
                        if (rule.limit_bound__v)
                        {
                            Errors.Add(new Tuple<OrderRule, DateTime?>(rule, day));
                        }
                        else
                        {
                            Warnings.Add(new Tuple<OrderRule, DateTime?>(rule, day));
                        }
                    }
                }
            }

            //Cross Product Errors/Warnings
            foreach (var rule in CrossProductLimits)
            {
                // Cross-product rules are filed by what their product represents: brand, group, or
                // the line itself.
                if (rule.Product.IsBrand)
                {
                    AddErrorOrWarning(rule, brandErrors);
                }
                else if (rule.Product.IsGroup)
                {
                    AddErrorOrWarning(rule, groupErrors);
                }
                else
                {
                    AddErrorOrWarning(rule, lineErrors);
                }
            }

            //Brand/Group Errors/Warnings
            if (UseAmountForDiscount() && !OrderLine.DiscardBeforeSave())
            {
                OrderBrand brand = Parent.GetBrand(Product.Brand.id);
                if (brand != null)
                {
                    AddErrorOrWarning(brand.QtyLimit, brandErrors);
                    AddErrorOrWarning(brand.ListAmtLimit, brandErrors);
                    AddErrorOrWarning(brand.NetAmtLimit, brandErrors);
                }

                foreach (var item in Product.GroupIds)
                {
                    OrderGroup group = Parent.GetGroup(item);
                    if (group != null)
                    {
                        AddErrorOrWarning(group.QtyLimit, groupErrors);
                        AddErrorOrWarning(group.ListAmtLimit, groupErrors);
                        AddErrorOrWarning(group.NetAmtLimit, groupErrors);
                    }
                }
            }

            //Bundle Errors/Warnings
            foreach (var conflict in BundlePackConflicts)
            {
                switch (conflict.Item2)
                {
                    case ConflictSource.Brand:
                        brandErrors.Add(conflict.Item1);
                        break;
                    case ConflictSource.Group:
                        groupErrors.Add(conflict.Item1);
                        break;
                    case ConflictSource.Line:
                        lineErrors.Add(conflict.Item1);
                        break;
                    default:
                        continue;
                }

                var rule = new OrderRule() { suggestion_text__v = conflict.Item1 };
                var warning = new Tuple<OrderRule, DateTime?>(rule, null);
                Warnings.Add(warning);
            }

            //Store errors in the line
            OrderLine.line_warning__v = string.Join("; ", lineErrors);
            OrderLine.brand_warning__v = string.Join("; ", brandErrors);
            OrderLine.group_warning__v = string.Join("; ", groupErrors);
        }

        /// <summary>
        /// A null rule adds nothing. The warning text is the suggestion text when present,
        /// otherwise the rule name.
        /// </summary>
        private void AddErrorOrWarning(OrderRule rule, List<string> warningsList)
        {
            if (rule != null)
            {
                if (rule.limit_bound__v)
                {
                    Errors.Add(new Tuple<OrderRule, DateTime?>(rule, null));
                }
                else
                {
                    Warnings.Add(new Tuple<OrderRule, DateTime?>(rule, null));
                    warningsList?.Add(string.IsNullOrEmpty(rule.suggestion_text__v) ? rule.name__v : rule.suggestion_text__v);
                }
            }
        }

        /// <summary>
        /// A plain line is its own parent line; subclasses can return a different line.
        /// </summary>
        internal virtual VMOrderLine GetParentOrderLine()
        {
            return this;
        }

        /// <summary>
        /// Picks the contract line that applies to this line. It prefers one naming a product with
        /// a valid timeframe, then any with a valid timeframe, then the first match. Without an
        /// applicable contract, it stays null. HasInvalidContractTimeframe is not set here.
        /// </summary>
        internal virtual void InitContractLine()
        {
            ContractLine = null;
            if (Parent != null && Parent.OrderContract != MContract.ContractNone)
            {
                MContractLine[] contractLines = Parent.OrderContract.GetChild("contract_lines__vr").Cast<MContractLine>().ToList().Where(x => MContractExtensions.ApplyToOrderLine(x, this)).ToArray();
                if (!contractLines.Any())
                {
                    return;
                }

                // Prefer contract line with a product with a valid contract line timeframe
                MContractLine contractLineProduct = contractLines.FirstOrDefault(x => !string.IsNullOrEmpty(x.product__v) && RepoContract.HasValidContractLineTimeframe(x, Parent.OrderContract, Parent.Order.order_date__v));
                if (contractLineProduct != null)
                {
                    ContractLine = contractLineProduct;
                    return;
                }

                // Check for a contract line with a product family with a valid contract line timeframe
                MContractLine contractLineFamily = contractLines.FirstOrDefault(x => RepoContract.HasValidContractLineTimeframe(x, Parent.OrderContract, Parent.Order.order_date__v));
                if (contractLineFamily != null)
                {
                    ContractLine = contractLineFamily;
                    return;
                }

                // Couldn't find a contract line with a valid timeframe, just grab the first one
                ContractLine = contractLines[0];
            }
        }

        internal override Brush GetBackgroundColor()
        {
            return null;
        }

        /// <summary>
        /// A line still in the catalog and not deleted has its rules cleared, is reset on the
        /// model, re-added to the order and gets its pull-in fields again. Otherwise it is marked
        /// deleted, and its product is recorded as removed unless it is a bundle pack.
        /// </summary>
        internal virtual void SmartEdit()
        {
            if (ValidForSmartEdit() && !IsDeleted)
            {
                ClearRules();
                OrderLine.SmartEdit();
                Parent.OrderLines.Add(this);
                PopulateZvodFields();
            }
            else
            {
                IsDeleted = true;
                if (!IsBundlePack)
                {
                    // Keep track of what products we were not able to add to the cart. 
                    // These will be shown in the Smart Edit Removed dialog box.
                    Parent.SmartEditRemovedProducts.Add(Product.Product);
                }
            }
        }

        /// <summary>
        /// Drops all applied rules and messages. Payment fields go back to their rule values.
        /// </summary>
        internal void ClearRules()
        {
            DiscountRules.Clear();
            FreeGoodsRules.Clear();
            PaymentTerms.Clear();
            Errors.Clear();
            OrderLine.payment_brand__v = OrderLine.payment_brand_rule__v;
            OrderLine.payment_group__v = OrderLine.payment_group_rule__v;
            OrderLine.payment__v = OrderLine.payment_rule__v;
            _showPaymentOptions = false;
            _allowPaymentTextEdit = false;
            Suggestions.Clear();
            Warnings.Clear();
        }

        /// <summary>
        /// Scans the whole catalog without stopping early, so the last catalog entry with this
        /// product decides. A line with a group stays valid only if that group is in the parent's
        /// group products and lists this product.
        /// </summary>
        internal virtual bool ValidForSmartEdit()
        {
            var result = false;
            foreach (OrderProduct product in Parent.OrderCatalog)
            {
                if (product.Product.id == Product.Product.id)
                {
                    if (OrderLine.product_group__v != string.Empty)
                    {
                        var group = Parent.GroupProducts.FirstOrDefault(x => x.Product.id == OrderLine.product_group__v);
                        if (group == null || !group.Children.Contains(OrderLine.product__v))
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A line without a group of its own counts in every product group that has a discount on
        /// the order; otherwise only its own group counts.
        /// </summary>
        internal List<OrderGroup> GetDiscountGroups()
        {
            List<OrderGroup> groups = new List<OrderGroup>();
            if (string.IsNullOrEmpty(OrderLine.product_group__v))
            {
                foreach (string item in Product.GroupIds)
                {
                    OrderGroup group;
                    if (Parent.GroupDiscounts.TryGetValue(item, out group))
                    {
                        groups.Add(group);
                    }
                }
            }
            else
            {
                OrderGroup group;
                if (Parent.GroupDiscounts.TryGetValue(OrderLine.product_group__v, out group))
                {
                    groups.Add(group);
                }
            }

            return groups;
        }

        /// <summary>
        /// Discount membership also needs the line's own group to be empty or equal to that group.
        /// Limit membership needs only the product to belong to the group.
        /// </summary>
        internal bool InDiscountGroup(string groupId)
        {
            return Product.GroupIds.Contains(groupId) && (OrderLine.product_group__v == groupId || OrderLine.product_group__v == string.Empty);
        }

        internal bool InLimitGroup(string groupId)
        {
            return Product.GroupIds.Contains(groupId);
        }

        /// <summary>
        /// Lines that cannot be edited can still be deleted when their product has an empty brand
        /// id.
        /// </summary>
        internal bool CanDelete()
        {
            return CanEdit || Product.Brand.id == string.Empty;
        }

        /// <summary>
        /// Fills the country code from the login user when it is empty, then builds the page
        /// config. The view model is set up from that config only when the config has no errors.
        /// The model is marked unchanged unless a record type change is in progress, and OrderLine
        /// is reset from Model.
        /// </summary>
        internal override void PostInitInstance()
        {
            if (string.IsNullOrEmpty(CountryCode) && MUser.LoginUser != null)
            {
                CountryCode = MUser.LoginUser.country_code__v;
            }
            DescrPageControl = DescribePageBuilder.CreatePageConfig(SObjectName, RecordTypeId, VMState, CountryCode);

            if (DescrPageControl != null && !DescrPageControl.HasConfigurationError())
            {
                DescrPageControl.InitViewModel(this);
            }

            if (Model != null)
            {
                if (Parent == null || !Parent.RecordTypeChangeInProgress)
                {
                    Model.IsChanged_vod = false;
                }
            }
            Initialized = true;
            OrderLine = Model as MOrderLine;
        }

        /// <summary>
        /// Runs only with manual free-goods splitting. A typed change recomputes the split info,
        /// while a computed change only refreshes the free-goods text. Bundle packs always show "0"
        /// for every date.
        /// </summary>
        protected virtual void SplitFreeGoods_MapChanged(Windows.Foundation.Collections.IObservableMap<int, int> sender, Windows.Foundation.Collections.IMapChangedEventArgs<int> @event)
        {
            if (Parent.IsSplitManualFreeGoodsEnabled)
            {
                if (!DeliveryChangeFromCalc)
                {
                    if(IsBundlePack)
                    {
                        UpdateBundleSplitInfo();
                    }
                    else
                    {
                        UpdateSpltInfo();
                    }
                }
                else if(IsBundlePack)
                {
                    for (int i = 0; i < Parent.DeliveryDates.Count; i++)
                    {
                        if (RawSplitFreeGoodsDescription.Count > i)
                        {
                            RawSplitFreeGoodsDescription[i] = "0";
                        }
                        else
                        {
                            RawSplitFreeGoodsDescription.Add("0");
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < Parent.DeliveryDates.Count; i++)
                    {
                        var freeGoodsText = "0";
                        if (SplitFreeGoods.ContainsKey(i))
                        {
                            freeGoodsText = SplitFreeGoods[i].ToString();
                        }
                        if (RawSplitFreeGoodsDescription.Count > i)
                        {
                            RawSplitFreeGoodsDescription[i] = freeGoodsText;
                        }
                        else
                        {
                            RawSplitFreeGoodsDescription.Add(freeGoodsText);
                        }
                    }
                }
            }

            RaisePropertyChanged("SplitFreeGoods");
        }


        /// <summary>
        /// Copies the mapped fields that exist on this line's record type from the source object.
        /// For each reference field with a non-empty value, it also loads the referenced record's
        /// id and name, plus formatted_name__v for accounts. TryAdd keeps any reference already
        /// stored under that relationship name.
        /// </summary>
        private void PopulatePullInFields(SObject sourceObject, Dictionary<string, Field> pullInFieldDictionary)
        {
            if (sourceObject == null)
            {
                return;
            }

            var objectTypeFields = MetadataProvider.GetObjectTypeFields("order_line__v", OrderLine.object_type__v).Select(x => x.Name).ToHashSet();
            var filteredOrderLineFields = pullInFieldDictionary.Where(dictionaryEntry => objectTypeFields.Contains(dictionaryEntry.Key)).ToList();

            foreach ((string orderFieldName, Field sourceOrderField) in filteredOrderLineFields)
            {
                var fieldValue = sourceObject.GetValue(sourceOrderField.Name);

                OrderLine.SetValueForPullInField(orderFieldName, fieldValue);

                if (sourceOrderField.ReferenceTo.IsSomething() && fieldValue != null && fieldValue.ToString().IsSomething() == true)
                {
                    var fieldsToLoad = new HashSet<string> { "id", "name__v" };

                    if (sourceOrderField.ReferenceTo.IsSameAs("account__v") == true)
                    {
                        fieldsToLoad.Add("formatted_name__v");
                    }

                    var referenceObject = DataServiceUtils.GetObjectFromId(sourceOrderField.ReferenceTo, fieldValue.ToString(), fieldsToLoad);
                    var targetOrderField = MetadataProvider.GetObjectField(orderFieldName, "order_line__v", true);
                    OrderLine.References.TryAdd(targetOrderField?.RelationshipOutboundName, referenceObject);
                }
            }
        }
    }
}
