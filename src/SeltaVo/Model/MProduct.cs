/*
 * Models product records and the SampleQuantity entries that fill a sample quantity picklist. Most
 * MProduct properties raise a change notification only when the value actually differs, either by
 * comparing by hand or through the base SetProperty. Two setters also parse their string into
 * derived state: sample_quantity_picklist__v refills the SampleQuantityPicklist list, and
 * cds_state_schedule__v rebuilds a state-to-schedule lookup that GetCdsScheduleByState reads.
 * ProductKey, ToString, ToDetailName and the CompareTo ordering all consult the metadata
 * provider's detail-group setting, and ProductKey stays cached until ProductGroup is replaced.
 * InitInstance runs the base initialization first and then derives eProductType from the product
 * type string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tortenex.CrmDesktop.Common.Features;

using SeltaVo.Repository;

namespace SeltaVo.Model
{
    /// <summary>
    /// One choice in a sample quantity picklist; Label is what the user sees.
    /// </summary>
    public class SampleQuantity
    {
        /// <summary>
        /// Quantity drives the logic and Label is the display text, and the two need not match: the
        /// picklist parser keeps each raw entry text as the label.
        /// </summary>
        public SampleQuantity(int qty, string label)
        {
            Quantity = qty;
            Label = label;
        }

        /// <summary>
        /// Leaves Quantity at 0 and Label null, so ToString returns null until Label is set.
        /// </summary>
        public SampleQuantity()
        {
        }

        public int Quantity { get; set; }
        public string Label { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// Product record. Ordering and keys depend on the product group and on whether detail groups
    /// are enabled.
    /// </summary>
    public class MProduct : SObject, IComparable<MProduct>
    {
        public bool HasDetailGroup;
        /// <summary>
        /// The sentinel instances below are shared statics; the ones with an empty id compare equal
        /// in CompareTo and sort before real products.
        /// </summary>
        public static MProduct ProductNone = new MProduct { id = string.Empty, name__v = Settings.MessageManager.StringNone };

        /// <summary>
        /// Differs from ProductNone only by its empty name, so ToString shows nothing for it. Each
        /// sentinel is a single shared instance, so a property set on one is seen by every user of
        /// it.
        /// </summary>
        public static MProduct ProductEmpty = new MProduct { id = string.Empty, name__v = string.Empty };

        /// <summary>
        /// Unlike the empty-id sentinels, ProductAll, ProductUnassigned and BundleProduct have
        /// non-empty ids and no display order, so CompareTo ranks them among real products, after
        /// any that have a display order, by name.
        /// </summary>
        public static MProduct ProductAll = new MProduct { id = ALL, name__v = Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_ALL, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "All") };

        /// <summary>
        /// Each sentinel label is looked up once, when the static field is initialized, and is then
        /// held as a plain string.
        /// </summary>
        public static MProduct ProductUnassigned = new MProduct { id = UNASSIGNED, name__v = Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_UNASSIGNED, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Unassigned") };

        /// <summary>
        /// DummyProduct has the same empty id as ProductNone and ProductEmpty, so the id alone
        /// cannot tell these three apart; only the names differ.
        /// </summary>
        public static MProduct DummyProduct = new MProduct { id = string.Empty, name__v = Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_CALLREPORT_GENERAL_COMMENT, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CALLREPORT, "General Comment") };

        public static MProduct BundleProduct = new MProduct { id = BUNDLE, name__v = Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_OM_BUNDLE_PACK, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Bundle Packs") };

        /// <summary>
        /// These strings are the ids of ProductAll, ProductUnassigned and BundleProduct. As
        /// constants they are fixed at compile time, so the static fields declared above can use
        /// them.
        /// </summary>
        public const string ALL = "All";
        public const string UNASSIGNED = "Unassigned";
        public const string BUNDLE = "Bundle";

        /// <summary>
        /// The discussion and identifier strings start empty instead of null, _isEnabled starts
        /// true, and the remaining fields start at their type defaults.
        /// </summary>
        string _require_discussion = string.Empty;
        bool _companyProduct;
        bool _controlled;
        string _identifier = string.Empty;
        string _description;
        int? _displayOrder;
        bool _isEnabled = true;
        string _parentProduct;
        string _productType;
        long? _qtyPerCase;
        bool _requireKeyMsg;
        bool _restricted;
        string _restrictedStates;
        bool sampleQuantityBound;
        /// <summary>
        /// Holds the enum's default value until InitInstance sets it. The Is... properties below
        /// read product_type__v directly and do not depend on it.
        /// </summary>
        public EnumProductType eProductType;
        MProduct _productGroup;
        string _manufacturer;
        string _schedule;
        /// <summary>
        /// Created once and never replaced, because the picklist setter clears and refills this
        /// same instance. Until that setter first runs, the list is empty, without even the
        /// placeholder entry.
        /// </summary>
        List<SampleQuantity> _sampleQuantityPicklist = new List<SampleQuantity>();
        string _qtyPicklist;
        bool _noDetails;
        bool _noMetrics;
        /// <summary>
        /// Cache for ProductKey, where null means the key has not been built yet.
        /// </summary>
        string _productKey;
        bool _fixed_um__v = false;
        bool _isSelected = false;
        string _cdsStateSchedule;
        /// <summary>
        /// Stays null until cds_state_schedule__v is first set. GetCdsScheduleByState treats null
        /// the same as an empty lookup.
        /// </summary>
        private Dictionary<string, string> _cdsDictionary;

        public MProduct()
        {
            // Every product, including each static sentinel built through an object initializer,
            // gets the product__v object name here.
            SObjName = "product__v";
        }

        public string require_discussion__v
        {
            get { return _require_discussion; }
            set
            {
                // Setters written this way raise the event only on a real change, so assigning the
                // same value twice raises it at most once.
                if (_require_discussion != value)
                {
                    _require_discussion = value;
                    // The event carries the property name as a literal string, so renaming the
                    // property means updating this string by hand.
                    RaisePropertyChanged("require_discussion__v");
                }
            }
        }

        /// <summary>
        /// Joins the group id and product id in ProductKey, for example "G1_P7".
        /// </summary>
        public static char KeySeparator = '_';

        /// <summary>
        /// Identifier
        /// </summary>
        public string product_identifier__v
        {
            get { return _identifier; }
            set
            {
                if (_identifier != value)
                {
                    _identifier = value;
                    RaisePropertyChanged("product_identifier__v");
                }
            }
        }

        public bool company_product__v
        {
            get { return _companyProduct; }
            set
            {
                if (_companyProduct != value)
                {
                    _companyProduct = value;
                    RaisePropertyChanged("company_product__v");
                }
            }
        }

        public bool controlled_substance__v
        {
            get { return _controlled; }
            set
            {
                if (_controlled != value)
                {
                    _controlled = value;
                    RaisePropertyChanged("controlled_substance__v");
                }
            }
        }

        /// <summary>
        /// Auto-properties like this one raise no change notification when they are set.
        /// </summary>
        public string state_distributor_category__v { get; set; }

        public string description__v
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged("description__v");
                }
            }
        }
        public int? display_order__v
        {
            get { return _displayOrder; }
            set
            {
                // This is a lifted nullable comparison: null to null counts as unchanged and
                // raises nothing, while null to a number raises the event.
                if (_displayOrder != value)
                {
                    _displayOrder = value;
                    RaisePropertyChanged("display_order__v");
                }
            }
        }
        public string parent_product__v
        {
            get { return _parentProduct; }
            set
            {
                if (_parentProduct != value)
                {
                    _parentProduct = value;
                    RaisePropertyChanged("parent_product__v");
                }
            }
        }
        public string product_type__v
        {
            get { return _productType; }
            set
            {
                if (_productType != value)
                {
                    _productType = value;
                    RaisePropertyChanged("product_type__v");
                }
            }
        }
        public long? quantity_per_case__v
        {
            get { return _qtyPerCase; }
            set
            {
                if (_qtyPerCase != value)
                {
                    _qtyPerCase = value;
                    RaisePropertyChanged("quantity_per_case__v");
                }
            }
        }
        public bool require_key_message__v
        {
            get { return _requireKeyMsg; }
            set
            {
                if (_requireKeyMsg != value)
                {
                    _requireKeyMsg = value;
                    RaisePropertyChanged("require_key_message__v");
                }
            }
        }
        public bool restricted__v
        {
            get { return _restricted; }
            set
            {
                if (_restricted != value)
                {
                    _restricted = value;
                    RaisePropertyChanged("restricted__v");
                }
            }
        }
        public string restricted_states__v
        {
            get { return _restrictedStates; }
            set
            {
                if (_restrictedStates != value)
                {
                    _restrictedStates = value;
                    RaisePropertyChanged("restricted_states__v");
                }
            }
        }
        public bool sample_quantity_bound__v
        {
            get { return sampleQuantityBound; }
            set
            {
                if (sampleQuantityBound != value)
                {
                    sampleQuantityBound = value;
                    RaisePropertyChanged("sample_quantity_bound__v");
                }
            }
        }

        /// <summary>
        /// Distributor
        /// </summary>
        public string distributor__v { get; set; }

        /// <summary>
        /// User Aligned
        /// </summary>
        public bool user_aligned__v { get; set; }

        public string no_promo_items__v { get; set; }

        public bool pricing_bound__v { get; set; }
        public string sort_code__v { get; set; }
        public string sample_u_m__v { get; set; }
        public decimal? product_value__v { get; set; }
        public bool inventory_monitoring__v { get; set; }
        public bool bundle_pack__v { get; set; }

        public bool fixed_um__v
        {
            get => _fixed_um__v;
            set
            {
                if (_fixed_um__v != value)
                {
                    _fixed_um__v = value;
                    RaisePropertyChanged("fixed_um__v");
                }
            }
        }

        public MProduct ProductGroup
        {
            get => _productGroup;
            set
            {
                // Unlike most setters in this class, this one raises no change notification.
                if (_productGroup != value)
                {
                    _productGroup = value;
                    // The cached key includes the group id, so changing the group clears it and
                    // the next read rebuilds it.
                    _productKey = null;
                }
            }
        }

        /// <summary>
        /// Manufacturer
        /// </summary>
        public string manufacturer__v
        {
            get { return _manufacturer; }
            set
            {
                if (_manufacturer != value)
                {
                    _manufacturer = value;
                    RaisePropertyChanged("manufacturer__v");
                }
            }
        }

        /// <summary>
        /// Schedule
        /// </summary>
        public string schedule__v
        {
            get { return _schedule; }
            set
            {
                if (_schedule != value)
                {
                    _schedule = value;
                    RaisePropertyChanged("schedule__v");
                }
            }
        }

        /// <summary>
        /// Sample Quantity Picklist
        /// </summary>
        public string sample_quantity_picklist__v
        {
            get { return _qtyPicklist; }
            set
            {
                // The list is rebuilt on every set. Entry 0 is always the " -- " placeholder with
                // quantity 0.
                _qtyPicklist = value;
                // Clearing in place, rather than allocating a new list, means any caller holding
                // SampleQuantityPicklist sees the updated entries.
                _sampleQuantityPicklist.Clear();
                _sampleQuantityPicklist.Add(new SampleQuantity(0, " -- "));
                if (string.IsNullOrEmpty(value))
                {
                    // With no configured values, the default choices are 1 to 20.
                    for (var i = 1; i <= 20; ++i)
                        _sampleQuantityPicklist.Add(new SampleQuantity(i, i.ToString()));
                }
                else
                {
                    // Entries are not trimmed before parsing, but int.TryParse accepts surrounding
                    // whitespace, so " 5" gives quantity 5 with the label " 5". Duplicates are
                    // kept, so "5,5" adds two entries of 5.
                    var quantities = value.Split(',');
                    foreach (var quantity in quantities)
                    {
                        int iq;
                        // Entries that are not numbers, and entries that are zero or negative, are
                        // dropped. For example "5,x,0,10" gives --, 5, 10, and each label keeps
                        // its original text.
                        if (!int.TryParse(quantity, out iq))
                        {
                            // TryParse already yields 0 on failure. The explicit 0 makes sure the
                            // iq > 0 test below drops the entry.
                            iq = 0;
                        }

                        if (iq > 0)
                        {
                            _sampleQuantityPicklist.Add(new SampleQuantity(iq, quantity));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No Details
        /// </summary>
        public bool no_details__v
        {
            get { return _noDetails; }
            set
            {
                if (_noDetails != value)
                {
                    _noDetails = value;
                    RaisePropertyChanged("no_details__v");
                }
            }
        }
        /// <summary>
        /// No Metrics
        /// </summary>
        public bool no_metrics__v
        {
            get { return _noMetrics; }
            set
            {
                if (_noMetrics != value)
                {
                    _noMetrics = value;
                    RaisePropertyChanged("no_metrics__v");
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, and raises no notification when the picklist setter
        /// refills it.
        /// </summary>
        public List<SampleQuantity> SampleQuantityPicklist
        {
            get { return _sampleQuantityPicklist; }
        }

        /// <summary>
        /// The cached key is rebuilt only when ProductGroup is replaced or null is assigned to it.
        /// It is not rebuilt when id or the detail-group setting changes.
        /// </summary>
        public string ProductKey
        {
            get
            {
                // Built lazily. A value set directly is kept until ProductGroup changes.
                if (_productKey == null)
                    _productKey = ToProductKey(id, ProductGroup?.id);
                return _productKey;
            }

            // Raises no notification. Assigning null makes the next read rebuild the key from id
            // and group.
            set { _productKey = value; }
        }

        /// <summary>
        /// Null when there is no group. Unlike ProductKey, it ignores the detail-group setting.
        /// </summary>
        public string ProductGroupId => ProductGroup?.id;

        /// <summary>
        /// For example, name "Aspirin" in group "Pain" shows "Aspirin | Pain" with detail groups
        /// enabled and "Aspirin" with them disabled.
        /// </summary>
        public override string ToString()
        {
            // The group suffix appears only when the product has a group and detail groups are
            // enabled.
            if (ProductGroup == null || !MetadataProvider.IsDetailGroupEnabled())
            {
                return name__v;
            }
            return name__v + " | " + ProductGroup.name__v;
        }

        /// <summary>
        /// Same rule as ToString, but the group goes in parentheses with no space before them, for
        /// example "Aspirin(Pain)".
        /// </summary>
        public string ToDetailName()
        {
            if (ProductGroup == null || !MetadataProvider.IsDetailGroupEnabled())
            {
                return name__v;
            }
            return name__v + "(" + ProductGroup.name__v + ")";
        }

        public string BRCName
        {
            get
            {
                if (product_type__v == "brc__v")
                {
                    // The BRC label from the metadata provider is appended directly, and no
                    // separator is added here.
                    return name__v + MetadataProvider.GetLabelBrc();
                }
                else
                {
                    return name__v;
                }
            }
        }

        public bool IsAltSample
        {
            get
            {
                // Like the other type checks, this is an exact, case-sensitive match on
                // product_type__v, so it already works before InitInstance has set eProductType.
                if (product_type__v == "alternative_sample__v")
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsSample
        {
            get
            {
                return product_type__v == "sample__v";
            }
        }

        public bool IsPromoOrOther
        {
            get
            {
                // Any type other than these four counts as promotional or other. An empty type is
                // neither.
                var notPromo = new List<string> { "sample__v", "brc__v", "alternative_sample__v", "high_value_promotional__v" };
                // For example, "promotional__v" and "detail__v" both give true, while
                // "high_value_promotional__v" and null give false. The exclusion list is built
                // anew on every read.
                return !string.IsNullOrEmpty(product_type__v) && !notPromo.Contains(product_type__v);
            }
        }

        public string FormattedName
        {
            get
            {
                // Unlike ToString, this adds the group name even when detail groups are disabled.
                if (ProductGroup != null)
                {
                    return string.Format("{0} | {1}", name__v, ProductGroup.name__v);
                }
                return name__v;
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }

        public string cds_state_schedule__v
        {
            get => _cdsStateSchedule;
            set
            {
                // The lookup dictionary is rebuilt even when the value did not change.
                SetProperty(ref _cdsStateSchedule, value);

                // A fresh dictionary replaces the old one on every set, so no old schedule
                // survives a new value. If the new value fails IsSomething, the lookup stays
                // empty.
                _cdsDictionary = new Dictionary<string, string>();
                if(_cdsStateSchedule.IsSomething())
                {
                    // The format is "state:schedule" pairs separated by ';', with state keys
                    // matched case-insensitively. For example "CA:II; ny:III" gives ca→II and
                    // ny→III. Malformed pairs are skipped, and a later duplicate state overwrites
                    // an earlier one.
                    string[] states = _cdsStateSchedule.Split(';');
                    foreach (var state in states)
                    {
                        // TrimEntries trims both parts, which is why a space after ';' does no
                        // harm. "CA:" still has two parts and stores an empty schedule for ca,
                        // while "CA:II:x" has three parts and is skipped.
                        string[] components = state.Split(':', StringSplitOptions.TrimEntries);
                        if(components.Length == 2 && components[0].IsSomething())
                        {
                            var stateKey = components[0];
                            var schedule = components[1];
                            // ToLower uses the current culture, and GetCdsScheduleByState lowers
                            // its argument the same way, so lookups match.
                            _cdsDictionary[stateKey.ToLower()] = schedule;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the state is not listed or no schedule has been set. The
        /// state must not be null.
        /// </summary>
        public string GetCdsScheduleByState(string state)
        {
            // Because this check comes first, a null state returns an empty string without error
            // while no schedule is loaded. A null state fails only once the dictionary holds
            // entries.
            if(_cdsDictionary == null || _cdsDictionary.Count == 0)
            {
                return string.Empty;
            }

            if(_cdsDictionary.TryGetValue(state.ToLower(), out var schedule))
            {
                return schedule;
            }

            return string.Empty;
        }

        public static string ToProductKey(string productId, string productGroupId)
        {
            // With no group, or with detail groups disabled, the key is just the product id.
            if (string.IsNullOrEmpty(productGroupId) || !GetMetadataProvider().IsDetailGroupEnabled())
                return productId;
            return string.Concat(productGroupId, KeySeparator, productId);
        }

        /// <summary>
        /// Both overrides return false without consulting the base rules, so these checks never
        /// allow deleting or editing a product.
        /// </summary>
        public override bool IsDeleteable()
        {
            return false;
        }

        public override bool IsEditable()
        {
            return false;
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        /// <summary>
        /// The copy shares everything shallowly except ProductGroup, which is replaced by a new
        /// stub that holds only the id and name.
        /// </summary>
        public override void DeepCopy(ref SObject clone)
        {
            // The clone passed in is replaced whatever it is, so this allocation is overwritten by
            // MemberwiseClone.
            if (clone == null)
                clone = new MProduct();

            // MemberwiseClone copies every field, so the clone shares the picklist list and the
            // CDS dictionary with this product, and refilling the picklist on either one changes
            // both.
            clone = MemberwiseClone() as MProduct;

            if (ProductGroup != null)
            {
                // The stub has no display order or group of its own, so CompareTo on the clone's
                // group works only from its id and name.
                var productGroup = new MProduct
                {
                    id = ProductGroup.id,
                    name__v = ProductGroup.name__v
                };

                ((MProduct)clone).ProductGroup = productGroup;
            }

            // The base copy runs last, after the group stub is in place, and it receives the clone
            // by reference.
            base.DeepCopy(ref clone);
        }

        /// <summary>
        /// Null sorts after everything. Empty ids sort first. Products with a display order sort
        /// before those without. Ties fall back to group, then name.
        /// </summary>
        public int CompareTo(MProduct other)
        {
            // If other is null the result is -1, so this product sorts before null. If this id is
            // empty, the result is 0 when other's id is also empty and -1 otherwise. If this id is
            // set and other's is empty, control falls through to the final 1.
            if (other == null)
                return -1;
            if (string.IsNullOrEmpty(id))
            {
                if (string.IsNullOrEmpty(other.id))
                    return 0;
                return -1;
            }
            if (!string.IsNullOrEmpty(other.id))
            {
                // Display orders 2 and 5 give a negative result. An order of 3 against null gives
                // -1, so the ordered product comes first. Equal orders, or both null, go on to
                // compareByName.
                if (_displayOrder != null)
                {
                    if (other.display_order__v == null)
                        return -1;
                    var result = display_order__v.Value.CompareTo(other.display_order__v.Value);
                    if (result == 0)
                        return compareByName(other);
                    else
                        return result;
                }
                else
                {
                    if (other.display_order__v != null)
                        return 1;
                    return compareByName(other);
                }
            }
            return 1;
        }

        /// <summary>
        /// With detail groups enabled, ungrouped products sort before grouped ones, and grouped
        /// ones are ordered by group first. The name must not be null.
        /// </summary>
        public static int compareByName(MProduct me, MProduct other)
        {
            // This static copy follows the same rules as the private instance overload below, but
            // reads the setting through GetMetadataProvider().
            if (GetMetadataProvider().IsDetailGroupEnabled())
            {
                if (me.ProductGroup == null)
                {
                    if (other.ProductGroup != null)
                        return -1;
                    // string.CompareTo is culture-sensitive. A null name on me throws, while a
                    // null name on other makes other sort first.
                    return (me.name__v.CompareTo(other.name__v));
                }
                if (other.ProductGroup == null)
                    return 1;
                // Groups are compared with the full CompareTo, so a group's own display order
                // decides first and its name second.
                var result = me.ProductGroup.CompareTo(other.ProductGroup);
                if (result == 0)
                    return (me.name__v.CompareTo(other.name__v));
                else
                    return result;
            }
            return (me.name__v.CompareTo(other.name__v));

        }

        /// <summary>
        /// CompareTo calls this on ties. With detail groups disabled, groups are ignored and only
        /// the names decide.
        /// </summary>
        private int compareByName(MProduct other)
        {
            if (MetadataProvider.IsDetailGroupEnabled())
            {
                if (ProductGroup == null)
                {
                    if (other.ProductGroup != null)
                        return -1;
                    return (name__v.CompareTo(other.name__v));
                }
                if (other.ProductGroup == null)
                    return 1;
                var result = ProductGroup.CompareTo(other.ProductGroup);
                if (result == 0)
                    return (name__v.CompareTo(other.name__v));
                else
                    return result;
            }
            return (name__v.CompareTo(other.name__v));

        }

        public MProduct GetParentProduct()
        {
            SObject parent;
            // The parent is resolved once and cached in References, including a null result.
            if (!References.TryGetValue("parent_product__vr", out parent))
            {
                // The call-report repository is asked only on the first call. Later calls return
                // the cached entry even if parent_product__v has changed since.
                var prod = RepoCallReports.GetCallProduct(parent_product__v);
                References["parent_product__vr"] = prod;
                return prod;
            }
            // A stored null, or a cached entry that is not an MProduct, comes back as null.
            return parent as MProduct;
        }

        public override void Cleanup()
        {
            // Base cleanup runs first, and then the group held by this product is cleaned up too.
            base.Cleanup();
            if (ProductGroup != null)
            {
                ProductGroup.Cleanup();
            }
        }

        /// <summary>
        /// The sort code is compared ordinally-culturally with string.Compare, and ties fall back
        /// to the name.
        /// </summary>
        public static int CompareOrderProduct(MProduct a, MProduct b)
        {
            // Products without a sort code go after those that have one
            if (string.IsNullOrWhiteSpace(a.sort_code__v) && !string.IsNullOrWhiteSpace(b.sort_code__v))
                return 1;
            if (!string.IsNullOrWhiteSpace(a.sort_code__v) && string.IsNullOrWhiteSpace(b.sort_code__v))
                return -1;

            // At this point both codes are non-blank or both are blank. Two blank codes that
            // differ, such as null and "", are still ordered by string.Compare, with null first,
            // and reach the name check only when equal. "A1" against "B2" gives a negative result
            // with no name check.
            var result = string.Compare(a.sort_code__v, b.sort_code__v);
            if (result == 0) result = a.name__v.CompareTo(b.name__v);
            return result;
        }

        public override void InitInstance(Dictionary<string, object> args)
        {
            // Convert the Product Type Enum
            base.InitInstance(args);

            // Any unknown or null type maps to None. Keep this mapping in step with the product
            // type values used elsewhere in this class.
            switch (product_type__v)
            {
                // The switch reads product_type__v after base.InitInstance has run, so it sees
                // whatever type that call leaves. Matching is exact and case-sensitive, so
                // "Sample__v" maps to None.
                case "brc__v":
                    eProductType = EnumProductType.BRC;
                    break;
                case "detail__v":
                    eProductType = EnumProductType.Detail;
                    break;
                case "detail_group__v":
                    eProductType = EnumProductType.Detail_Group;
                    break;
                case "detail_topic__v":
                    eProductType = EnumProductType.Detail_Topic;
                    break;
                case "order__v":
                    eProductType = EnumProductType.Order;
                    break;
                case "kit_item__v":
                    eProductType = EnumProductType.Kit_Item;
                    break;
                case "product_group__v":
                    eProductType = EnumProductType.Product_Group;
                    break;
                case "promotional__v":
                    eProductType = EnumProductType.Promotional;
                    break;
                case "reprint__v":
                    eProductType = EnumProductType.Reprint;
                    break;
                case "sample__v":
                    eProductType = EnumProductType.Sample;
                    break;
                case "alternative_sample__v":
                    eProductType = EnumProductType.Alt_Sample;
                    break;
                case "high_value_promotional__v":
                    eProductType = EnumProductType.HVPromotional;
                    break;
                case "inventory_monitoring__v":
                    eProductType = EnumProductType.Inventory_Monitoring;
                    break;
                default:
                    eProductType = EnumProductType.None;
                    break;
            }
        }
    }
}
