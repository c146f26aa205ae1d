/*
 * Keeps a list of split-delivery view models in step with an order's DeliveryDates collection, and
 * adds or deletes delivery splits. The constructor builds one VMSplitItem per existing delivery
 * date and subscribes to the order's collections, so Cleanup must be called to unsubscribe. The
 * change handlers rebuild or patch the list and trigger recalculation. AddNewDate seeds a new
 * DeliveryDate from the previous split or from order-level defaults, depending on whether account
 * partners drive the split. DeleteDate clears the deleted delivery's quantity column and discount
 * details, then ReIndexDates shifts the later columns down to their new positions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.ExceptionServices;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.View.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.OrderManagement.NewSplitHeader
{
    public class VMSplitHeader : TortenexObservableObject
    {
        private VMOrder _order;
        private bool _isReadOnly;
        /// <summary>
        /// Resolved once per instance from the service locator; used only to check whether order
        /// fields exist in metadata or on the edit layout.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Holds one item per delivery date, with each item's Index equal to its date's position in
        /// _order.DeliveryDates; ReIndexDates relies on that match.
        /// </summary>
        private ObservableCollection<VMSplitItem> _dates = new ObservableCollection<VMSplitItem>();

        public VMSplitHeader() { }

        public VMSplitHeader(VMOrder order, bool isReadOnly)
        {
            _order = order;
            _isReadOnly = isReadOnly;
            _order.DeliveryDates.CollectionChanged += DeliveryDates_CollectionChanged;
            // This condition must give the same answer in Cleanup, otherwise the ShipAddresses
            // handler stays attached or is removed without having been added.
            if (((DescribeOrderPageConfig)_order.DescrPageControl).HasAddressSectionSignal() && !MOrder.UsingAccountPartnerForSplit())
            {
                _order.ShipAddresses.CollectionChanged += ShipAddresses_CollectionChanged;
            }
            _dates.Clear();
            foreach (DeliveryDate deliveryDate in _order.DeliveryDates)
            {
                VMSplitItem vmSplitItem = new VMSplitItem(deliveryDate, _order, this, _isReadOnly);
                // Index is the count before the add, so items get 0, 1, 2… in the same order as
                // DeliveryDates.
                vmSplitItem.Index = _dates.Count;
                _dates.Add(vmSplitItem);
            }
            // ShowAddButton depends on how many items exist, so the view is told to re-read it
            // once the list is built.
            RaisePropertyChanged(nameof(ShowAddButton));
        }

        /// <summary>
        /// Rebuilds the whole list rather than patching it, recreating every item against the
        /// current order state whenever the ship-address set changes.
        /// </summary>
        private void ShipAddresses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _dates.Clear();
            foreach (DeliveryDate deliveryDate in _order.DeliveryDates)
            {
                VMSplitItem vmSplitItem = new VMSplitItem(deliveryDate, _order, this, _isReadOnly);
                vmSplitItem.Index = _dates.Count;
                _dates.Add(vmSplitItem);
            }
        }

        /// <summary>
        /// Patches the list instead of rebuilding it. Items are matched to dates by reference. The
        /// order is recalculated only if an item was actually removed, or if an added date already
        /// carries a value.
        /// </summary>
        private void DeliveryDates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool shouldCalc = false;
            object old;
            if (e.OldItems != null)
            {
                foreach (object tempOld in e.OldItems)
                {
                    old = tempOld;
                    // Removal can find nothing, for example when DeleteDate has already taken the
                    // item out of Dates before removing its date from the order.
                    VMSplitItem itemToRemove = _dates.FirstOrDefault(x => x.Date == old);
                    if (itemToRemove != null)
                    {
                        _dates.Remove(itemToRemove);
                        shouldCalc = true;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (object value in e.NewItems)
                {
                    DeliveryDate newDt = (DeliveryDate)value;
                    // Skips dates that already have an item, so a repeated add does not create a
                    // duplicate row.
                    if (!_dates.Any(x => x.Date == newDt))
                    {
                        VMSplitItem item = new VMSplitItem(newDt, _order, this, _isReadOnly);
                        item.Index = _dates.Count;
                        _dates.Add(item);
                        // A newly added undated split holds no schedule yet, so it alone does not
                        // trigger a recalculation.
                        if (item.Date.Date.HasValue)
                        {
                            shouldCalc = true;
                        }
                    }
                }
            }
            if (shouldCalc)
            {
                _order.RuleEngine.OnCalculateOrder();
            }
            RaisePropertyChanged(nameof(ShowAddButton));
            // Dates is a fixed collection instance, but this notification prompts bindings to
            // refresh after a batch of changes.
            RaisePropertyChanged(nameof(Dates));
        }

        public ObservableCollection<VMSplitItem> Dates => _dates;

        /// <summary>
        /// Detaches the same handlers the constructor attached, then cleans up every child item.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            _order.DeliveryDates.CollectionChanged -= DeliveryDates_CollectionChanged;
            if (((DescribeOrderPageConfig)_order.DescrPageControl).HasAddressSectionSignal() && !MOrder.UsingAccountPartnerForSplit())
            {
                _order.ShipAddresses.CollectionChanged -= ShipAddresses_CollectionChanged;
            }
            foreach (VMSplitItem date in _dates)
            {
                date.Cleanup();
            }
        }

        public string AddDeliveryLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_ADD_DELIVERY, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Add Delivery");
            }
        }

        /// <summary>
        /// Adding the DeliveryDate to the order raises DeliveryDates_CollectionChanged, which
        /// creates the matching VMSplitItem, so no item is built here.
        /// </summary>
        public void AddNewDate()
        {
            DeliveryDate newDate = new DeliveryDate();
            // The first split defaults to the day after the order date: an order dated the 10th
            // gives a delivery on the 11th. If there is no order date, the delivery date stays
            // empty.
            if (_order.DeliveryDates.Count == 0)
            {
                newDate.Date = _order.Order.order_date__v;
                if (newDate.Date.HasValue)
                {
                    newDate.Date = newDate.Date.Value.AddDays(1);
                }
            }
            // Without account partners, the ship-to address comes from the last split, or from the
            // order when there is none. It is copied only if the field exists in metadata. The
            // wholesaler is always looked up from the order's own wholesaler id.
            if (!MOrder.UsingAccountPartnerForSplit())
            {
                if (_order.DeliveryDates.Count > 0)
                {
                    DeliveryDate lastDate = _order.DeliveryDates.Last();
                    if (_metadataProvider.GetFieldDefn("order__v", "ship_to_address__v", true) != null)
                    {
                        newDate.Address = lastDate.Address;
                    }
                    if (_metadataProvider.GetFieldDefn("order__v", "wholesaler__v", true) != null)
                    {
                        newDate.WholeSaler = _order.WholeSalers.FirstOrDefault(x => x.id == _order.Order.wholesaler__v);
                    }
                }
                else
                {
                    if (_metadataProvider.GetFieldDefn("order__v", "ship_to_address__v", true) != null)
                    {
                        newDate.Address = _order.ShipAddress;
                    }
                    if (_metadataProvider.GetFieldDefn("order__v", "wholesaler__v", true) != null)
                    {
                        newDate.WholeSaler = _order.WholeSalers.FirstOrDefault(x => x.id == _order.Order.wholesaler__v);
                    }
                }
            }
            else
            {
                // With account partners, each field is filled only when its name appears in
                // NewSplitFieldFlags; later splits copy the value from the last split.
                DescribeOrderPageConfig orderConfig = _order.DescrPageControl as DescribeOrderPageConfig;
                if (_order.DeliveryDates.Count > 0)
                {
                    DeliveryDate lastDate = _order.DeliveryDates.Last();
                    if (orderConfig.NewSplitFieldFlags.Contains("payer__v"))
                        newDate.Payer = lastDate.Payer;
                    if (orderConfig.NewSplitFieldFlags.Contains("delivery_address__v"))
                        newDate.PartnerAddress = lastDate.PartnerAddress;
                    if (orderConfig.NewSplitFieldFlags.Contains("delivery_wholesaler__v"))
                        newDate.PartnerWholesaler = lastDate.PartnerWholesaler;
                }
                else
                {
                    if (orderConfig.NewSplitFieldFlags.Contains("payer__v"))
                    {
                        // For the first split, the order-level partner is used when the field is
                        // on the edit layout. Otherwise a default is used only if exactly one
                        // candidate is flagged default; zero or two or more defaults leave the
                        // field empty.
                        if (_metadataProvider.IsFieldOnEditLayout("order__v", _order.RecordTypeId, "payer__v"))
                            newDate.Payer = _order.AccountPartnerPayer;
                        else
                        {
                            List<MAccountPartner> availableDefaults = _order.Payers.Where(x => x.default__v).ToList();
                            if (availableDefaults.Count == 1)
                                newDate.Payer = availableDefaults[0];
                        }
                    }
                    if (orderConfig.NewSplitFieldFlags.Contains("delivery_address__v"))
                    {
                        if (_metadataProvider.IsFieldOnEditLayout("order__v", _order.RecordTypeId, "delivery_location__v"))
                            newDate.PartnerAddress = _order.AccountPartnerDeliveryAdddress;
                        else
                        {
                            List<MAccountPartner> availableDefaults = _order.PartnerDeliveryLocations.Where(x => x.default__v).ToList();
                            if (availableDefaults.Count == 1)
                                newDate.PartnerAddress = availableDefaults[0];
                        }
                    }
                    if (orderConfig.NewSplitFieldFlags.Contains("delivery_wholesaler__v"))
                    {
                        if (_metadataProvider.IsFieldOnEditLayout("order__v", _order.RecordTypeId, "wholesaler_account_partner__v"))
                            newDate.PartnerWholesaler = _order.AccountPartnerWholesaler;
                        else
                        {
                            List<MAccountPartner> availableDefaults = _order.PartnerWholeSalers.Where(x => x.default__v).ToList();
                            if (availableDefaults.Count == 1)
                                newDate.PartnerWholesaler = availableDefaults[0];
                        }
                    }
                }
            }
            _order.DeliveryDates.Add(newDate);
            // Recalculation runs after the add, so the new split already exists in DeliveryDates
            // when delivery totals are computed.
            _order.RuleEngine.CalculateDeliveryOrder();
        }

        /// <summary>
        /// With a maximum of 3 and three items present, 3 &lt; 3 is false and the add button is
        /// hidden; it is also hidden whenever the header is read-only.
        /// </summary>
        public bool ShowAddButton => !_isReadOnly && _dates.Count < MOrder.GetMaxDeliveryDates();

        /// <summary>
        /// The item is removed from Dates first, so the collection handler triggered by removing
        /// the date later finds nothing left to remove.
        /// </summary>
        public void DeleteDate(VMSplitItem item)
        {
            Dates.Remove(item);
            // Only the last column needs zeroing here. A deleted middle column is overwritten by
            // ReIndexDates when later columns shift down, but nothing shifts into the last one.
            if (_order.DeliveryDates.Last() == item.Date)
            {
                // The index is taken while the deleted date is still in DeliveryDates, so with
                // three dates it is 2, the deleted date's own column.
                int index = _order.DeliveryDates.Count - 1;
                foreach (VMOrderLine line in _order.SafeOrderLines)
                {
                    // DeliveryChangeFromCalc is set only around these writes and is reset right
                    // after each line.
                    line.DeliveryChangeFromCalc = true;
                    line[index] = 0;
                    if (_order.IsSplitManualFreeGoodsEnabled)
                    {
                        line.SplitFreeGoods[index] = 0;
                    }
                    line.DeliveryChangeFromCalc = false;
                }
                foreach (VMBundlePackOrderLine line in _order.BundlePackLines)
                {
                    line.DeliveryChangeFromCalc = true;
                    line[index] = 0;
                    if (_order.IsSplitManualFreeGoodsEnabled)
                    {
                        line.SplitFreeGoods[index] = 0;
                    }
                    line.DeliveryChangeFromCalc = false;
                }
            }
            // Discount details belong to a delivery by DeliveryDate reference, so each line drops
            // the entry for the deleted date.
            foreach (var item1 in _order.SafeOrderLines)
            {
                VMDeliveryDiscountDetails item2 = item1.SplitDeliveryDiscountDetails.FirstOrDefault(x => x.DeliveryDate == item.Date);
                if (item2 != null)
                {
                    item1.SplitDeliveryDiscountDetails.Remove(item2);
                }
            }
            foreach (var item1 in _order.BundlePackLines)
            {
                VMDeliveryDiscountDetails item2 = item1.SplitDeliveryDiscountDetails.FirstOrDefault(x => x.DeliveryDate == item.Date);
                if (item2 != null)
                {
                    item1.SplitDeliveryDiscountDetails.Remove(item2);
                }
            }
            _order.DeliveryDates.Remove(item.Date);
            item.Cleanup();
            // Reindexing has to follow the removal from DeliveryDates, because the new positions
            // come from IndexOf on that collection.
            ReIndexDates();
            _order.RuleEngine.CalculateDeliveryOrder();
        }

        /// <summary>
        /// True only when no delivery split exists yet but the order already has lines.
        /// </summary>
        internal bool IsFirstDate => _order.DeliveryDates.Count == 0 && _order.OrderLines.Count > 0;

        /// <summary>
        /// Moves each line's quantity and free-goods values from an item's old column to its
        /// current position. For example, deleting index 1 of three moves column 2 to column 1 and
        /// zeroes column 2.
        /// </summary>
        private void ReIndexDates()
        {
            foreach (VMSplitItem date in Dates)
            {
                int newIndex = _order.DeliveryDates.IndexOf(date.Date);
                // Items are visited in list order with rising indexes, and a column only moves
                // down, so each target column is already free or was the deleted one.
                if (newIndex != date.Index)
                {
                    foreach (VMOrderLine line in _order.SafeOrderLines)
                    {
                        line.DeliveryChangeFromCalc = true;
                        // The value is copied before the old column is zeroed; reversing the two
                        // steps would lose the quantity.
                        line[newIndex] = line[date.Index];
                        line[date.Index] = 0;
                        if (line.Parent.IsSplitManualFreeGoodsEnabled)
                        {
                            line.SplitFreeGoods[newIndex] = line.SplitFreeGoods[date.Index];
                            line.SplitFreeGoods[date.Index] = 0;
                        }
                        line.DeliveryChangeFromCalc = false;
                    }
                    foreach (VMBundlePackOrderLine line in _order.BundlePackLines)
                    {
                        line.DeliveryChangeFromCalc = true;
                        line[newIndex] = line[date.Index];
                        line[date.Index] = 0;
                        if (line.Parent.IsSplitManualFreeGoodsEnabled)
                        {
                            line.SplitFreeGoods[newIndex] = line.SplitFreeGoods[date.Index];
                            line.SplitFreeGoods[date.Index] = 0;
                        }
                        line.DeliveryChangeFromCalc = false;
                    }
                    // The item's Index is updated only after every line has moved, because the
                    // loops above read the old column through date.Index.
                    date.Index = newIndex;
                }
            }
        }
    }
}
