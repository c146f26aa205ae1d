/*
 * Represents an account tactic record stored as "account_tactic__v", linking an account, an
 * account plan, a product strategy and a product tactic. Those four link properties raise a change
 * notification when they change under ordinal comparison. The remaining data properties are plain
 * auto-properties that raise no notification. Editability combines a lazily cached calculated flag
 * with the base class rule.
 */
using System;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
    public class MAccountTactic : SObject, ISharingObject
    {
        string _account__v;
        string _account_plan__v;
        string _product_strategy__v;
        string _product_tactic__v;
        /// <summary>
        /// Filled on the first read of CalcEditable and then reused. Changes made later are not
        /// reflected.
        /// </summary>
        bool? _calcEditable;

        public MAccountTactic()
        {
            // Set the name of the persistent S Object
            base.SObjName = "account_tactic__v";
        }

        public string account__v
        {
            get
            {
                return _account__v;
            }
            set
            {
                if (!string.Equals(_account__v, value, StringComparison.Ordinal))
                {
                    _account__v = value;
                    RaisePropertyChanged("account__v");
                }
            }
        }

        public string account_plan__v
        {
            get
            {
                return _account_plan__v;
            }
            set
            {
                if (!string.Equals(_account_plan__v, value, StringComparison.Ordinal))
                {
                    _account_plan__v = value;
                    RaisePropertyChanged("account_plan__v");
                }
            }
        }

        #region Synchronized Data Properties
        /// <summary>
        /// Plain auto-properties: assigning complete__v, is_template__v, description__v, Product__c
        /// or type__v raises no change notification.
        /// </summary>
        public bool complete__v { get; set; }
        public bool is_template__v { get; set; }
        public string description__v { get; set; }
        public string Product__c { get; set; }
        /// <summary>
        /// Notifies under "product_strategy__v" when the linked strategy changes.
        /// </summary>
        public string product_strategy__v
        {
            get
            {
                return _product_strategy__v;
            }
            set
            {
                if (!string.Equals(_product_strategy__v, value, StringComparison.Ordinal))
                {
                    _product_strategy__v = value;
                    RaisePropertyChanged("product_strategy__v");
                }
            }
        }
        /// <summary>
        /// Notifies under "product_tactic__v" when the linked tactic changes.
        /// </summary>
        public string product_tactic__v
        {
            get
            {
                return _product_tactic__v;
            }
            set
            {
                if (!string.Equals(_product_tactic__v, value, StringComparison.Ordinal))
                {
                    _product_tactic__v = value;
                    RaisePropertyChanged("product_tactic__v");
                }
            }
        }
        public string type__v { get; set; }

        public bool CalcEditable
        {
            get
            {
                if (!_calcEditable.HasValue)
                {
                    _calcEditable = this.GetCalculatedEditable();
                }
                return _calcEditable.Value;
            }
        }


        public override bool IsEditable()
        {
            // Because of short-circuiting, base.IsEditable is consulted only when the calculated
            // flag is true.
            return this.CalcEditable && base.IsEditable();
        }
        #endregion
    }
}
