/*
 * Two types work together when an order is split into deliveries. DeliveryDate is the observable
 * model of one delivery: its date, its address or wholesaler, its account partners, its
 * quantities, its prices and its discount results. It builds display text from these on every
 * read, so each source setter raises change notifications for all the derived text properties.
 * DeliverySplitLine is a related-list editor over a VMOrder's order lines that leaves out bundle
 * packs. It builds its first-column row template and its action icons as XAML XElement trees and
 * loads them with XamlReader. buildFullRelatedList builds the panel and list, binds the items and
 * only then prepares the shared edit page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Field = Metadata.SeltaVo.Metadata.VaultObject.Field;

namespace SeltaVo.View.OrderManagement
{
    /// <summary>
    /// A delivery with no date compares greater than a dated one, so an ascending sort puts undated
    /// deliveries last; the text members below are computed on each read from the private fields.
    /// </summary>
    public class DeliveryDate : TortenexObservableObject, IComparable<DeliveryDate>
    {
        /// <summary>
        /// Resolved from the service locator once per instance when the object is constructed; only
        /// GetFieldLabel reads it, to fetch order-line field labels.
        /// </summary>
        readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
            CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        private DateTime? _date;

        internal bool Locked;

        public DateTime? Date
        {
            get
            {
                return _date;
            }
            set
            {
                // The equality check means that assigning the same date raises nothing; a real
                // change raises Date and then every derived label property, because LabelText,
                // DateText, DateString and the others are recomputed from _date on read.
                if (_date != value)
                {
                    _date = value;
                    RaisePropertyChanged("Date");
                    RaiseLabelChangedProperties();
                }
            }
        }

        /// <summary>
        /// An error outranks a warning: with both ErrorDate and WarningDate non-empty the state is
        /// Error, and with only WarningDate set it is Warning; the two string setters raise
        /// DateState because it is never stored.
        /// </summary>
        public DateState DateState
        {
            get
            {
                if (!String.IsNullOrEmpty(ErrorDate))
                {
                    return DateState.Error;
                }
                if (!String.IsNullOrEmpty(WarningDate))
                {
                    return DateState.Warning;
                }
                return DateState.Normal;
            }
        }

        public string DeliveryOrderId { get; set; }

        public string DateString
        {
            get
            {
                if (!_date.HasValue) return String.Empty;
                // Uses the same "d" short-date pattern and culture as GetDateFormatString, so
                // DateString matches DateText and only lacks the bundle placeholder.
                return _date.Value.ToString("d", SeltaVo.Localization.LocalizationUtils.Culture);
            }
        }

        private MAddress _address;

        public MAddress Address
        {
            get
            {
                return _address;
            }
            set
            {
                if (_address != value)
                {
                    _address = value;
                    RaisePropertyChanged("Address");
                    RaiseLabelChangedProperties();
                }
            }
        }

        private MAccount _wholesaler;

        public MAccount WholeSaler
        {
            get
            {
                return _wholesaler;
            }
            set
            {
                if (_wholesaler != value)
                {
                    _wholesaler = value;
                    RaisePropertyChanged("WholeSaler");
                    RaiseLabelChangedProperties();
                }
            }
        }

        private MAccountPartner _payer;

        public MAccountPartner Payer
        {
            get
            {
                return _payer;
            }
            set
            {
                if (_payer != value)
                {
                    // AccountNone is stored as null, so the field holds either a real partner or
                    // null; the comparison runs before this mapping, so assigning AccountNone
                    // while the field is already null still raises the notifications.
                    if (value == MAccountPartner.AccountNone)
                    {
                        _payer = null;
                    }
                    else
                    {
                        _payer = value;
                    }
                    RaisePropertyChanged("Payer");
                    RaiseLabelChangedProperties();
                }
            }
        }

        private MAccountPartner _partnerWholesaler;

        public MAccountPartner PartnerWholesaler
        {
            get
            {
                return _partnerWholesaler;
            }
            set
            {
                if (_partnerWholesaler != value)
                {
                    // Same sentinel-to-null mapping as Payer, which lets GetSecondaryString skip
                    // an empty partner with a plain null check.
                    if (value == MAccountPartner.AccountNone)
                    {
                        _partnerWholesaler = null;
                    }
                    else
                    {
                        _partnerWholesaler = value;
                    }
                    RaisePropertyChanged("PartnerWholesaler");
                    RaiseLabelChangedProperties();
                }
            }
        }

        private MAccountPartner _partnerAddress;

        public MAccountPartner PartnerAddress
        {
            get
            {
                return _partnerAddress;
            }
            set
            {
                if (_partnerAddress != value)
                {
                    if (value == MAccountPartner.AccountNone)
                    {
                        _partnerAddress = null;
                    }
                    else
                    {
                        _partnerAddress = value;
                    }
                    RaisePropertyChanged("PartnerAddress");
                    RaiseLabelChangedProperties();
                }
            }
        }

        /// <summary>
        /// Reading LabelText or BundleFormat runs GetFullLabelText, which also refreshes
        /// _linesCount as a side effect; ShowAddLineButton and AddLineButtonLabel only reflect the
        /// label computed most recently.
        /// </summary>
        public string LabelText
        {
            get { return GetFullLabelText(false); }
        }

        /// <summary>
        /// The bundle variant appends " {0}" after the date, which leaves a placeholder for a later
        /// string.Format call to fill.
        /// </summary>
        public string BundleFormat
        {
            get { return GetFullLabelText(true); }
        }

        public string DateText
        {
            get { return GetDateFormatString(false); }
        }

        public string BundleDateText
        {
            get { return GetDateFormatString(true); }
        }

        /// <summary>
        /// Only the text is wanted here, so the line count from GetSecondaryString is thrown away.
        /// </summary>
        public string SecondaryText
        {
            get
            {
                int totalLines;
                return GetSecondaryString(out totalLines);
            }
        }

        private string _error;

        /// <summary>
        /// Also raises DateState, because that property is derived from this value and WarningDate.
        /// </summary>
        public string ErrorDate
        {
            get
            {
                return _error;
            }
            set
            {
                if (_error != value)
                {
                    _error = value;
                    RaisePropertyChanged("ErrorDate");
                    RaisePropertyChanged("DateState");
                }
            }
        }

        private string _warning;

        public string WarningDate
        {
            get
            {
                return _warning;
            }
            set
            {
                if (_warning != value)
                {
                    _warning = value;
                    RaisePropertyChanged("WarningDate");
                    RaisePropertyChanged("DateState");
                }
            }
        }

        public ObservableCollection<string> WarningMessages { get; } = new();
        public ObservableCollection<string> ErrorMessages { get; } = new();

        private string _errorAddr;

        public string ErrorAddress
        {
            get
            {
                return _errorAddr;
            }
            set
            {
                if (_errorAddr != value)
                {
                    _errorAddr = value;
                    RaisePropertyChanged("ErrorAddress");
                }
            }
        }

        private string _labelIndex;

        public string LabelIndex
        {
            get
            {
                return _labelIndex;
            }
            set
            {
                if (_labelIndex != value)
                {
                    _labelIndex = value;
                    RaisePropertyChanged("LabelIndex");
                }
            }
        }

        private long _deliveryQuantity;

        public long DeliveryQuantity
        {
            get
            {
                return _deliveryQuantity;
            }
            set
            {
                if (_deliveryQuantity != value)
                {
                    _deliveryQuantity = value;
                    RaisePropertyChanged("DeliveryQuantity");
                }
            }
        }

        private long _deliveryFreeGoods;

        public long DeliveryFreeGoods
        {
            get
            {
                return _deliveryFreeGoods;
            }
            set
            {
                if (_deliveryFreeGoods != value)
                {
                    _deliveryFreeGoods = value;
                    RaisePropertyChanged("DeliveryFreeGoods");
                }
            }
        }

        private decimal _deliveryListPrice;

        public decimal DeliveryListPrice
        {
            get
            {
                return _deliveryListPrice;
            }
            set
            {
                if (_deliveryListPrice != value)
                {
                    _deliveryListPrice = value;
                    RaisePropertyChanged("DeliveryListPrice");
                }
            }
        }

        private decimal _deliveryNetPrice;

        public decimal DeliveryNetPrice
        {
            get
            {
                return _deliveryNetPrice;
            }
            set
            {
                if (_deliveryNetPrice != value)
                {
                    _deliveryNetPrice = value;
                    RaisePropertyChanged("DeliveryNetPrice");
                }
            }
        }

        /// <summary>
        /// Traced example: with a date set, partner split off, and both wholesaler and address set,
        /// the date line gives 1, the secondary text "wholesaler\naddress" adds 2, and the result
        /// is 3 lines, so AddLineButtonLabel becomes "+1". With no date and bundleFormatName false,
        /// the date text is empty, the count stays 0, and the label starts with a newline.
        /// </summary>
        public String GetFullLabelText(bool bundleFormatName)
        {
            _linesCount = 0; // compute number of lines

            String label = String.Empty;

            //first line - date on first line
            label = GetDateFormatString(bundleFormatName);
            if (!String.IsNullOrEmpty(label))
                _linesCount = 1;

            // get secondary text and lines
            int secondlyLines = 0;
            // The out count is only added when the secondary text is non-empty, because
            // GetSecondaryString reports 1 even when it returns an empty string.
            String labelSecondary = GetSecondaryString(out secondlyLines);
            if (!String.IsNullOrEmpty(labelSecondary))
            {
                label += Environment.NewLine;
                label += labelSecondary;
                _linesCount += secondlyLines;
            }

            return label;
        }

        private String GetDateFormatString(bool bundleFormatName)
        {
            String dateText = String.Empty;
            if (Date != null)
            {
                dateText = Date.Value.ToString("d", SeltaVo.Localization.LocalizationUtils.Culture);
            }

            // The placeholder is appended even without a date, so the bundle label is never empty
            // and always counts its first line.
            if (bundleFormatName)
                dateText += " {0}";

            return dateText;
        }

        /// <summary>
        /// The lines come from the account partners when MOrder.UsingAccountPartnerForSplit() is
        /// true, and from the wholesaler and address otherwise. Each part skips both null and its
        /// sentinel; the null check is needed because the partner setters store null in place of
        /// AccountNone, while the wholesaler and address setters store whatever they receive.
        /// totalLines starts at 1, and every part after the first adds a newline and 1 more.
        /// </summary>
        private String GetSecondaryString(out int totalLines)
        {
            String description = String.Empty;
            totalLines = 1;

            if (MOrder.UsingAccountPartnerForSplit())
            {
                if (_partnerWholesaler != MAccountPartner.AccountNone && _partnerWholesaler != null)
                {
                    if (description.Length > 0)
                    {
                        description += Environment.NewLine;
                        totalLines += 1;
                    }
                    description += _partnerWholesaler.name__v;
                }
                if (_partnerAddress != MAccountPartner.AccountNone && _partnerAddress != null)
                {
                    if (description.Length > 0)
                    {
                        description += Environment.NewLine;
                        totalLines += 1;
                    }
                    description += _partnerAddress.name__v;
                }

                if (_payer != MAccountPartner.AccountNone && _payer != null)
                {
                    if (description.Length > 0)
                    {
                        description += Environment.NewLine;
                        totalLines += 1;
                    }
                    description += _payer.name__v;
                }
            }
            else
            {
                if (_wholesaler != MAccount.AccountNone && _wholesaler != null)
                {
                    if (description.Length > 0)
                    {
                        description += Environment.NewLine;
                        totalLines += 1;
                    }
                    description += _wholesaler.name__v;
                }
                if (_address != MAddress.AddressNone && _address != null)
                {
                    if (description.Length > 0)
                    {
                        description += Environment.NewLine;
                        totalLines += 1;
                    }
                    // The address contributes its full text including the country, while the
                    // account and partner parts contribute only their name__v.
                    description += _address.getFullAddressWithCountry();
                }
            }
            return description;
        }

        private int _linesCount;

        /// <summary>
        /// The button appears only when the label has more than two lines; for example, 4 lines
        /// shows it with the text "+2".
        /// </summary>
        public bool ShowAddLineButton
        {
            get
            {
                return _linesCount > 2;
            }
        }

        public string AddLineButtonLabel
        {
            get
            {
                if (_linesCount > 2)
                {
                    return string.Format("+{0}", _linesCount - 2);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Each label property asks the metadata provider for the order_line__v field label on
        /// every read; nothing is cached here.
        /// </summary>
        public string DeliveryQuantityLabel
        {
            get { return GetFieldLabel("delivery_discounted_quantity__v"); }
        }

        public string ProductDiscountLabel
        {
            get { return GetFieldLabel("delivery_line_discount__v"); }
        }

        public string ProductDiscountRuleLabel
        {
            get { return GetFieldLabel("delivery_line_discount_rule__v"); }
        }

        public string BrandDiscountLabel
        {
            get { return GetFieldLabel("delivery_brand_discount__v"); }
        }

        public string BrandDiscountRuleLabel
        {
            get { return GetFieldLabel("delivery_brand_discount_rule__v"); }
        }

        public string GroupDiscountLabel
        {
            get { return GetFieldLabel("delivery_group_discount__v"); }
        }

        public string GroupDiscountRuleLabel
        {
            get { return GetFieldLabel("delivery_group_discount_rule__v"); }
        }

        public string TotalDiscountLabel
        {
            get { return GetFieldLabel("total_delivery_discount__v"); }
        }

        public string NetPriceLabel
        {
            get { return GetFieldLabel("delivery_net_price__v"); }
        }

        public string ListAmountLabel
        {
            get { return GetFieldLabel("delivery_list_amount__v"); }
        }

        public string NetAmountLabel
        {
            get { return GetFieldLabel("delivery_net_amount__v"); }
        }

        public string DiscountValueLabel
        {
            get { return GetFieldLabel("delivery_discount_value__v"); }
        }

        public string DeliveryPricingRulesLabel
        {
            get { return GetFieldLabel("delivery_pricing_rules__v"); }
        }

        private string GetFieldLabel(string fieldName)
        {
            return _metadataProvider.GetObjectFieldLabel(fieldName, "order_line__v", "");
        }


        /// <summary>
        /// Raises notifications for the price and discount amount properties without changing any
        /// value, so bindings read them again, for instance after a currency change.
        /// </summary>
        public void RaiseCurrencyChanged()
        {
            RaisePropertyChanged("DeliveryListPrice");
            RaisePropertyChanged("DeliveryNetPrice");
            RaisePropertyChanged("DeliveryDiscountListAmount");
            RaisePropertyChanged("DeliveryDiscountNetAmount");
            RaisePropertyChanged("DeliveryDiscountValue");
            RaisePropertyChanged("DeliveryDiscountCombinedNetAmount");
        }

        /// <summary>
        /// A delivery without a date returns 1 before other is examined; when both dates are
        /// present, the plain DateTime comparison decides, so the earlier delivery sorts first.
        /// </summary>
        public int CompareTo(DeliveryDate other)
        {
            if (!Date.HasValue)
                return 1;
            else if (!other.Date.HasValue)
                return -1;
            else
                return Date.Value.CompareTo(other.Date.Value);
        }

        /// <summary>
        /// Notifies every field-label property, so bindings fetch the labels from metadata again.
        /// </summary>
        private void RaiseDeliveryDateLabelChanged()
        {
            RaisePropertyChanged("DeliveryQuantityLabel");
            RaisePropertyChanged("ProductDiscountLabel");
            RaisePropertyChanged("ProductDiscountRuleLabel");
            RaisePropertyChanged("BrandDiscountLabel");
            RaisePropertyChanged("BrandDiscountRuleLabel");
            RaisePropertyChanged("GroupDiscountLabel");
            RaisePropertyChanged("GroupDiscountRuleLabel");
            RaisePropertyChanged("TotalDiscountLabel");
            RaisePropertyChanged("NetPriceLabel");
            RaisePropertyChanged("ListAmountLabel");
            RaisePropertyChanged("NetAmountLabel");
            RaisePropertyChanged("DiscountValueLabel");
            RaisePropertyChanged("DeliveryPricingRulesLabel");
        }

        /// <summary>
        /// Looks the property up on the runtime type, so properties of subclasses can also be set
        /// by name. An unknown name is silently ignored, the value passes through the property
        /// setter and so raises its notifications, and PropertyInfo.SetValue throws if the value
        /// does not fit the property type.
        /// </summary>
        public void SetValue(string name, object value)
        {
            PropertyInfo pi = GetType().GetRuntimeProperty(name);
            if (pi != null)
            {
                pi.SetValue(this, value);
            }
        }

        /// <summary>
        /// Mirror of SetValue: an unknown name yields null rather than an exception, which the
        /// caller cannot tell apart from a property whose value is null.
        /// </summary>
        internal virtual object GetValue(string fieldName)
        {
            Type myType = GetType();
            object value = null;

            PropertyInfo pi = myType.GetRuntimeProperty(fieldName);
            if (pi != null)
            {
                value = pi.GetValue(this);
            }
            return value;
        }

        internal int OriginalIndex = -1; // first delivery index = 0 etc.;  -1 == new delivery, no reference to original order line

        /// <summary>
        /// Clears all seven nullable discount results and the applied flag through their setters,
        /// so any bound display is updated to show the empty values.
        /// </summary>
        public void ClearDiscountDeliveryInfo()
        {
            DeliveryDiscountQty = null;
            DeliveryDiscountCombinedTotalDiscount = null;
            DeliveryDiscountCombinedNetAmount = null;
            DeliveryDiscount = null;
            DeliveryDiscountListAmount = null;
            DeliveryDiscountNetAmount = null;
            DeliveryDiscountValue = null;
            HasDeliveryDiscountsApplied = false;
        }

        private int? _deliveryDiscountQty;

        /// <summary>
        /// These discount properties use the base SetProperty helper instead of the manual
        /// compare-and-raise pattern of the setters above.
        /// </summary>
        public int? DeliveryDiscountQty
        {
            get { return _deliveryDiscountQty; }
            set { base.SetProperty(ref _deliveryDiscountQty, value); }
        }

        private decimal? _deliveryDiscountCombinedTotalDiscount;

        public decimal? DeliveryDiscountCombinedTotalDiscount
        {
            get { return _deliveryDiscountCombinedTotalDiscount; }
            set { base.SetProperty(ref _deliveryDiscountCombinedTotalDiscount, value); }
        }

        private decimal? _deliveryDiscountCombinedNetAmount;

        public decimal? DeliveryDiscountCombinedNetAmount
        {
            get { return _deliveryDiscountCombinedNetAmount; }
            set { base.SetProperty(ref _deliveryDiscountCombinedNetAmount, value); }
        }

        private decimal? _deliveryDiscount;

        public decimal? DeliveryDiscount
        {
            get { return _deliveryDiscount; }
            set { base.SetProperty(ref _deliveryDiscount, value); }
        }

        private decimal? _deliveryDiscountListAmount;

        public decimal? DeliveryDiscountListAmount
        {
            get { return _deliveryDiscountListAmount; }
            set { base.SetProperty(ref _deliveryDiscountListAmount, value); }
        }

        private decimal? _deliveryDiscountNetAmount;

        public decimal? DeliveryDiscountNetAmount
        {
            get { return _deliveryDiscountNetAmount; }
            set { base.SetProperty(ref _deliveryDiscountNetAmount, value); }
        }

        private decimal? _deliveryDiscountValue;

        public decimal? DeliveryDiscountValue
        {
            get { return _deliveryDiscountValue; }
            set { base.SetProperty(ref _deliveryDiscountValue, value); }
        }

        private bool _hasDeliveryDiscountsApplied;

        public bool HasDeliveryDiscountsApplied
        {
            get { return _hasDeliveryDiscountsApplied; }
            set { base.SetProperty(ref _hasDeliveryDiscountsApplied, value); }
        }

        /// <summary>
        /// Shared by the date, address, wholesaler, partner and payer setters. It raises every
        /// property computed from those fields, including ShowAddLineButton and AddLineButtonLabel,
        /// which depend on the _linesCount that LabelText refreshes, and then the field-label
        /// properties.
        /// </summary>
        private void RaiseLabelChangedProperties()
        {
            RaisePropertyChanged("LabelText");
            RaisePropertyChanged("ShowAddLineButton");
            RaisePropertyChanged("AddLineButtonLabel");
            RaisePropertyChanged("DateText");
            RaisePropertyChanged("SecondaryText");
            RaisePropertyChanged("BundleDateText");
            RaisePropertyChanged("BundleFormat");
            RaisePropertyChanged("DateString");
            RaiseDeliveryDateLabelChanged();
        }
    }

    /// <summary>
    /// Restricts the order-line related list to non-bundle rows, widens the product column and
    /// shows split status icons in the action column.
    /// </summary>
    class DeliverySplitLine : TortenexRelatedListEdit
    {
        private VMOrder _vm;
        // based on the max width from strings who are used below to find the longest text, the width of the column could be increased
        // so currencies and %s have more space
        private int _columnProdWidth = 220;
        /// <summary>
        /// Measures a 49-digit sample in Segoe UI at size 14; if the measured width is, for
        /// example, 310.6, the column becomes 310 after truncation, and if the sample fits within
        /// 220 the default is kept.
        /// </summary>
        public DeliverySplitLine(VMOrder vm)
        {
            _vm = vm;
            // measure a long sample text and widen the product column if it does not fit
            string text = "1234567890123456789012345678901234567890123456789";
            var ff = new Microsoft.Graphics.Canvas.Text.CanvasTextFormat() { FontSize = 14, FontFamily = "Segoe UI" };
            Windows.Foundation.Size size = SeltaVo.View.Utility.ViewUtils.MeasureTextSize(text, ff);
            if (size.Width > _columnProdWidth)
                _columnProdWidth = (int)size.Width;
        }

        /// <summary>
        /// Only the product__v column takes the measured width; every other column keeps the width
        /// from the base class.
        /// </summary>
        protected override int GetColumnWidth(DescribeFieldConfig field, int columnIndex)
        {
            if (field.GetFieldName() == "product__v")
                return _columnProdWidth;
            return base.GetColumnWidth(field, columnIndex);
        }

        /// <summary>
        /// The order of steps matters. The action column width is set up before the header is
        /// built, and the header is set up before the list is added to the panel. The items are
        /// bound after the view is built, and the edit page is prepared last so that it copies the
        /// final page fields.
        /// </summary>
        internal override FrameworkElement buildFullRelatedList(bool isFullListView = true)
        {
            _isFullListView = isFullListView;
            _rlControl = new StackPanel();
            _rl = new TortenexListView2
            {
                SelectionMode = ListViewSelectionMode.Single,
                ItemContainerStyle = Microsoft.UI.Xaml.Application.Current.Resources["RelatedListListViewItemStyle"] as Microsoft.UI.Xaml.Style,
                IsSwipeEnabled = false,
                Style = Microsoft.UI.Xaml.Application.Current.Resources["SunriseTortenexListView2View"] as Microsoft.UI.Xaml.Style,
            };
            InitActionColumnWidth();

            // The binding has no Source, so it resolves RLSelectedLine on the list's DataContext;
            // TwoWay keeps the selected row and that property in step in both directions.
            var binding = new Microsoft.UI.Xaml.Data.Binding();
            binding.Path = new PropertyPath("RLSelectedLine");
            binding.Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay;
            _rl.SetBinding(ListViewBase.SelectedItemProperty, binding);

            SetupHeader();
            _rlControl.Children.Add(_rl);
            buildRelatedListForView();

            BindItemsSource();

            // this control will be added into splitting delivery page, create edit page here
            InitEditPage();
            return _rlControl;
        }

        internal override XElement CreateActionElement()
        {
            // Two disabled buttons serve as status icons and do not react to clicks; both bind
            // their Visibility to the row's EnableSplit through two different converters.
            return new XElement(xmlns + "Grid",
                new XAttribute("HorizontalAlignment", "Right"),
                new XElement(xmlns + "Button",
                    new XAttribute("IsEnabled", "false"),
                    new XAttribute("Visibility", "{Binding EnableSplit, Converter={StaticResource BooleanToVisibilityConverter}}"),
                    new XAttribute("Style", "{StaticResource GreenCheckMarkButtonStyle}")
                    ),
                new XElement(xmlns + "Button",
                    new XAttribute("IsEnabled", "false"),
                    new XAttribute("Visibility", "{Binding EnableSplit, Converter={StaticResource BooleanToCollapsedConverter}}"),
                    new XAttribute("Style", "{StaticResource LineErrorButtonStyle}")
                    )
                );
        }

        internal override void BindItemsSource()
        {
            // The Where query is handed over as a plain sequence without collection-change events,
            // so after lines are added to or removed from OrderLines this method has to run again
            // for the list to show them.
            View.ItemsSource = _vm.OrderLines.Where(x => !x.IsBundlePack);
        }

        /// <summary>
        /// Builds only the first column of each row: the optional action column and the first field
        /// that is not hidden, with a transparent command button laid over them. For example, with
        /// an action column and the product as the first visible field, columnCount ends at 2 and
        /// the button spans both columns; without an action column it spans 1.
        /// </summary>
        protected override DataTemplate BuildFirstColumnDataTemplate()
        {
            // XML file to build page layout dynamically
            XElement border = null, grid = null, cds = null;
            XElement root = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                border = new XElement(xmlns + "Border",
                    new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultBrush}"),
                    new XAttribute("BorderThickness", "0 0 1 0"),

                    grid = new XElement(xmlns + "Grid",
                        new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
                        new XAttribute("VerticalAlignment", "Center"),
                        new XElement(xmlns + "Grid.RowDefinitions",
                            new XElement(xmlns + "RowDefinition",
                                new XAttribute("Height", DefaultRowHeight)
                            )
                        ),
                        cds = new XElement(xmlns + "Grid.ColumnDefinitions")
                    )
                )
            );

            // Create background buttons to respond to the double click event
            int columnCount = 0;

            // Create the Action column when RL list view
            if (ActionColWidth.HasValue)
            {
                columnCount = 1;
                XElement cd = new XElement(xmlns + "ColumnDefinition",
                new XAttribute("Width", ActionColWidth.Value));
                cds.Add(cd);

                grid.Add(CreateActionElement());
            }

            foreach (DescribeFieldConfig field in DescribeControl.PageFields)
            {
                if (!ToHide(field))
                {
                    // just add first column - Product
                    XElement cd = new XElement(xmlns + "ColumnDefinition",
                        new XAttribute("Width", GetColumnWidth(field, columnCount).ToString()));
                    cds.Add(cd);

                    XElement el = CreateElement(field, columnCount++);
                    grid.Add(el);

                    // The loop stops after the first visible field, so every later page field is
                    // left out of this template.
                    break;
                }
            }

            // The button is added after the other cells and placed at column 0, so it sits on top
            // of them and sends a click anywhere on the row to RLItemSelectedCommand.
            XElement button = new XElement(xmlns + "Button",
                new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
                new XAttribute("Grid.Column", "0"),
                new XAttribute("Style", "{StaticResource SunriseTransparentButton}"));
            grid.Add(button);

            // The span is set only after the loop, once columnCount holds the final number of
            // columns.
            button.Add(new XAttribute("Grid.ColumnSpan", columnCount));

            // The tree is serialized and parsed at runtime; the xmlns, local and vm namespaces
            // must resolve when loaded, and a malformed attribute fails at load time rather than
            // at compile time.
            return XamlReader.Load(root.ToString()) as DataTemplate;
        }


        /// <summary>
        /// Picks the cell kind by field type. A Boolean field gets a checkbox, and a reference
        /// field (with a target other than person__sys and an outbound relationship name) or the
        /// name__v field gets a reference element. Any other field gets a TextBlock, right-aligned
        /// for numeric fields.
        /// </summary>
        internal override XElement CreateElement(DescribeFieldConfig field, int count)
        {
            Field defnField = field.DefnField;

            bool isMobileReference = !string.IsNullOrEmpty(defnField.ReferenceTo)
                && !string.Equals(defnField.ReferenceTo, "person__sys")
                && defnField.RelationshipOutboundName != null;
            bool isNameField = defnField.Name.Equals("name__v");

            XElement el = null;

            if (field.DefnField.Type == FieldType.Boolean)
            {
                el = CreateCheckboxElement(field, count);
            }
            else if (isMobileReference || isNameField)
            {
                string referenceHint = "";
                if (isMobileReference)
                {
                    // The braces are concatenated outside the interpolated string, so they need no
                    // doubling; an outbound name R gives "{Binding Path=References[R]}", which
                    // binds to the referenced record.
                    referenceHint = "{" + $"Binding Path=References[{defnField.RelationshipOutboundName}]" + "}";
                }
                else
                {
                    // For the name field the reference element binds to the whole row object.
                    referenceHint = "{" + "Binding" + "}";
                }

                el = CreateReferenceElement(field, count, referenceHint);
            }
            else
            {
                el = new XElement(xmlns + "TextBlock",
                    new XAttribute("Text", GetBinding(field)),
                    new XAttribute("Grid.Column", count),
                    new XAttribute("Style", "{Binding CanEdit, Converter={StaticResource ItalicColorEBlockStyle}}"),
                    new XAttribute("HorizontalAlignment", field.DefnField.IsNumberFieldType ? "Right" : "Left"),
                    new XAttribute("Margin", "15, 0"),
                    new XAttribute("VerticalAlignment", "Center")
                );
            }
            
            // Remaining field takes its color from the converter
            if (field.DefnField.Name == "Remaining")
            {
                el.SetAttributeValue("Foreground", "{Binding Remaining, Converter={StaticResource RemainingFieldColorConverter}}");
            }

            return el;
        }

        /// <summary>
        /// The edit page is created only once, with a synthetic order_line__v configuration holding
        /// a single order-line section. Later calls skip creation and only refill that section's
        /// fields.
        /// </summary>
        protected override void InitEditPage()
        {
            if (EditPage == null)
            {
                DescribePageConfigBase dpcb = new DescribePageConfigBase("order_line__v",
                    string.Empty, new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayout(), false);

                DescribeOrderLineSection section = new DescribeOrderLineSection(dpcb,
                    new global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection());

                dpcb.VSections.Add(section);

                // The page starts in edit state, because it serves only to edit lines on the split
                // page.
                EditPage = new TortenexPage(dpcb) { VMState = eObjectState.Edit };
            }

            // update page fields, because when doing bundle expansion, bundle pack could configured differently so that
            // it could have more fields than regular product; once we set the page fields to regular content, no new
            // changes needed when doing expanding bundle pack.
            DescribeSectionConfig section2 = EditPage.DescribePage.VSections[0];
            // Clearing first keeps repeated calls from adding the fields twice; the section then
            // holds the same field objects as the list's page fields.
            section2.PageFields.Clear();
            foreach (DescribeFieldConfig fld in DescribeControl.PageFields)
                section2.PageFields.Add(fld);
        }

    }
}
