/*
 * Builds the view model for one delivery date of a split order. The constructor stores the
 * DeliveryDate, order view model, parent header and read-only flag, then BuildFields turns the
 * page config's NewSplitFieldFlags into VMSplitField entries and arranges them into VMSplitPair
 * rows for a two-column layout. A change to the date's "Date" property asks the order's rule
 * engine to recalculate, and the delete command hands this item back to the parent header. Index
 * is shared down to every field and decides whether deletion is offered. Cleanup detaches the date
 * handler and drops the shared references, so the item should not be used afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.GenericVM.Lookup;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace SeltaVo.ViewModel.OrderManagement.NewSplitHeader
{
    public class VMSplitItem : TortenexObservableObject
    {
        /// <summary>
        /// Resolved from the service locator when the item is created, so a provider must be
        /// registered before any VMSplitItem is constructed.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private DeliveryDate _date;
        private VMOrder _orderVM;
        private VMSplitHeader _parent;
        private bool _isReadOnly;
        private bool _isSingleColumn;
        private RelayCommand _deleteDateCommmand;
        private int _index;
        /// <summary>
        /// Fields keeps the configured order of field names; Pairs regroups the same VMSplitField
        /// objects into rows and does not copy them.
        /// </summary>
        private ObservableCollection<VMSplitField> _fields = new ObservableCollection<VMSplitField>();
        private ObservableCollection<VMSplitPair> _pairs = new ObservableCollection<VMSplitPair>();

        /// <summary>
        /// Leaves date, order and parent null and builds no fields, so Fields and Pairs stay empty
        /// and the delete command is null.
        /// </summary>
        public VMSplitItem() { }

        /// <summary>
        /// The date and order view model must be non-null here because the handler hookup and
        /// BuildFields dereference them straight away; fields are built with index 0 until Index is
        /// set.
        /// </summary>
        public VMSplitItem(DeliveryDate dt, VMOrder orderVM, VMSplitHeader parent, bool isReadOnly)
        {
            _date = dt;
            _orderVM = orderVM;
            _parent = parent;
            _isReadOnly = isReadOnly;
            _deleteDateCommmand = new RelayCommand(DeleteDate);
            // Subscribed here and removed in Cleanup; without the removal the date would keep this
            // item alive and keep triggering recalculation.
            _date.PropertyChanged += _date_PropertyChanged;
            BuildFields();
        }

        /// <summary>
        /// Reacts only to the "Date" property; any other change on the DeliveryDate is ignored. The
        /// null check skips recalculation when no order view model is set.
        /// </summary>
        private void _date_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Date")
            {
                if (_orderVM != null) _orderVM.RuleEngine.OnCalculateOrder();
            }
        }

        public RelayCommand DeleteDateCommmand { get { return _deleteDateCommmand; } }

        /// <summary>
        /// Removal is left entirely to the parent header, which receives this item.
        /// </summary>
        internal void DeleteDate()
        {
            _parent.DeleteDate(this);
        }

        public DeliveryDate Date { get { return _date; } }

        /// <summary>
        /// Looks the label up in the common message catalog and uses "Delete" when no entry exists.
        /// </summary>
        public string DeleteButtonLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete");

        /// <summary>
        /// Set once in BuildFields from the page config and raises no change notification.
        /// </summary>
        public bool IsSingleColumn { get { return _isSingleColumn; } }

        public ObservableCollection<VMSplitField> Fields { get { return _fields; } }
        public ObservableCollection<VMSplitPair> Pairs { get { return _pairs; } }

        /// <summary>
        /// Setting a new value notifies both Index and ShowDeleteButton because the button depends
        /// on it, and pushes the value to every field so they stay in step; setting the same value
        /// does nothing.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    RaisePropertyChanged(nameof(Index));
                    RaisePropertyChanged(nameof(ShowDeleteButton));
                    foreach (VMSplitField f in Fields)
                        f.Index = _index;
                }
            }
        }

        /// <summary>
        /// Needs the order's DescrPageControl to be a DescribeOrderPageConfig, since the cast
        /// result is used without a check. Fields is cleared first, so calling it again rebuilds
        /// from the current config instead of appending.
        /// </summary>
        private void BuildFields()
        {
            var ctrl = _orderVM.DescrPageControl as DescribeOrderPageConfig;
            _isSingleColumn = ctrl.IsSingleColumnDelivery;
            var fieldNames = ctrl.NewSplitFieldFlags;
            Fields.Clear();
            foreach (string s in fieldNames)
            {
                // This flag never produces a field and is skipped before any VMSplitField is
                // created.
                if (s == "no_print__v") continue;
                // Every field shares the same DeliveryDate and order view model, and starts with
                // the item's current index.
                VMSplitField field = new VMSplitField(_date, _orderVM, _isReadOnly);
                field.Index = _index;

                // Each known name fetches its order__v definition and sets the base field, the
                // control type, the FieldName bound on the split field and the label. In read-only
                // mode editable kinds become read-only text or date.
                switch (s)
                {
                    case "payer__v":
                        Field pField = _metadataProvider.GetFieldDefn("order__v", "payer__v", true);
                        // A continue inside this switch moves to the next name in the foreach, so
                        // the new field is dropped and never added when the definition is missing.
                        if (pField == null) continue;
                        field.BaseField = pField;
                        field.SplitFieldType = _isReadOnly ? SplitFieldType.ReadOnlyText : SplitFieldType.Lookup;
                        field.DisplayProperty = "name__v";
                        // The lookup gets a snapshot list of the order's payers taken at build
                        // time; later changes to that collection are not reflected until fields
                        // are rebuilt.
                        field.ItemCollection = _orderVM.Payers.Cast<SObject>().ToList();
                        field.ReferenceSObjectName = "account_partner__v";
                        // The two lookup items give the lookup a hyperlinked name column and an id
                        // column.
                        field.LookupItems.Add(new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v" });
                        field.LookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "account_partner_id__v" });
                        field.FieldName = "Payer";
                        field.Label = pField.Label;
                        break;
                    case "delivery_date__v":
                        Field dateField = _metadataProvider.GetFieldDefn("order__v", "delivery_date__v", true);
                        if (dateField == null) continue;
                        field.BaseField = dateField;
                        field.SplitFieldType = _isReadOnly ? SplitFieldType.ReadOnlyDate : SplitFieldType.DatePicker;
                        field.FieldName = "Date";
                        field.Label = dateField.Label;
                        break;
                    case "delivery_address__v":
                        // The same address flag maps to different order fields and controls
                        // depending on this setting: a partner lookup over delivery locations, or
                        // a combo box over ship-to addresses shown by their Text property.
                        if (MOrder.UsingAccountPartnerForSplit())
                        {
                            Field ldField = _metadataProvider.GetFieldDefn("order__v", "delivery_location__v", true);
                            if (ldField == null) continue;
                            field.BaseField = ldField;
                            field.SplitFieldType = _isReadOnly ? SplitFieldType.ReadOnlyText : SplitFieldType.Lookup;
                            field.ReferenceSObjectName = "account_partner__v";
                            field.DisplayProperty = "name__v";
                            field.ItemCollection = _orderVM.PartnerDeliveryLocations.Cast<SObject>().ToList();
                            field.LookupItems.Add(new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v" });
                            field.LookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "account_partner_id__v" });
                            field.FieldName = "PartnerAddress";
                            field.Label = ldField.Label;
                        }
                        else
                        {
                            Field addrField = _metadataProvider.GetFieldDefn("order__v", "ship_to_address__v", true);
                            if (addrField == null) continue;
                            field.BaseField = addrField;
                            field.SplitFieldType = _isReadOnly ? SplitFieldType.ReadOnlyText : SplitFieldType.ComboBox;
                            field.FieldName = "Address";
                            field.DisplayProperty = "Text";
                            field.ItemCollection = _orderVM.ShipAddresses.Cast<SObject>().ToList();
                            field.Label = addrField.Label;
                        }
                        break;
                    case "delivery_wholesaler__v":
                        // As with the address, the setting chooses between a partner wholesaler
                        // lookup and a plain wholesaler combo box.
                        if (MOrder.UsingAccountPartnerForSplit())
                        {
                            Field waField = _metadataProvider.GetFieldDefn("order__v", "wholesaler_account_partner__v", true);
                            if (waField == null) continue;
                            field.BaseField = waField;
                            field.SplitFieldType = _isReadOnly ? SplitFieldType.ReadOnlyText : SplitFieldType.Lookup;
                            field.DisplayProperty = "name__v";
                            field.ItemCollection = _orderVM.PartnerWholeSalers.Cast<SObject>().ToList();
                            field.ReferenceSObjectName = "account_partner__v";
                            field.LookupItems.Add(new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v" });
                            field.LookupItems.Add(new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "account_partner_id__v" });
                            // The third lookup item adds a contract column shown by the contract's
                            // name__v.
                            field.LookupItems.Add(new LookupItem { LookupItemType = LookupItemType.IdRefFieldLookUp, FieldName = "contract__v", OtherSObjName = "contract__v", RefFieldName = "name__v" });
                            field.FieldName = "PartnerWholesaler";
                            field.Label = waField.Label;
                        }
                        else
                        {
                            Field wField = _metadataProvider.GetFieldDefn("order__v", "wholesaler__v", true);
                            if (wField == null) continue;
                            field.BaseField = wField;
                            field.SplitFieldType = _isReadOnly ? SplitFieldType.ReadOnlyText : SplitFieldType.ComboBox;
                            field.FieldName = "WholeSaler";
                            field.DisplayProperty = "name__v";
                            field.ItemCollection = _orderVM.WholeSalers.Cast<SObject>().ToList();
                            field.Label = wField.Label;
                        }
                        break;
                    // From here on, each case maps a delivery flag to an order total or discount
                    // field and is always shown as read-only text, whatever the read-only flag
                    // says.
                    case "delivery_total_quantity__v":
                        Field quantField = _metadataProvider.GetFieldDefn("order__v", "order_total_quantity__v", true);
                        if (quantField == null) continue;
                        field.BaseField = quantField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryQuantity";
                        field.Label = quantField.Label;
                        break;
                    case "delivery_free_goods__v":
                        Field fgField = _metadataProvider.GetFieldDefn("order__v", "order_free_goods__v", true);
                        if (fgField == null) continue;
                        field.BaseField = fgField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryFreeGoods";
                        field.Label = fgField.Label;
                        break;
                    case "delivery_list_amount__v":
                        Field listField = _metadataProvider.GetFieldDefn("order__v", "order_list_amount__v", true);
                        if (listField == null) continue;
                        field.BaseField = listField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryListPrice";
                        field.Label = listField.Label;
                        break;
                    case "delivery_net_amount__v":
                        Field netField = _metadataProvider.GetFieldDefn("order__v", "order_net_amount__v", true);
                        if (netField == null) continue;
                        field.BaseField = netField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryNetPrice";
                        field.Label = netField.Label;
                        break;
                    case "order_delivery_discount__v":
                        Field deDiscountField = _metadataProvider.GetFieldDefn("order__v", "order_delivery_discount__v", true);
                        if (deDiscountField == null) continue;
                        field.BaseField = deDiscountField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryDiscount";
                        field.Label = deDiscountField.Label;
                        break;
                    case "order_delivery_list_amount__v":
                        Field deListField = _metadataProvider.GetFieldDefn("order__v", "order_delivery_list_amount__v", true);
                        if (deListField == null) continue;
                        field.BaseField = deListField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryDiscountListAmount";
                        field.Label = deListField.Label;
                        break;
                    case "order_delivery_net_amount__v":
                        Field deNetField = _metadataProvider.GetFieldDefn("order__v", "order_delivery_net_amount__v", true);
                        if (deNetField == null) continue;
                        field.BaseField = deNetField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryDiscountNetAmount";
                        field.Label = deNetField.Label;
                        break;
                    case "delivery_discount_value__v":
                        Field deValueField = _metadataProvider.GetFieldDefn("order__v", "order_delivery_discount_value__v", true);
                        if (deValueField == null) continue;
                        field.BaseField = deValueField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryDiscountValue";
                        field.Label = deValueField.Label;
                        break;
                    case "delivery_discounted_quantity__v":
                        Field dediscountQtyField = _metadataProvider.GetFieldDefn("order__v", "delivery_discounted_quantity__v", true);
                        if (dediscountQtyField == null) continue;
                        field.BaseField = dediscountQtyField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryDiscountQty";
                        field.Label = dediscountQtyField.Label;
                        break;
                    case "combined_net_amount__v":
                        Field combinedNetField = _metadataProvider.GetFieldDefn("order__v", "order_combined_net_amount__v", true);
                        if (combinedNetField == null) continue;
                        field.BaseField = combinedNetField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryDiscountCombinedNetAmount";
                        field.Label = combinedNetField.Label;
                        break;
                    case "combined_total_discount__v":
                        Field combinedTotalField = _metadataProvider.GetFieldDefn("order__v", "order_combined_total_discount__v", true);
                        if (combinedTotalField == null) continue;
                        field.BaseField = combinedTotalField;
                        field.SplitFieldType = SplitFieldType.ReadOnlyText;
                        field.FieldName = "DeliveryDiscountCombinedTotalDiscount";
                        field.Label = combinedTotalField.Label;
                        break;
                    // Any unrecognised name still reaches Fields.Add below with its base field,
                    // type and label left as VMSplitField sets them by default.
                    default:
                        break;
                }

                // Applied after the switch so it overrides the chosen control: a locked date in
                // edit mode, or an order opened for signing, shows every field as read-only text,
                // including date pickers and lookups.
                if ((_orderVM.IsEditMode() && _date.Locked) || _orderVM.ForSign)
                {
                    field.SplitFieldType = SplitFieldType.ReadOnlyText;
                }

                Fields.Add(field);
            }

            // Fills the rows column by column, putting the first half of Fields on the left and
            // the rest on the right. For example, with 5 fields halfWay is 3, giving rows F0/F3,
            // F1/F4 and F2 alone.
            _pairs.Clear();
            VMSplitPair pair = null;
            // Math.Ceiling puts the extra field of an odd count in the left column; with 0 fields
            // halfWay is 0 and no rows are made.
            int halfWay = (int)Math.Ceiling(Fields.Count / 2.0);
            for (int i = 0; i < halfWay; i++)
            {
                pair = new VMSplitPair() { IsReadOnly = _isReadOnly, Left = Fields[i] };
                // The right partner exists only while i + halfWay is inside the list; otherwise
                // the pair is held back and added after the loop. For example, with 4 fields
                // halfWay is 2, both rows are complete, and pair ends null.
                if (i + halfWay < Fields.Count)
                {
                    pair.Right = Fields[i + halfWay];
                    Pairs.Add(pair);
                    pair = null;
                }
            }

            // Adds the last left-only row of an odd count, whose Right stays null.
            if (pair != null) Pairs.Add(pair);
        }

        /// <summary>
        /// Each field is cleaned up before the list is cleared, then the date handler is removed
        /// before the references are nulled, so no recalculation can reach a released order view
        /// model.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            foreach (var f in Fields)
                f.Cleanup();

            Fields.Clear();
            _date.PropertyChanged -= _date_PropertyChanged;
            _date = null;
            _orderVM = null;
            _parent = null;
        }

        /// <summary>
        /// The item at index 0 can never be deleted, and no item can be deleted in read-only mode;
        /// for example, index 2 in an editable split shows the button.
        /// </summary>
        public bool ShowDeleteButton
        {
            get
            {
                return _index != 0 && !_isReadOnly;
            }
        }
    }

    /// <summary>
    /// One display row of the split grid holding up to two VMSplitField objects. Right is null when
    /// the left field is the odd one left over.
    /// </summary>
    public class VMSplitPair : TortenexObservableObject
    {
        public VMSplitPair() { }

        private VMSplitField _left;
        private VMSplitField _right;
        private bool _isReadOnly;

        /// <summary>
        /// Change notification is raised only when a different field reference is assigned.
        /// </summary>
        public VMSplitField Left
        {
            get { return _left; }
            set
            {
                if (_left != value)
                {
                    _left = value;
                    RaisePropertyChanged(nameof(Left));
                }
            }
        }

        public VMSplitField Right
        {
            get { return _right; }
            set
            {
                if (_right != value)
                {
                    _right = value;
                    RaisePropertyChanged(nameof(Right));
                }
            }
        }

        /// <summary>
        /// Copied from the owning item's read-only flag when the row is built, and notifies only on
        /// an actual change.
        /// </summary>
        public bool IsReadOnly { get { return _isReadOnly; } set { if (_isReadOnly != value) { _isReadOnly = value; RaisePropertyChanged(nameof(IsReadOnly)); } } }
    }
}
