/*
 * Collects the state for one brand within an order: quantity and amount totals, the discount and
 * payment rules that apply, and the payment choices offered for that brand. The constructor that
 * takes a VMOrder copies the order's payment values into PaymentOptions and ties their changes to
 * ShowPaymentOptions, which also depends on whether the order is recalculating. SaveRuleIds takes
 * a snapshot of the current rule and payment term ids. ResetOverrideDiscounts and
 * ResetOverridePayments later compare the live sets against that snapshot to report whether they
 * changed since. PaymentOption takes its identity from its Name, so options with equal names
 * collapse in hashed collections.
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
    public class OrderBrand : TortenexObservableObject
    {
        /// <summary>
        /// Set only by the VMOrder constructor; ShowPaymentOptions reads it, so an instance built
        /// with the parameterless constructor must not evaluate that property.
        /// </summary>
        private VMOrder _vmOrder;

        public MProduct Brand { get; set; }

        public long Quantity { get; set; }

        public decimal ListAmount { get; set; }

        public decimal DiscountRule { get; set; }

        public decimal Discount { get; set; }

        public string BestPriceCategory;

        public string Description { get; set; }

        public string PaymentDescription { get; set; }

        public string Suggestion { get; set; }

        public string PaymentSuggestion { get; set; }

        public OrderRule QtyLimit { get; set; }

        public OrderRule ListAmtLimit { get; set; }

        public OrderRule NetAmtLimit { get; set; }

        public bool HasAnyQtyRules { get; set; }

        public bool HasAnyListAmtRules { get; set; }

        public bool HasAnyNetAmtRules { get; set; }

        /// <summary>
        /// Snapshots filled by SaveRuleIds; they hold ids only, so live rules are matched against
        /// them by id, not by object.
        /// </summary>
        public HashSet<string> DiscountRuleIds = new HashSet<string>();
        public HashSet<string> PaymentRuleIds = new HashSet<string>();

        private HashSet<OrderRule> _rules = new HashSet<OrderRule>();
        private HashSet<OrderRule> _paymentTerms = new HashSet<OrderRule>();
        private HashSet<VMOrderLine> _lines = new HashSet<VMOrderLine>();

        private bool _showPaymentOptions;
        private string _payment = string.Empty;
        private string _paymentRule = string.Empty;

        public OrderBrand()
        {
        }

        public OrderBrand(VMOrder order)
        {
            _vmOrder = order;

            // Starts at 1 here, whereas the parameterless constructor leaves it at 0.
            MaxDiscountOverride = 1;

            // The options are copied into a new collection, so later changes to it do not reach
            // order.TortenexPaymentValues. Adding or removing an option refreshes
            // ShowPaymentOptions.
            PaymentOptions = new ObservableCollection<PaymentOption>(order.TortenexPaymentValues);
            PaymentOptions.CollectionChanged += (s,arg) =>
            {
                UpdateShowPaymentOptions();
            };
        }
        
        public HashSet<OrderRule> Rules
        {
            get { return _rules; }
        }

        public HashSet<OrderRule> PaymentTerms
        {
            get { return _paymentTerms; }
        }

        public HashSet<VMOrderLine> Lines
        {
            get { return _lines; }
        }

        public ObservableCollection<PaymentOption> PaymentOptions { get; set; }

        public string Payment
        {
            get => this._payment;
            set
            {
                // Change notification fires only when the value differs, so assigning the same
                // payment again raises nothing; PaymentRule below works the same way.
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

        public decimal MaxDiscountOverride { get; set; }

        public bool ShowPaymentOptions
        {        
            get {
                // False while the order is recalculating or when no option is available; option
                // edits refresh it through the constructor's handler, but a change to Recalculate
                // needs an explicit UpdateShowPaymentOptions call.
                return !_vmOrder.Recalculate && PaymentOptions.Count > 0;
            }
        }

        public void UpdateShowPaymentOptions()
        {
            RaisePropertyChanged(nameof(ShowPaymentOptions));
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        public override string ToString()
        {
            // Starts from the brand's text, so Brand must be set; discount rule names come before
            // payment term names, each followed by "; ", in the sets' enumeration order.
            StringBuilder sb = new(Brand.ToString());

            foreach (OrderRule rule in this.Rules)
            {
                sb.Append(rule.name__v).Append("; ");
            }

            foreach (OrderRule rule in this.PaymentTerms)
            {
                sb.Append(rule.name__v).Append("; ");
            }

            return sb.ToString();
        }

        public void SaveRuleIds()
        {
            // Clearing before the union makes each snapshot hold only the current ids, dropping
            // those of rules removed since the last save.
            this.DiscountRuleIds.Clear();            
            this.DiscountRuleIds.UnionWith(this.Rules.Select(x => x.id));

            this.PaymentRuleIds.Clear();
            this.PaymentRuleIds.UnionWith(this.PaymentTerms.Select(x => x.id));
        }
    
        public bool ResetOverrideDiscounts()
        {
            // A count difference returns true at once; otherwise, for example, a snapshot {A, B}
            // against current rules A and C gives equal counts of 2, but C is not in the snapshot,
            // so the method returns true.
            if (this.Rules.Count != this.DiscountRuleIds.Count)
            {
                return true;
            }

            return this.Rules.FirstOrDefault(x => !this.DiscountRuleIds.Contains(x.id)) != null;
        }

        public bool ResetOverridePayments()
        {
            if (this.PaymentTerms.Count != this.PaymentRuleIds.Count)
            {
                return true;
            }

            // Same test as ResetOverrideDiscounts, applied to the payment terms against
            // PaymentRuleIds.
            return this.PaymentTerms.FirstOrDefault(x => !this.PaymentRuleIds.Contains(x.id)) != null;
        }
    }

    public class PaymentOption : IComparable<PaymentOption>
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public PaymentOption() { }

        public PaymentOption(string name, string label)
        {
            this.Name = name;
            this.Label = label;
        }

        public int CompareTo(PaymentOption other)
        {
            // Orders by Name using the culture-sensitive string comparison; both this option and
            // other, and this Name, must be non-null.
            return this.Name.CompareTo(other.Name);
        }

        public override bool Equals(object obj)
        {
            // Two options are equal when their names match exactly, whatever their labels; any
            // other object falls back to reference equality.
            if (obj is PaymentOption)
            {
                return this.Name == (obj as PaymentOption).Name;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the Name to agree with Equals, so options stored in sets or used as
            // dictionary keys need a non-null Name.
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.Label;
        }
    }
}
