/*
 * Holds one expense line attached to a call, stored under expense__v and linked to its call
 * through call2__v. Every setter goes through SetProperty. IsDeleteable and IsEditable both return
 * false, so the record is read-only through this model.
 */
#define TRACE

using System;

namespace SeltaVo.Model
{
    public class MCallMultiExpense : SObject
    {
        public MCallMultiExpense()
        {
            this.SObjName = "expense__v";
        }

        private DateTime? _transactionDate;

        public DateTime? transaction_date__v
        {
            get
            {
                return _transactionDate;
            }

            set
            {
                SetProperty(ref _transactionDate, value);
            }
        }

        private string _description;

        public string description__v
        {
            get
            {
                return _description;
            }

            set
            {
                SetProperty(ref _description, value);
            }
        }

        /// <summary>
        /// Nullable, so an amount that was never entered stays distinct from zero.
        /// </summary>
        private decimal? _amount;

        public decimal? amount__v
        {
            get
            {
                return _amount;
            }

            set
            {
                SetProperty(ref _amount, value);
            }
        }

        private string _expenseType;

        public string expense_type__v
        {
            get
            {
                return _expenseType;
            }

            set
            {
                SetProperty(ref _expenseType, value);
            }
        }

        private string _call;

        public string call2__v
        {
            get
            {
                return _call;
            }

            set
            {
                SetProperty(ref _call, value);
            }
        }

        /// <summary>
        /// Deletion and editing are both refused unconditionally.
        /// </summary>
        public override bool IsDeleteable()
        {
            return false;
        }

        public override bool IsEditable()
        {
            return false;
        }
    }
}
