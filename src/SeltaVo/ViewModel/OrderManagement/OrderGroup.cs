/*
 * Holds the totals, discount and payment rules, order lines and payment choice for one product
 * group in a VMOrder. The VMOrder constructor copies the order's payment values into
 * PaymentOptions and raises the ShowPaymentOptions notice whenever that collection changes.
 * ShowPaymentOptions also reads the order's Recalculate flag, and it needs both fields that only
 * that constructor sets. SaveRuleIds snapshots the current rule ids, and ResetOverrideDiscounts
 * and ResetOverridePayments later compare the rules against that snapshot, so the snapshot has to
 * be taken first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;
using System;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.OrderManagement
{
    /// <summary>
    /// The group counterpart of OrderBrand. The saved ids and the override checks only apply when
    /// the group is pricing bound.
    /// </summary>
    public class OrderGroup : TortenexObservableObject
    {
        /// <summary>
        /// The owning order. Within this class it is read only by ShowPaymentOptions, for its
        /// Recalculate flag.
        /// </summary>
        private VMOrder _order;

        internal MProduct Group { get; set; }

        internal long Quantity { get; set; }

        internal decimal ListAmount { get; set; }

        internal decimal DiscountRule { get; set; }

        internal decimal Discount { get; set; }

        internal string Description { get; set; }

        internal string PaymentDescription { get; set; }

        internal string Suggestion { get; set; }

        internal string PaymentSuggestion { get; set; }

        internal OrderRule QtyLimit { get; set; }

        internal OrderRule ListAmtLimit { get; set; }

        internal OrderRule NetAmtLimit { get; set; }

        internal bool HasAnyQtyRules { get; set; }

        internal bool HasAnyListAmtRules { get; set; }

        internal bool HasAnyNetAmtRules { get; set; }

        /// <summary>
        /// These are filled only by SaveRuleIds, and they stay empty until it runs for a pricing
        /// bound group.
        /// </summary>
        internal HashSet<string> DiscountRuleIds = new HashSet<string>();
        internal HashSet<string> PaymentRuleIds = new HashSet<string>();

        private HashSet<OrderRule> _rules = new HashSet<OrderRule>();
        private HashSet<OrderRule> _paymentTerms = new HashSet<OrderRule>();
        private HashSet<VMOrderLine> _lines = new HashSet<VMOrderLine>();

        private bool _showPaymentOptions;
        private string _payment = string.Empty;
        private string _paymentRule = string.Empty;

        public OrderGroup()
        {
        }

        /// <summary>
        /// The order must not be null, because its TortenexPaymentValues are read straight away.
        /// </summary>
        public OrderGroup(VMOrder order)
        {
            _order = order;

            // A group has no override limit until one is set. For a brand the default is 1.
            MaxDiscountOverride = null;

            PaymentOptions = new ObservableCollection<PaymentOption>(order.TortenexPaymentValues);
            // Only adding, removing, replacing or clearing options fires this handler. A change to
            // a property of an existing option does not fire it.
            PaymentOptions.CollectionChanged += (s,arg) =>
            {
                UpdateShowPaymentOptions();
            };
        }

        internal HashSet<OrderRule> Rules
        {
            get { return _rules; }
        }

        internal HashSet<OrderRule> PaymentTerms
        {
            get { return _paymentTerms; }
        }

        internal HashSet<VMOrderLine> Lines
        {
            get { return _lines; }
        }

        public ObservableCollection<PaymentOption> PaymentOptions { get; set; }

        public bool ShowPaymentOptions
        {
            // Recalculate is read on every get, so a change to that flag reaches bindings only
            // when UpdateShowPaymentOptions is called.
            get => !_order.Recalculate &&
                PaymentOptions.Count > 0;
        }

        public string Payment
        {
            get => this._payment;
            set
            {
                // PropertyChanged is raised only when the value actually changes, so setting the
                // same string again does not notify anyone.
                if (this._payment != value)
                {
                    this._payment = value;
                    RaisePropertyChanged(nameof(Payment));
                }
            }
        }

        public string PaymentRule
        {
            get => this._paymentRule;
            set
            {
                if (this._paymentRule != value)
                {
                    this._paymentRule = value;
                    RaisePropertyChanged(nameof(PaymentRule));
                }
            }
        }

        internal decimal? MaxDiscountOverride { get; set; }

        public override string ToString()
        {
            // Group must be set. For example, a group with rules A and B and no payment terms
            // gives the group text followed by "A; B; ".
            StringBuilder sb = new(this.Group.ToString());

            foreach (OrderRule rule in this.Rules)
            {
                sb.Append(rule.ToString()).Append("; ");
            }

            foreach (OrderRule rule in this.PaymentTerms)
            {
                sb.Append(rule.ToString()).Append("; ");
            }

            return sb.ToString();
        }

        internal void SaveRuleIds()
        {
            // Groups that are not pricing bound keep their previous snapshot, which is empty
            // unless set earlier.
            if (!this.Group.pricing_bound__v)
            {
                return;
            }

            // The set is cleared before the union, so ids of rules removed since the last snapshot
            // are not kept.
            this.DiscountRuleIds.Clear();
            this.DiscountRuleIds.UnionWith(this.Rules.Select(x => x.id));

            this.PaymentRuleIds.Clear();
            this.PaymentRuleIds.UnionWith(this.PaymentTerms.Select(x => x.id));
        }
    
        internal bool ResetOverrideDiscounts()
        {
            // Groups that are not pricing bound never report a changed rule set.
            if (!this.Group.pricing_bound__v)
            {
                //should never be here so return false
                return false;
            }

            // The same count-then-membership check as OrderBrand uses for sets of unique ids.
            if (this.Rules.Count != this.DiscountRuleIds.Count)
            {
                return true;
            }

            // For example, a snapshot of {r1, r2} and current rules {r1, r3} have equal counts.
            // Because r3 is missing from the snapshot, this returns true.
            return this.Rules.FirstOrDefault(x => !this.DiscountRuleIds.Contains(x.id)) != null;
        }

        internal bool ResetOverridePayments()
        {
            if (!this.Group.pricing_bound__v)
            {
                //should never be here so return false
                return false;
            }

            // The operands are in the other order than in the discount check, which gives the same
            // result.
            if (this.PaymentRuleIds.Count != this.PaymentTerms.Count)
            {
                return true;
            }

            return this.PaymentTerms.FirstOrDefault(x => !this.PaymentRuleIds.Contains(x.id)) != null;
        }

        /// <summary>
        /// This raises only the notice. The value itself is worked out again from Recalculate and
        /// PaymentOptions.Count when it is read.
        /// </summary>
        public void UpdateShowPaymentOptions()
        {
            RaisePropertyChanged(nameof(ShowPaymentOptions));
        }
    }
}
