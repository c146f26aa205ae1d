/*
 * Part of an order pricing engine that turns edits to an order (quantities, discounts, payments,
 * delivery dates, line deletion) into queued events and runs them one at a time through
 * CalculateOrder. RaiseEvent is the single entry point: it queues the event, and if no event is in
 * progress it drains the queue, calling Preprocess and then CalculateOrder for each one.
 * Preprocess picks the lines, brands and groups an event touches and the engine state from which
 * recalculation starts. The constructor loads rebate and rounding settings and metadata scales,
 * and events need it, because RaiseEvent reads _order and VMOrder. Two helpers recompute
 * order-level quantity and list-amount totals and refresh the matching order discounts, payment
 * terms and cross-product rebates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel.OrderManagement
{
    public partial class PricingRuleEngine
    {
        /// <summary>
        /// Resolved from the service locator when the instance is created; the constructor uses it
        /// to read field scales from metadata.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private MOrder _order;
        /// <summary>
        /// These rebate and rounding switches are filled from settings in the VMOrder constructor
        /// and otherwise keep their default values.
        /// </summary>
        int _levelRebateAddtion;
        bool _isSimpleRebateAddition;
        bool _isDisableRebateMixing;
        bool _roundOnTotalPrice;
        /// <summary>
        /// The VMOrder constructor replaces this with the scale of the order line net amount field.
        /// </summary>
        private int _currencyRoundingScale = 2;  // init to reasonable default
        /// <summary>
        /// The VMOrder constructor replaces this with the scale of the order line total discount
        /// field, falling back to 4, not 2, when that field has no definition.
        /// </summary>
        private int _percentRoundingScale = 2;  // init to reasonable default
        /// <summary>
        /// Holds events raised while another event is being processed; RaiseEvent drains it in
        /// order and always empties it when it finishes.
        /// </summary>
        Queue<DescrOrderEvent> _eventsQueue = new Queue<DescrOrderEvent>();
        /// <summary>
        /// Non-null only while the RaiseEvent loop is running, so it works as the re-entrancy guard
        /// for nested raises.
        /// </summary>
        DescrOrderEvent _eventInProcess = null;
        /// <summary>
        /// Set from settings only when the order is in edit mode; otherwise it stays false.
        /// </summary>
        bool _paymentBottomUp = false;
        bool _cprFreeGoodAddedQuantity = false;
        readonly HashSet<VMOrderLine> _addedByFreeGoodsCPR = new HashSet<VMOrderLine>();
        readonly HashSet<VMOrderLine> _moreAffected =  new HashSet<VMOrderLine>();
        /// <summary>
        /// Cleared at the start of every non-delivery RaiseEvent, so it only reflects the current
        /// run of events.
        /// </summary>
        private readonly HashSet<OrderRule> _previouslyRemovedChainRules  = new HashSet<OrderRule>();
        /// <summary>
        /// Set to the product id of the line being deleted during DeleteLine preprocessing.
        /// </summary>
        private string _deletedId = "";
        private Dictionary<OrderRule,int> _runCPRFreeGoods = new Dictionary<OrderRule, int>();
        // Track the cross products that have been added to the order for free goods but have been
        // removed due to a different order rule not applying. This way we can put the correct amount
        // in when the combo rule applies
        private readonly Dictionary<string, VMOrderLine> _removedCrossProducts = new Dictionary<string, VMOrderLine>();


        /// <summary>
        /// Leaves VMOrder and _order null, so events cannot be raised until the engine is built
        /// with the VMOrder constructor.
        /// </summary>
        public PricingRuleEngine()
        {
        }

        public PricingRuleEngine(VMOrder order)
        {
            VMOrder = order;
            _order = VMOrder.Order;
            // The setting must equal the exact lowercase string "true"; any other value, including
            // "True", leaves the flag off.
            _isSimpleRebateAddition = TortenexSettings.GetSetting("enable_simple_rebate_addition__v") == "true";
            _isDisableRebateMixing = TortenexSettings.GetSetting("disable_rebate_mixing__v") == "true";
            _levelRebateAddtion = TortenexSettings.GetIntegerWithDefault("rebate_inlevel_addition__v");
            // Inverted setting: rounding on the total price stays on unless
            // disable_order_line_total_round__v is true.
            _roundOnTotalPrice = !TortenexSettings.GetBooleanWithDefault("disable_order_line_total_round__v", false);

            // For example, if the net amount field has scale 3, currency values round to 3
            // decimals; a missing field gives 2.
            Field fldCurrencyRoundingScale = _metadataProvider.GetFieldDefn("order_line__v", "net_amount__v", true);
            _currencyRoundingScale = fldCurrencyRoundingScale?.Scale ?? 2;

            Field fldPercentRoundingScale = _metadataProvider.GetFieldDefn("order_line__v", "total_discount__v", true);
            _percentRoundingScale = fldPercentRoundingScale?.Scale ?? 4;

            // The bottom-to-top payment priority is read only for orders in edit mode.
            if (order.IsEditMode())
            {
                _paymentBottomUp = TortenexSettings.GetSetting("payment_priority_bottomtotop__v") == "true";
            }
        }

        /// <summary>
        /// Resolves the provider on every access instead of caching it.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public bool IsSimpleRebateAddition
        {
            get => _isSimpleRebateAddition;
            set => _isSimpleRebateAddition = value;
        }

        public bool IsDisableRebateMixing
        {
            get => _isDisableRebateMixing;
            set => _isDisableRebateMixing = value;
        }

        public bool RoundOnTotalPrice
        {
            get => _roundOnTotalPrice;
            set => _roundOnTotalPrice = value;
        }

        public int CurrencyRoundingScale
        {
            get => _currencyRoundingScale;
            set => _currencyRoundingScale = value;
        }

        public int PercentRoundingScale
        {
            get => _percentRoundingScale;
            set => _percentRoundingScale = value;
        }

        public bool FinalRun
        {
            get;
            set;
        }

        public VMOrder VMOrder
        {
            get;
            private set;
        }

        internal bool PaymentBottomUp
        {
            get => _paymentBottomUp;
            set => _paymentBottomUp = value;
        }

        #region public events
        /// <summary>
        /// Each On... method wraps a change in a DescrOrderEvent; its TargetLine, TargetBrand or
        /// TargetGroup decides how far Preprocess spreads the recalculation.
        /// </summary>
        internal void OnCalculateOrder()
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.CalculateOrder });
        }

        internal void OnOrderDiscountChanged()
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetOrderDiscount });
        }

        internal void OnOrderPaymentChanged()
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetOrderPayment });
        }

        internal void OnQuantityChanged()
        {
                // Bundle pack quantities are updated before the event is raised, so the
                // recalculation sees them.
                if (VMOrder.EnhancedBundlePacksSupported)
                    VMOrder.UpdateBundlePackQuantities();

                // Preprocess adds no lines for SetQuantity, so the affected set comes from here:
                // every line in SafeOrderLines is passed to AddAffected without a bundle pack
                // check.
                var evt = new DescrOrderEvent { EventType = EnumOMEvent.SetQuantity };
                foreach (var line in VMOrder.SafeOrderLines)
                    evt.AddAffected(line);
                RaiseEvent(evt);
        }

        internal void OnDeliveryDateChanged()
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetDeliveryDates });
        }

        internal void OnLineDeliveryDateChanged(VMOrderLine line)
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetDeliveryDates, TargetLine = line });
        }

        internal void OnLineDiscountChanged(VMOrderLine line)
        {
            // Bundle pack lines take no line discount event; the change is ignored.
            if (line.IsBundlePack)
                return;

            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetLineDiscount, TargetLine = line });
        }

        internal void OnDeleteLine(VMOrderLine line)
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.DeleteLine, TargetLine = line });
        }

        internal void OnLinePaymentChanged(VMOrderLine line)
        {
            if (line.IsBundlePack)
                return;

            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetLinePayment, TargetLine = line });
        }

        internal void OnBrandDiscountChanged(OrderBrand brand)
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetBrandDiscount, TargetBrand = brand });
        }

        internal void OnBrandPaymentChanged(OrderBrand brand)
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetBrandPayment, TargetBrand = brand });
        }

        internal void OnGroupDiscountChanged(OrderGroup group)
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetGroupDiscount, TargetGroup = group });
        }

        internal void OnGroupPaymentChanged(OrderGroup group)
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetGroupPayment, TargetGroup = group });
        }

        /// <summary>
        /// The delivery discount reuses the SetDeliveryDates event, so it starts recalculation at
        /// SetDescription for all non-bundle lines.
        /// </summary>
        internal void OnDeliveryDiscountChanged()
        {
            RaiseEvent(new DescrOrderEvent { EventType = EnumOMEvent.SetDeliveryDates });
        }
        #endregion

        #region private

        private void RaiseEvent(DescrOrderEvent evt)
        {
            // Delivery orders skip the queue and are computed directly, and
            // _previouslyRemovedChainRules is not cleared for them.
            if (_order.delivery_order__v)
            {
                CalculateDeliveryOrder();
                return;
            }

            _previouslyRemovedChainRules.Clear();
            
            //if recalculate is already switched on, it will trigger generic full recalculation
            //Other actions are meant to be handled individually, as they are of a more urgent nature
            //Or, if applicable, added to the queue of actions to process
            if (VMOrder.Recalculate)
            {
                if (evt.EventType == EnumOMEvent.DeleteLine)
                {
                    _eventsQueue.Enqueue(evt);
                }
                else
                {
                    _eventsQueue.Enqueue(new DescrOrderEvent{EventType = EnumOMEvent.CalculateOrder});
                }
            }
            else
            {
                _eventsQueue.Enqueue(evt);
            }

            // A nested raise from inside CalculateOrder stops here after queueing; the outer loop
            // picks the event up.
            if (_eventInProcess != null)
                return;

            try
            {
                // Events queued during processing are handled in the same loop, and Recalculate is
                // reset after each one.
                while (_eventsQueue.Count > 0)
                {
                    _eventInProcess = _eventsQueue.Dequeue();
                    Preprocess(_eventInProcess);
                    CalculateOrder(_eventInProcess);
                    VMOrder.Recalculate = false;
                }
            }
            catch (Exception exc)
            {
                // On failure the message is kept on the order and the rest of the queue is dropped
                // by the finally block.
                VMOrder.RecordErrors.Add(exc.Message);
                Logger.Error("calculateOrder", _order.name__v);
            }
            finally
            {
                _eventInProcess = null;
                // Clearing here means events still waiting after an exception are discarded rather
                // than run later.
                _eventsQueue.Clear();
            }
        }

        /// <summary>
        /// Sets the affected lines and FromState for the event; a later FromState means fewer
        /// engine steps are rerun by CalculateOrder.
        /// </summary>
        private void Preprocess(DescrOrderEvent descrEvent)
        {
            switch (descrEvent.EventType)
            {
                case EnumOMEvent.CalculateOrder://full recalculation
                    // A full recalculation starts at list prices and collects every non-bundle
                    // line with its brand id and group ids.
                    descrEvent.FromState = EnumOMEngineState.SetListPrice;
                    foreach (var line in VMOrder.SafeOrderLines)
                    {
                        if (line.IsBundlePack)
                            continue;

                        descrEvent.Affected.Add(line);
                        descrEvent.Brands.Add(line.Product.Brand.id);
                        descrEvent.Groups.UnionWith(line.Product.GroupIds);
                    }

                    break;

                // FromState only; the affected lines were already added by OnQuantityChanged.
                case EnumOMEvent.SetQuantity://this is full affect like order recalculation except that list price should be kept the same
                    descrEvent.FromState = EnumOMEngineState.SetListAmount;
                    break;

                case EnumOMEvent.SetLineDiscount://this affects payment terms as well...
                    descrEvent.FromState = EnumOMEngineState.CalculateNetAmounts;
                    descrEvent.Affected.Add(descrEvent.TargetLine);
                    descrEvent.Brands.Add(descrEvent.TargetLine.Product.Brand.id);
                    descrEvent.Groups.UnionWith(descrEvent.TargetLine.Product.GroupIds);
                    break;

                case EnumOMEvent.SetBrandDiscount:
                    // Only lines that allow brand discounts are recalculated, and the Brands and
                    // Groups sets stay empty for this event.
                    foreach (var line in descrEvent.TargetBrand.Lines)
                    {
                        if (!line.IsBundlePack && line.AllowBrandDiscount())
                        {
                            descrEvent.Affected.Add(line);
                        }
                    }
                    descrEvent.FromState = EnumOMEngineState.CalculateNetAmounts;
                    break;
                case EnumOMEvent.SetGroupDiscount:
                    foreach (var line in descrEvent.TargetGroup.Lines)
                    {
                        if (!line.IsBundlePack && line.AllowGroupDiscount(descrEvent.TargetGroup.Group.id))
                        {
                            descrEvent.Affected.Add(line);
                        }
                    }
                    // The group discount is pushed onto the affected lines before net amounts are
                    // recalculated.
                    setGroupDiscountsOnLine(descrEvent.Affected);
                    descrEvent.FromState = EnumOMEngineState.CalculateNetAmounts;
                    break;
                case EnumOMEvent.SetBrandPayment:
                    foreach (var line in descrEvent.TargetBrand.Lines)
                    {
                        if (!line.IsBundlePack)
                        {
                            descrEvent.Affected.Add(line);
                        }
                    }
                    descrEvent.FromState = EnumOMEngineState.CalculatePaymentTerm;
                    break;
                case EnumOMEvent.SetGroupPayment:
                    foreach (var line in descrEvent.TargetGroup.Lines)
                    {
                        if (!line.IsBundlePack)
                        {
                            descrEvent.Affected.Add(line);
                        }
                    }
                    descrEvent.FromState = EnumOMEngineState.CalculatePaymentTerm;
                    break;
                case EnumOMEvent.SetLinePayment:
                    // A line payment change also affects the line's kit item lines and its kit
                    // item siblings, skipping bundle packs.
                    descrEvent.Affected.Add(descrEvent.TargetLine);
                    foreach (var line in descrEvent.TargetLine.GetKitItemLines())
                    {
                        if (!line.IsBundlePack)
                            descrEvent.Affected.Add(line);
                    }
                    foreach (var line in descrEvent.TargetLine.GetKitItemSiblings())
                    {
                        if (!line.IsBundlePack)
                            descrEvent.Affected.Add(line);
                    }
                    descrEvent.FromState = EnumOMEngineState.CalculatePaymentTerm;
                    break;
                case EnumOMEvent.SetOrderDiscount:
                    foreach (var line in VMOrder.SafeOrderLines)
                    {
                        // An order discount only reaches lines that can stack discounts.
                        if (!line.IsBundlePack && line.CanStackDiscounts())
                            descrEvent.Affected.Add(line);
                    }
                    descrEvent.FromState = EnumOMEngineState.CalculateNetAmounts;
                    break;
                case EnumOMEvent.SetOrderPayment:
                    foreach (var line in VMOrder.SafeOrderLines)
                    {
                        if (!line.IsBundlePack)
                            descrEvent.Affected.Add(line);
                    }
                    descrEvent.FromState = EnumOMEngineState.CalculatePaymentTerm;
                    break;

                case EnumOMEvent.DeleteLine:
                    // The product id is recorded in AddedProducts and _deletedId before DeleteLine
                    // runs; the remaining lines are then gathered and recalculated from list
                    // prices like a full recalculation.
                    VMOrder.AddedProducts.Add(descrEvent.TargetLine.Product.Product.id);
                    _deletedId = descrEvent.TargetLine.Product.Product.id;
                    DeleteLine(descrEvent.TargetLine, false);
                    foreach (var line in VMOrder.SafeOrderLines)
                    {
                        if (line.IsBundlePack)
                            continue;

                        descrEvent.Affected.Add(line);
                        descrEvent.Brands.Add(line.Product.Brand.id);
                        descrEvent.Groups.UnionWith(line.Product.GroupIds);
                    }
                    descrEvent.FromState = EnumOMEngineState.SetListPrice;
                    break;

                case EnumOMEvent.SetDeliveryDates:
                    foreach (var line in VMOrder.SafeOrderLines)
                    {
                        if (!line.IsBundlePack)
                            descrEvent.Affected.Add(line);
                    }
                    descrEvent.FromState = EnumOMEngineState.SetDescription;
                    break;

                default:
                    // Event types not listed start at Done.
                    descrEvent.FromState = EnumOMEngineState.Done;
                    break;
            }
        }

        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        private void getOrderRulesOnQty()
        {
            long qty = VMOrder.OrderLines.Sum(x => x.UseAmountForTotal() ? x.OrderLine.LineQuantity : 0);
            _order.order_total_quantity__v = qty;
            // The quantity discount and quantity payment terms are cleared before the early
            // return, so nothing stale remains when no rules apply or the order is empty.
            VMOrder.QtyDiscount = null;
            VMOrder.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.Quantity);

            if (!VMOrder.Rules.HasOrderQtyRules || VMOrder.OrderLines.Count == 0)
                return;

            long total = 0;
            foreach (var line in VMOrder.SafeOrderLines)
            {
                if (line.UseAmountForDiscount())
                {
                    total += line.OrderLine.LineQuantity;
                }
            }

            // Existing quantity cross-product rebates and percent-free cross-product rebates are
            // removed first and added again only if at least one line will not be discarded before
            // saving.
            RemoveCrossProductRebates(string.Empty, ComparisonType.Quantity, total);
            RemoveFreePercentCrossProductRebates(string.Empty);
            if (VMOrder.SafeOrderLines.Any(x => !x.OrderLine.DiscardBeforeSave()))
            {
                VMOrder.Rules.GetCrossProductDiscount(string.Empty, ComparisonType.Quantity, total);
                VMOrder.Rules.GetPercentFreeCrossProductDiscount(string.Empty, total);
            }

            // The discount and each payment term found for the total are told the total via
            // SetShowSuggestion.
            VMOrder.QtyDiscount = VMOrder.Rules.GetOrderQuantityDiscount(total);
            VMOrder.QtyDiscount?.SetShowSuggestion(total);
            foreach (var rule in VMOrder.Rules.GetOrderQuantityPaymentTerm(total))
            {
                VMOrder.PaymentTerms.Add(rule);
                rule.SetShowSuggestion(total);
            }
        }

        [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
        private void getOrderRulesOnListAmt()
        {
            decimal amount = 0;
            foreach (var line in VMOrder.SafeOrderLines)
            {
                if (line.UseAmountForTotal())
                {
                    amount += line.OrderLine.list_amount__v;
                }
            }
            // Stores the sum of list amounts for lines counted in totals, before any rule check.
            _order.order_list_amount__v = amount;
            VMOrder.ListAmtDiscount = null;
            VMOrder.PaymentTerms.RemoveWhere(x => x.ComparisonType == ComparisonType.ListValue);

            // The list-value discount and payment terms were reset above, so an early return
            // leaves no order-level list-value rules.
            if (!VMOrder.Rules.HasOrderListAmtRules || VMOrder.OrderLines.Count == 0)
                return;

            decimal total = 0;
            foreach (var line in VMOrder.SafeOrderLines)
            {
                if (line.UseAmountForDiscount())
                {
                    total += line.OrderLine.list_amount__v;
                }
            }

            // Rebates for the list-value comparison are removed, then recalculated only if some
            // line will be kept on save.
            RemoveCrossProductRebates(string.Empty, ComparisonType.ListValue, total);
            if (VMOrder.SafeOrderLines.Any(x => !x.OrderLine.DiscardBeforeSave()))
                VMOrder.Rules.GetCrossProductDiscount(string.Empty, ComparisonType.ListValue, total);

            VMOrder.ListAmtDiscount = VMOrder.Rules.GetOrderListValueDiscount(total);
            VMOrder.ListAmtDiscount?.SetShowSuggestion(total);
            foreach (var rule in VMOrder.Rules.GetOrderListValuePaymentTerm(total))
            {
                VMOrder.PaymentTerms.Add(rule);
                rule.SetShowSuggestion(total);
            }
        }

        #endregion private
    }
}
