/*
 * Builds per-product sample limit data for a user and for accounts, then asks
 * VMCallUtils.FindMostRestrictiveLimit which limit to report, with no call samples given. Limits
 * records the quantity and amount entered together with each limit's type, quantity, amount and
 * hard flag; Product places the user's data and each account's data under one product key. The
 * tests check the remaining quantity or amount, the per-call and hard flags, and whether the entry
 * is over the limit, once counting all limits and once only hard ones.
 */
using SeltaVo.ViewModel.Call;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The call report's sample limit check: of the user's and the accounts' limits on a product,
    /// the tightest one is reported, and it is over the limit when more was entered than remains.
    /// </summary>
    public class SampleLimitRulesTests
    {
        /// <summary>
        /// Quantity and amount are what was entered; each tuple adds a QuantityAmount to the list
        /// for its limit type, and tuples of the same type share one list, created on first use.
        /// </summary>
        private static SampleLimitData Limits(long quantity, decimal? amount, params (VSampleLimitType Type, long? Qty, decimal? Amt, bool Hard)[] limits)
        {
            var data = new SampleLimitData { Quantity = quantity, Amount = amount };
            foreach (var l in limits)
            {
                if (!data.ProdSampleLimits.TryGetValue(l.Type, out var list))
                {
                    data.ProdSampleLimits[l.Type] = list = new List<QuantityAmount>();
                }
                list.Add(new QuantityAmount { Quantity = l.Qty, Amount = l.Amt, IsHardLimit = l.Hard });
            }
            return data;
        }

        /// <summary>
        /// Every account is keyed by an AccountKey with its id and a formatted name; the result
        /// holds this one product under the key P1.
        /// </summary>
        private static Dictionary<string, ProductSampleLimitData> Product(SampleLimitData user, params (string Account, SampleLimitData Data)[] accounts)
        {
            var product = new ProductSampleLimitData { UserSampleLimitData = user };
            foreach (var a in accounts)
            {
                product.AccountSampleLimitMapping[new AccountKey { Id = a.Account, FormattedName = a.Account + " name" }] = a.Data;
            }
            return new Dictionary<string, ProductSampleLimitData> { ["P1"] = product };
        }

        [Fact]
        public void The_tightest_limit_is_reported_and_soft_limits_drop_out_when_only_hard_ones_count()
        {
            // Five entered against a hard product limit of 10 and a soft per-call limit of 4 with
            // an amount of 1; no amount was entered.
            var user = Limits(5, null, (VSampleLimitType.UserProduct, 10, null, true), (VSampleLimitType.UserProductPerCall, 4, 1m, false));
            var data = Product(user);

            // No amount was entered: the amount limit reports nothing.
            var all = Assert.Single(VMCallUtils.FindMostRestrictiveLimit(data, Array.Empty<CallSample>(), false));
            // Counting all limits, the per-call 4 is tighter than 10, and 5 is more than 4, so the
            // soft per-call limit is reported as over.
            Assert.Equal((4L, true, true, false), (all.RemainingQuantity.Value, all.IsPerCall, all.Overlimit, all.IsHardLimit));
            var hard = Assert.Single(VMCallUtils.FindMostRestrictiveLimit(data, Array.Empty<CallSample>(), true));
            // Counting only hard limits, the per-call limit drops out; 10 remain and 5 does not
            // exceed them.
            Assert.Equal((10L, false, false, true), (hard.RemainingQuantity.Value, hard.IsPerCall, hard.Overlimit, hard.IsHardLimit));

            // Exactly what remains is within the limit.
            var exact = Assert.Single(VMCallUtils.FindMostRestrictiveLimit(Product(Limits(10, null, (VSampleLimitType.UserProduct, 10, null, true))), Array.Empty<CallSample>(), false));
            // Ten entered against 10 remaining is not over: only entering strictly more than
            // remains counts as over the limit.
            Assert.False(exact.Overlimit);
        }

        [Fact]
        public void An_account_limit_counts_only_when_tighter_and_then_replaces_the_users_limit()
        {
            // The user entered 5 units worth 50 against a hard user limit of 10 units and 100.
            var user = Limits(5, 50m, (VSampleLimitType.UserProduct, 10, 100m, true));
            // AC1's limit of 3 and 40 is tighter than the user's, AC2's 12 and 200 is looser, and
            // AC3 has no limits at all.
            var data = Product(user,
                ("AC1", Limits(5, 50m, (VSampleLimitType.AccountProduct, 3, 40m, true))),
                ("AC2", Limits(5, 50m, (VSampleLimitType.AccountProduct, 12, 200m, true))),
                ("AC3", Limits(5, 50m)));

            var found = VMCallUtils.FindMostRestrictiveLimit(data, Array.Empty<CallSample>(), false);

            // Every reported entry belongs to AC1: it is the only account tighter than the user,
            // and its limit replaces the user's instead of being reported next to it.
            Assert.All(found, f => Assert.Equal("AC1", f.AccountId));
            var quantity = Assert.Single(found, f => f.RemainingQuantity != null);
            // Quantity and amount come back as separate entries; 5 units against 3 remaining is
            // over.
            Assert.Equal((3L, true), (quantity.RemainingQuantity.Value, quantity.Overlimit));
            var amount = Assert.Single(found, f => f.RemainingAmount != null);
            // An amount of 50 against 40 remaining is over as well.
            Assert.Equal((40m, true), (amount.RemainingAmount.Value, amount.Overlimit));
        }
    }
}
