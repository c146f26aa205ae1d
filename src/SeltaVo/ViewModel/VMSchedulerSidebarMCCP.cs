/*
 * Keeps one process-wide cache of MCCP cycle plans and cycles as object trees loaded from
 * RepoMCCP, and answers lookups over them. Plans nest targets, channels and products, and each
 * child keeps a reference to its parent, so account and channel ids can be read upward. Cycles
 * nest channels and products without back links. Every constructor loads its children at once, so
 * building one plan fetches its whole subtree. RefreshMCCPData clears and rebuilds both lists. The
 * lookups read only these lists, except GetCyclePlanProductForCyclePlanPerAccount, which queries
 * the repository, and GetProductName, which may query a product service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Model.MCCP;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel
{
    public class VMSchedulerSidebarMCCP
    {
        /// <summary>
        /// The static initializer builds the single instance, and the private constructor loads all
        /// MCCP data through it before first use.
        /// </summary>
        public static VMSchedulerSidebarMCCP Instance { get; } = new VMSchedulerSidebarMCCP();
        public List<McCyclePlan> Plans { get; } = new List<McCyclePlan>();
        public List<McCycle> Cycles { get; } = new List<McCycle>();
        private VMSchedulerSidebarMCCP()
        {
            RefreshMCCPData();
        }

        /// <summary>
        /// Both lists are cleared before the enabled check, so a refresh with MCCP turned off
        /// leaves them empty rather than holding stale data.
        /// </summary>
        public void RefreshMCCPData()
        {
            Plans.Clear();
            Cycles.Clear();

            if (!IsMCCPEnabled)
            {
                return;
            }

            var mCyclePlans = RepoMCCP.GetMCCyclePlans();
            if (mCyclePlans != null && mCyclePlans.Any())
            {
                // Each repository item is unwrapped through its CyclePlan before being built into
                // a tree, and building a tree fetches all of that plan's targets, channels and
                // products.
                Plans.AddRange(mCyclePlans.Select(p => new McCyclePlan(p.CyclePlan)));
            }

            var mcCycles = RepoMCCP.GetMCCycles();
            if (mcCycles != null && mcCycles.Any())
            {
                Cycles.AddRange(mcCycles.Select(c => new McCycle(c)));
            }
        }

        /// <summary>
        /// The setting is read on every call; only "true" in any letter case enables the feature,
        /// and null or any other value disables it.
        /// </summary>
        public static bool IsMCCPEnabled => string.Equals(ServiceLocator.Current.GetInstance<ITortenexSettingsProvider>().ProfileTortenexSettings.enable_adv_cycpln_scheduling__v, "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns null for a blank account or plan id, for an unknown plan, or when no target's
        /// target__v equals accountId.
        /// </summary>
        public McCyclePlanTarget GetTargetByAccountId(string accountId, string planId)
        {
            if(string.IsNullOrWhiteSpace(accountId) || string.IsNullOrWhiteSpace(planId))
            {
                return null;
            }
            var plan = Plans.FirstOrDefault(p => p.Id == planId);
            if(plan == null)
            {
                return null;
            }
            return plan.Targets.FirstOrDefault(target => target.AccountId == accountId);
        }

        /// <summary>
        /// Unlike GetTargetByAccountId, a blank productId throws instead of returning null. The
        /// search runs over every product of every channel of every target in the plan and returns
        /// the underlying model of the first match.
        /// </summary>
        public MMCCyclePlanProduct GetProduct(string productId, string planId)
        {
            if (string.IsNullOrWhiteSpace(productId))
            {
                throw new ArgumentException("productId must not be empty.", nameof(productId));
            }

            var plan = Plans.FirstOrDefault(p => p.Id == planId);
            if(plan == null)
            {
                return null;
            }
            return plan.Targets
                .SelectMany(target => target.Channels)
                .SelectMany(channel => channel.Products)
                .FirstOrDefault(p => p.Id == productId)?.Model;
        }

        public List<McCycleChannel> GetMcCycleChannels(string cycle__v)
        {
            var cycle = Cycles.FirstOrDefault(c => c.Model.id == cycle__v);
            // For a known cycle the cached list itself is returned, so changes a caller makes to
            // it change the cache.
            return cycle?.Channels ?? new List<McCycleChannel>();
        }

        public McCycleChannel GetMcCycleChannel(string cycle__v, string channelId)
        {
            var cycle = Cycles.FirstOrDefault(c => c.Model.id == cycle__v);
            if(cycle == null)
            {
                return null;
            }
            return cycle.Channels.FirstOrDefault(ch => ch.Model.id == channelId);
        }

        public McCycleChannel GetMcCycleChannel(string channelId)
        {
            // Searches the channels of all cycles and returns the first one whose id matches, or
            // null.
            return this.Cycles.SelectMany(c => c.Channels).FirstOrDefault(ch => ch.Model.id == channelId);
        }

        public McCyclePlanChannel GetMcCyclePlanChannel(string channelId)
        {
            // Searches the channels of all targets in all plans, which gives the same answer as
            // the cycle-scoped overload when channel ids are unique.
            return this.Plans.SelectMany(p => p.Targets.SelectMany(target => target.Channels)).FirstOrDefault(ch => ch.Model.id == channelId);
        }

        public List<McCyclePlanTarget> GetTargets(string planId)
        {
            var plan = Plans.FirstOrDefault(p => p.Id == planId);
            return plan?.Targets ?? new List<McCyclePlanTarget>();
        }

        public List<McCyclePlanChannel> GetChannels(string planId)
        {
            var plan = Plans.FirstOrDefault(p => p.Id == planId);
            // Builds a new flattened list on each call, so callers may change it freely.
            return plan?.Targets?.SelectMany(target => target.Channels)?.ToList() ?? new List<McCyclePlanChannel>();
        }

        public List<McCyclePlanProduct> GetMcCyclePlanProducts(string planId)
        {
            var plan = Plans.FirstOrDefault(p => p.Id == planId);
            return plan?.Targets?.SelectMany(target => target.Channels)?.SelectMany(channel => channel.Products)?.ToList() ?? new List<McCyclePlanProduct>();
        }

        /// <summary>
        /// Keeps plan products whose channel's cycle_channel__v equals channelId, fetches their
        /// cycle products in one repository call, then pairs each plan product with its cycle
        /// product when that product's product__v equals productId. For example, plan products
        /// pointing to cycle products C1, C1 and C2 lead to a single lookup of [C1, C2]; if only C2
        /// refers to productId, one pair is returned.
        /// </summary>
        public List<(McCyclePlanProduct, McCycleProduct)> GetCyclePlanProductForCyclePlanPerAccount(string cyclePlanId, string channelId, string productId)
        {
            List<McCyclePlanProduct> productList = GetMcCyclePlanProducts(cyclePlanId);
            if(productList == null || productList.Count == 0)
            {
                return new List<(McCyclePlanProduct, McCycleProduct)>();
            }

            // channelId is compared with the cycle channel that a plan channel points to, not with
            // the plan channel's own id.
            productList = productList.Where(x => x.Model != null && !string.IsNullOrEmpty(x.Model.cycle_product__v) && x.Channel?.Model?.cycle_channel__v == channelId).ToList();

            if(productList == null || productList.Count == 0)
            {
                return new List<(McCyclePlanProduct, McCycleProduct)>();
            }

            var cycleProducts = RepoMCCP.GetCycleProductsByCycleProductIds(productList.Select(x => x.Model.cycle_product__v).Distinct().ToList());
            var result = new List<(McCyclePlanProduct, McCycleProduct)>();
            foreach (var cpp in productList)
            {
                var cp = cycleProducts.FirstOrDefault(x => x.id == cpp.Model.cycle_product__v);
                // A plan product whose cycle product was not returned gives a null cp, which does
                // not match a non-null productId.
                if (cp?.product__v == productId)
                {
                    result.Add((cpp, new McCycleProduct(cp)));
                }
            }

            return result;
        }

        public List<McCyclePlanProduct> GetProductsByAccountId(string accountId)
        {
            // Collects products from the matching targets across all plans, so one account can
            // yield products from several plans.
            return Plans
                .SelectMany(plan => plan.Targets)
                .Where(target => target.AccountId == accountId)
                .SelectMany(target => target.Channels)
                .SelectMany(channel => channel.Products)
                .ToList() ?? new List<McCyclePlanProduct>();
        }
    }

    
    /// <summary>
    /// Construction loads only the cycle's channels whose channel object is "call2__v", and each of
    /// those channels loads its products.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("McCycle: {Model.name__v} (Channels: {Channels.Count})")]
    public class McCycle
    {
        public MMCCycle Model { get; }
        public List<McCycleChannel> Channels { get; set; } = new List<McCycleChannel>();

        public McCycle(MMCCycle model)
        {
            this.Model = model;

            var data = RepoMCCP.GetMCCycleChannelsByCycleAndChannelObject(model.id, "call2__v");


            Channels.AddRange(data.Select(c => new McCycleChannel(c)));
        }
    }

    [System.Diagnostics.DebuggerDisplay("McCycleChannel: {Model.name__v} (Products: {Products.Count})")]
    public class McCycleChannel
    {
        public MMCCycleChannel Model { get; }
        public List<McCycleProduct> Products { get; set; } = new List<McCycleProduct>();
        /// <summary>
        /// All cycle products for the channel are fetched when the channel is constructed.
        /// </summary>
        public McCycleChannel(MMCCycleChannel model)
        {
            this.Model = model;

            var data = RepoMCCP.GetAllMMCCycleProductsForMcCycleChannel(model.id);

            Products.AddRange(data.Select(p => new McCycleProduct(p)));
        }
    }

    [System.Diagnostics.DebuggerDisplay("McCycleProduct: {Model.name__v}")]
    public class McCycleProduct
    {
        public MMCCycleProduct Model { get; }
        public McCycleProduct(MMCCycleProduct model)
        {
            this.Model = model;
        }

        /// <summary>
        /// Tries the referenced product record's DisplayName first, then a product service lookup
        /// by product__v, then Model.Name. Any exception falls back to name__v, and a null Model
        /// gives null.
        /// </summary>
        public string GetProductName()
        {
            try
            {
                if (Model.References != null && Model.References.TryGetValue("product__vr", out Model.SObject product))
                {
                    if (product is Model.MProduct mProduct)
                    {
                        return mProduct.DisplayName;
                    }
                }

                if (!string.IsNullOrWhiteSpace(Model.product__v))
                {
                    var conn = ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Services.IDataBaseService>().MainDbConn;
                    return MelneDor.Common.Applications.Services.ProductServiceFactory.GetProductService(conn, "MCCPServiceId", true).GetProductName(Model.product__v);
                }

                return Model.Name;
            }
            catch (Exception)
            {
                return Model?.name__v;
            }
        }
    }

    [System.Diagnostics.DebuggerDisplay("McCyclePlan: {Model.name__v} (Targets: {Targets.Count})")]
    public class McCyclePlan
    {
        public MMCCyclePlan Model { get; }
        public string Id => Model.id;
        public List<McCyclePlanTarget> Targets { get; set; } = new List<McCyclePlanTarget>();

        public McCyclePlan(MMCCyclePlan plan)
        {
            this.Model = plan;

            var data = RepoMCCP.GetTargets(plan.id);
            // Passing this gives each target its parent, so PlanId can be read without a lookup.
            Targets.AddRange(data.Select(t => new McCyclePlanTarget(t, this)));
        }
    }

    [System.Diagnostics.DebuggerDisplay("McCyclePlanTarget: Target: {Model.name__v} (Plan: {PlanId} Channels: {Channels.Count})")]
    public class McCyclePlanTarget
    {
        public MMCCyclePlanTarget Model { get; }
        public string Id => Model.id;
        public string PlanId => Plan.Id;
        public string AccountId => Model.target__v;
        public McCyclePlan Plan { get; set; } = null;
        public List<McCyclePlanChannel> Channels { get; set; } = new List<McCyclePlanChannel>();

        public McCyclePlanTarget(MMCCyclePlanTarget model, McCyclePlan plan)
        {
            this.Model = model;
            Plan = plan;
            // Plan is assigned before this call, and each channel built here receives this target
            // as its parent.
            var data = RepoMCCP.GetMCCPChannels(Model.id);

            Channels.AddRange(data.Select(c => new McCyclePlanChannel(c, this)));
        }
    }

    [System.Diagnostics.DebuggerDisplay("McCyclePlanChannel: Channel: {Model.name__v} (Target: {TargetId} Products: {Products.Count})")]
    public class McCyclePlanChannel
    {
        public MMCCyclePlanChannel Model { get; }
        public string Id => Model.id;
        public string TargetId => Target.Id;
        public string AccountId => Target.Model.target__v;
        public McCyclePlanTarget Target { get; set; } = null;
        public List<McCyclePlanProduct> Products { get; set; } = new List<McCyclePlanProduct>();

        public McCyclePlanChannel(MMCCyclePlanChannel model, McCyclePlanTarget target)
        {
            this.Model = model;
            // Target must be set before the repository call, because TargetId reads Target.Id.
            Target = target;
            var data = RepoMCCP.GetMCCPProductsByChannelAndTarget(Id, TargetId);

            Products.AddRange(data.Select(p => new McCyclePlanProduct(p, this)));
        }
    }

    [System.Diagnostics.DebuggerDisplay("McCyclePlanProduct {Model.Name}")]
    public class McCyclePlanProduct
    {
        public MMCCyclePlanProduct Model;
        public string Id => Model.id;
        public string ChannelId => Channel.Id;
        /// <summary>
        /// Reads upward through Channel and then Target, so it needs both parent links to be set.
        /// </summary>
        public string AccountId => Channel.Target.Model.target__v;

        public McCyclePlanChannel Channel { get; set; } = null;

        public McCyclePlanProduct(MMCCyclePlanProduct product, McCyclePlanChannel channel)
        {
            this.Model = product;
            Channel = channel;
        }
    }
}
