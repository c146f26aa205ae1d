/*
 * Plain data holders for sample limits on a call: per-user and per-account limit data, the product
 * ids on the call, single product limits, and the quantity and amount pairs that make up a limit.
 * ProductSampleLimitData holds one SampleLimitData for the user and a map from AccountKey to
 * SampleLimitData. Each SampleLimitData groups lists of QuantityAmount by limit type. AccountKey
 * and QuantityAmount override Equals so they compare by value.
 */
using System.Collections.Generic;

namespace SeltaVo.ViewModel.Call
{
    public class ProductSampleLimitData
    {
        /// <summary>
        /// Keyed by AccountKey, whose equality uses only Id, so two keys with the same Id but
        /// different names reach the same entry.
        /// </summary>
        private readonly Dictionary<AccountKey, SampleLimitData> _accountSampleLimitMapping
            = new Dictionary<AccountKey, SampleLimitData>();


        /// <summary>
        /// A set, so adding the same product id twice keeps a single entry.
        /// </summary>
        private readonly ISet<string> _productsOnCall = new HashSet<string>();

        public SampleLimitData UserSampleLimitData { get; set; }


        public Dictionary<AccountKey, SampleLimitData> AccountSampleLimitMapping
        {
            get { return _accountSampleLimitMapping; }
        }

        public ISet<string> ProductsOnCall
        {
            get { return _productsOnCall; }
        }
    }

    public class SampleLimitData
    {
        /// <summary>
        /// No list exists for a limit type until a caller adds one, so a lookup on a new type must
        /// create the list first.
        /// </summary>
        private readonly IDictionary<VSampleLimitType, List<QuantityAmount>> _prodSampleLimits
            = new Dictionary<VSampleLimitType, List<QuantityAmount>>();

        private readonly IList<string> _products = new List<string>();



        public long Quantity { get; set; }

        public decimal? Amount { get; set; }


        public IDictionary<VSampleLimitType, List<QuantityAmount>> ProdSampleLimits
        {
            get { return _prodSampleLimits; }
        }

        public IList<string> Products
        {
            get { return _products; }
        }
    }

    public class ProductSampleLimit
    {
        private readonly List<string> _products = new List<string>();

        public string ProductId { get; set; }

        public long? Quantity { get; set; }

        public decimal? Amount { get; set; }

        public bool IsTemplate { get; set; }

        public bool IsPerCall { get; set; }

        public string AccountName { get; set; }

        public string AccountId { get; set; }

        public long? RemainingQuantity { get; set; }

        public decimal? RemainingAmount { get; set; }

        public bool IsHardLimit { get; set; }

        public bool Overlimit { get; set; }

        public List<string> Products
        {
            get { return _products; }
        }
    }

    public class AccountKey
    {
        public string Id { get; set; }

        public string FormattedName { get; set; }

        public string AccountType { get; set; }

        /// <summary>
        /// Hashes Id only; a null and an empty Id share a hash code yet stay unequal in Equals,
        /// which is allowed because only equal keys must share hashes.
        /// </summary>
        public override int GetHashCode()
        {
            if (!string.IsNullOrEmpty(Id))
            {
                return Id.GetHashCode();
            }
            return string.Empty.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var account = obj as AccountKey;
            if (account == null)
            {
                return false;
            }
            // Only Id decides equality; FormattedName and AccountType are ignored, and two null
            // Ids count as equal.
            return string.Equals(Id, account.Id);
        }
    }

    public class QuantityAmount
    {
        public long? Quantity { get; set; }

        public decimal? Amount { get; set; }

        public bool IsHardLimit { get; set; }

        /// <summary>
        /// Compares all three members by value; nullable Equals treats two nulls as equal, so
        /// Quantity null, Amount null, IsHardLimit false equals another with the same three values.
        /// </summary>
        public override bool Equals(object obj)
        {
            var quantityAmount = obj as QuantityAmount;
            if (quantityAmount == null)
            {
                return false;
            }
            return this.Quantity.Equals(quantityAmount.Quantity) && this.Amount.Equals(quantityAmount.Amount) && this.IsHardLimit.Equals(quantityAmount.IsHardLimit);
        }
    }
}
