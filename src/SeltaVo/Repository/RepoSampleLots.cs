/*
 * Fetches sample lot, sample inventory and product records through the data service, and keeps
 * active lots owned by the current user in two static caches. Per-sample lookups fill one shared
 * dictionary keyed either by sample name or by product id, so both lookup modes write into the
 * same map. Each key is queried at most once until Clear runs. A key that returns no rows is
 * stored with an empty list, which marks it as loaded. A separate list caches every active lot
 * owned by the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Metadata;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;

namespace SeltaVo.Repository
{
    public class RepoSampleLots
    {
        /// <summary>
        /// Cache for the parameterless GetSampleLots; null means not loaded yet, and only Clear
        /// resets it.
        /// </summary>
        private static List<MSampleLot> _allSampleLots;

        /// <summary>
        /// Shared per-key cache: keys are sample__v values from name lookups and product__v values
        /// from id lookups, each mapped to its sorted lots.
        /// </summary>
        private static IDictionary<string, List<MSampleLot>> _sampleLots = new Dictionary<string, List<MSampleLot>>();

        /// <summary>
        /// Get all sample lots by product ids such as Product__c
        /// </summary>
        /// <param name="samples"></param>
        /// <param name="matchingId"></param>
        /// <returns></returns>
        public static IDictionary<string, List<MSampleLot>> GetSampleLots(IEnumerable<string> samples, bool matchingId = false)
        {
            // Collects the keys not yet cached, loads them with one query, then copies each cached
            // list into the result so callers cannot change the cache through it. For example,
            // with A cached and B not, only B is queried; if no lots come back, B maps to an empty
            // list and the result has both keys.
            var result = new Dictionary<string, List<MSampleLot>>();
            var samplesNeedToLoadLots = new HashSet<string>();
            foreach (var sample in samples)
            {
                if (!_sampleLots.ContainsKey(sample))
                {
                    samplesNeedToLoadLots.Add(sample);
                }
            }

            // matchingId picks whether keys are matched against product__v or against sample__v.
            if (matchingId)
            {
                getSampleLotsById(samplesNeedToLoadLots);
            }
            else
            {
                getSampleLotsByName(samplesNeedToLoadLots);
            }

            foreach (var sample in samples)
            {
                if (_sampleLots.ContainsKey(sample))
                {
                    // Keys still missing here are left out of the result; this happens when the
                    // loader returned before adding any entries.
                    result[sample] = new List<MSampleLot>(_sampleLots[sample]);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads lots whose sample__v is in the given set, groups them by sample__v into the shared
        /// cache, sorts each group and adds empty lists for keys with no rows.
        /// </summary>
        private static void getSampleLotsByName(ISet<string> samples)
        {
            string sampleId = StringUtils.ToCommaSeperated(samples);
            // Returns without touching the cache when the comma-separated list is null, so those
            // keys stay unloaded and are queried again on the next call.
            if (sampleId == null) return;
            var metadataProvider = MetadataProvider;
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ConstantsAPI.OBJ_SAMPLE_LOT;
            dataService.SelectFields = new HashSet<string>{"id", "name__v", "sample__v", "u_m__v", "calculated_quantity__v", "allocated_quantity__v", "expiration_date__v"};

            var userId = metadataProvider.GetUserInfo()?.userId;
            // Query product lot collection.
            var productField = metadataProvider.GetObjectField("product__v", ConstantsAPI.OBJ_SAMPLE_LOT, true);

            // Single quotes in the user id are doubled, so O'Neil becomes O''Neil inside the
            // literal; lots must be active and owned by the current user.
            dataService.WhereClause = "active__v='true' " + ("And ownerid__v='" + userId?.Replace("'", "''") + "'") + " and sample__v in " + sampleId;
            dataService.Execute(true);
            foreach (var item in dataService.GetSObjects())
            {
                var sl = item as MSampleLot;
                // Lots named exactly No_Lot_vod are not cached by name lookups; the id lookup
                // keeps them.
                if (sl.name__v != "No_Lot_vod")
                {
                    List<MSampleLot> list = null;
                    // Rows are appended to the existing list when the key is already cached.
                    if (!_sampleLots.TryGetValue(sl.sample__v, out list))
                    {
                        list = new List<MSampleLot>();
                        _sampleLots.Add(sl.sample__v, list);
                    }
                    list.Add(sl);
                }
            }

            foreach (var sample in samples)
            {
                if (_sampleLots.ContainsKey(sample))
                {
                    // Ordered by calculated_quantity__v
                    // Starting from 14.1 release, if sample lot with Sample Bin on, the calculated quantity is no longer 0 actually. But UI still sort lot by quantity from UI side
                    _sampleLots[sample].Sort();
                }
                else
                {
                    // Marks the key as loaded with no lots, so later calls skip the query.
                    _sampleLots[sample] = new List<MSampleLot>();
                }
            }
        }

        /// <summary>
        /// Similar as above method getSampleLotsByName, but the sample id is the MProduct ID, and the sample_lot.product__v has value. 
        /// Samples with same MProduct ID will share the lot in the dictionary <see cref="_sampleLots"/>.
        /// </summary>
        /// <param name="sampleIds"></param>
        private static void getSampleLotsById(ISet<string> sampleIds)
        {
            var metadataProvider = MetadataProvider;
            var productField = metadataProvider.GetObjectField("product__v", ConstantsAPI.OBJ_SAMPLE_LOT, true);
            // When the sample lot object has no product__v field, nothing is queried or cached for
            // these ids.
            if (productField == null) return;
            string sampleId = StringUtils.ToCommaSeperated(sampleIds);
            if (sampleId == null) return;
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ConstantsAPI.OBJ_SAMPLE_LOT;
            dataService.SelectFields = new HashSet<string>{"id", "name__v", "sample__v", "u_m__v", "calculated_quantity__v", "allocated_quantity__v", "expiration_date__v", "product__v"};
            var userId = metadataProvider.GetUserInfo()?.userId;
            // Query product lot collection.
            metadataProvider.GetObjectField("product__v", ConstantsAPI.OBJ_SAMPLE_LOT, true);

            // Uses the same owner and active filters as the name lookup, but matches on
            // product__v.
            dataService.WhereClause = "active__v='true' " + ("And ownerid__v='" + userId?.Replace("'", "''") + "'") + " and product__v in " + sampleId;
            dataService.Execute(true);
            foreach (var item in dataService.GetSObjects())
            {
                var sl = item as MSampleLot;
                List<MSampleLot> list = null;
                // Samples that share a product id share one list here.
                if (!_sampleLots.TryGetValue(sl.product__v, out list))
                {
                    list = new List<MSampleLot>();
                    _sampleLots.Add(sl.product__v, list);
                }
                list.Add(sl);
            }

            foreach (var sample in sampleIds)
            {
                if (_sampleLots.ContainsKey(sample))
                {
                    // Ordered by calculated_quantity__v
                    _sampleLots[sample].Sort();
                }
                else
                {
                    _sampleLots[sample] = new List<MSampleLot>();
                }
            }
        }

        /// <summary>
        /// Resolved from the service locator on each access.
        /// </summary>
        private static IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Empties both caches, so the next lookups query again.
        /// </summary>
        public static void Clear()
        {
            _sampleLots.Clear();
            _allSampleLots = null;
        }

        /// <summary>
        /// get lots of the sample, the sample can be name__v or MProduct ID (depending on ProductDictionaryDisplayed__mcsf was displayed or not)
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="matchingId"></param>
        /// <returns></returns>
        public static List<MSampleLot> GetSampleLots(string sample, bool matchingId = false)
        {
            // Null or empty keys get a fresh empty list and never reach the cache.
            if (string.IsNullOrEmpty(sample))
            {
                return new List<MSampleLot>();
            }
            if (!_sampleLots.ContainsKey(sample))
            {
                var samples = new HashSet<string> {sample};
                if (matchingId)
                {
                    getSampleLotsById(samples);
                }
                else
                {
                    getSampleLotsByName(samples);
                }
            }
            // Unlike the batch overload, this returns the cached list itself, so changes made by
            // the caller alter the cache.
            return _sampleLots.TryGetValue(sample, out var lots) ? lots : new List<MSampleLot>();
        }

        /// <summary>
        /// Uncached single lookup with no owner or active filter; the first returned record wins,
        /// and null is returned when none match.
        /// </summary>
        public static MSampleLot GetSampleLotByName(string sample, string lot)
        {
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ConstantsAPI.OBJ_SAMPLE_LOT;
            dataService.SelectFields = new HashSet<string>{"id", "name__v", "sample__v", "u_m__v", "calculated_quantity__v", "expiration_date__v"};
            dataService.WhereClause = "name__v = '" + lot?.Replace("'", "''") + "' and sample__v = '" + sample?.Replace("'", "''") + "'";
            dataService.Execute(true);
            foreach (var item in dataService.GetSObjects())
            {
                return item as MSampleLot;
            }
            return null;
        }

        /// <summary>
        /// Reads every sample inventory record with the query fields from metadata. It joins the
        /// name__v of the related user__sys record through inventory_for__vr and orders the rows by
        /// creation date.
        /// </summary>
        public static IList<MSampleInventory> GetSampleInv()
        {
            var list = new List<MSampleInventory>();
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "sample_inventory__v";
            dataService.SelectFields = MetadataProvider.GetQueryFields("sample_inventory__v");
            {
                var joinService = DataServiceFactory.GetInstance();
                joinService.ObjectName = "user__sys";
                joinService.SelectFields = new HashSet<string>{"name__v"};
                dataService.AddParent("inventory_for__vr", joinService);
            }	

            dataService.OrderByClause = " Order by created_date__v";
            dataService.Execute(true);
            foreach (var item in dataService.GetSObjects())
            {
                list.Add(item as MSampleInventory);
            }
            return list;
        }

        /// <summary>
        /// This method is used to get all sample lots in datavase.
        /// Need to manually clear cache if MSampleLot has changed.
        /// </summary>
        /// <returns></returns>
        public static IList<MSampleLot> GetSampleLots()
        {
            // Returns the same list instance on later calls until Clear sets it to null.
            if (_allSampleLots != null)
            {
                return _allSampleLots;
            }
            _allSampleLots = new List<MSampleLot>();
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ConstantsAPI.OBJ_SAMPLE_LOT;
            dataService.SelectFields = new HashSet<string>{"id", "name__v", "sample__v", "u_m__v", "calculated_quantity__v", "expiration_date__v"};
            var userId = MetadataProvider.GetUserInfo()?.userId;
            // Query product lot collection

            dataService.WhereClause = "active__v='true' " + ("And ownerid__v='" + userId?.Replace("'", "''") + "'");
            dataService.Execute(true);
            foreach (var item in dataService.GetSObjects())
            {
                // Each active lot owned by the current user is added through InsertByOrder.
                _allSampleLots.InsertByOrder(item as MSampleLot);
            }
            return _allSampleLots;
        }

        /// <summary>
        /// Fetch a collection of sample product from the sample entity pass as a parameter. 
        /// </summary>
        /// <param name="sampleNames"></param>
        /// <returns></returns> 
	    public static IDictionary<string, MProduct> getSampleProductsByNames(IEnumerable<string> sampleNames)
	    {
            // Queries products whose name__v is in the given set and keys them by name__v, so a
            // later row with the same name replaces an earlier one. An empty or null name list
            // yields an empty dictionary without a query.
            var dataService = DataServiceFactory.GetInstance();
            var sampleProducts = new Dictionary<string, MProduct>();
            string names = StringUtils.ToCommaSeperated(sampleNames);
            if (string.IsNullOrEmpty(names))
            {
                return sampleProducts;
            }
		    dataService.ObjectName = "product__v";
            dataService.SelectFields = new HashSet<string>{"id", "name__v", "quantity_per_case__v"};
            dataService.WhereClause = "name__v in " + names ;
            dataService.Execute(true);
		    foreach (var item in dataService.GetSObjects())
		    {
			    MProduct product = item as MProduct;
			    sampleProducts[product.name__v] = product;
		    }
		    return sampleProducts;
	    }
    }
}
