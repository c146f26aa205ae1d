/*
 * Caches sample limit records per product id in a static dictionary, loads missing products from
 * the data service in a single query, builds group id keys, and decrements remaining quantity and
 * amount on limits before saving and logging them. GetProductSampleLimits serves what is cached
 * and calls getSampleLimits only for uncached ids; Clear and RemoveProductCache invalidate all or
 * one entry. The cached list instances themselves are handed out, so changes made to those
 * objects, as UpdateSampleLimits does, stay visible through the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Model;
using SeltaVo.Service;

namespace SeltaVo.Repository
{
    internal class RepoSampleLimit
    {
        /// <summary>
        /// Keyed by product id. A product with no matching limits never gets an entry, so it is
        /// queried again on every call.
        /// </summary>
        private static IDictionary<string, List<MSampleLimit>> _productSampleLimits =
            new Dictionary<string, List<MSampleLimit>>();

        private static IMetadataProvider MetadataProvider =>
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        internal static void Clear()
        {
            _productSampleLimits.Clear();
        }

        internal static void RemoveProductCache(string productKey)
        {
            _productSampleLimits.Remove(productKey);
        }

        public static Dictionary<string, List<MSampleLimit>> GetProductSampleLimits(IEnumerable<string> prodIds)
        {
            var prodSLDict = new Dictionary<string, List<MSampleLimit>>();

            var prodIdsToCache = new HashSet<string>();

            foreach (var prodId in prodIds)
            {
                if (_productSampleLimits.ContainsKey(prodId))
                {
                    // This check keeps a repeated cached id from causing a duplicate-key error;
                    // repeated uncached ids collapse in the HashSet.
                    if (!prodSLDict.ContainsKey(prodId))
                    {
                        prodSLDict.Add(prodId, _productSampleLimits[prodId]);
                    }
                }
                else
                {
                    prodIdsToCache.Add(prodId);
                }
            }

            // One query covers all missing ids; an empty set returns an empty list without
            // querying.
            var slsToCache = getSampleLimits(prodIdsToCache);

            var groups = slsToCache.GroupBy(x => x.product__v);
            foreach (var group in groups)
            {
                var slList = new List<MSampleLimit>();
                foreach (var sl in group)
                {
                    slList.Add(sl);
                }

                // Cache and result are keyed by product__v from the returned rows, and each entry
                // is replaced with the fresh list.
                _productSampleLimits[group.Key] = slList;
                prodSLDict[group.Key] = slList;
            }

            return prodSLDict;
        }

        private static List<MSampleLimit> getSampleLimits(HashSet<string> productIds)
        {
            var ls = new List<MSampleLimit>();
            if (productIds.Count == 0)
            {
                return ls;
            }

            //Use a HashSet to avoid duplicates and iterate over the metadata properties.
            var fieldsSet = new HashSet<string>();
            fieldsSet.Add("CurrencyIsoCode");
            // DeclaredProperties lists only properties declared on MSampleLimit itself, not
            // inherited ones; CurrencyIsoCode is added explicitly on top of them.
            foreach (var pi in typeof(MSampleLimit).GetTypeInfo().DeclaredProperties)
            {
                fieldsSet.Add(pi.Name);
            }

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "sample_limit__v";
            ds.SelectFields = fieldsSet;
            ds.ResultType = typeof(MSampleLimit);

            //Check for limit amount FLS, if no FLS, then remove amount from query, as it fails.
            if (MetadataProvider.GetObjectField("limit_amount__v", "sample_limit__v", true) != null)
            {
                // With the limit amount field available, rows with either an amount or a quantity
                // limit qualify; otherwise only rows with a quantity limit are returned.
                ds.WhereClause = "product__v in " + productIds.ToCommaSeperated() +
                                 " and (limit_amount__v is not null || limit_quantity__v is not null)";
            }
            else
            {
                ds.WhereClause = "product__v in " + productIds.ToCommaSeperated() +
                                 "and limit_quantity__v is not null";
            }

            ds.Execute(true);
            foreach (var sObj in ds.GetSObjects())
            {
                // Returned objects of any other type are skipped.
                if (sObj is MSampleLimit sl)
                {
                    ls.Add(sl);
                }
            }

            return ls;
        }

        /// <summary>
        /// Builds account, product and user joined by "__" with a trailing "__", plus
        /// "Template_vod__" for templates. Null parts become empty, so (null, "P1", null, false)
        /// gives "__P1____".
        /// </summary>
        internal static string getSampleLimitGroupIdforAccount(string accountId, string productId, string userId,
            bool isTemplate)
        {
            accountId = accountId ?? string.Empty;
            userId = userId ?? string.Empty;
            productId = productId ?? string.Empty;
            // An 18-character id such as "001ABCDEFGHIJKLMNO" is keyed by its first 15 characters,
            // "001ABCDEFGHIJKL".
            if (accountId.Length > 15)
            {
                accountId = accountId.Substring(0, 15);
            }

            if (isTemplate)
            {
                return string.Format("{0}__{1}__{2}__Template_vod__", accountId, productId, userId);
            }
            else
            {
                return string.Format("{0}__{1}__{2}__", accountId, productId, userId);
            }
        }

        // Update the sample limit with the quantity and value given.
        internal static void UpdateSampleLimits(List<MSampleLimit> sls, long quantity, decimal? productValue,
            string currencyIsoCode, string callId)
        {
            // Set up DataService for updating sample limits
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "sample_limit__v";
            // Only the two remaining fields are set as the select fields of the data service used
            // for Save.
            var intrestedFields = new HashSet<string>()
            {
                nameof(MSampleLimit.remaining_quantity__v),
                nameof(MSampleLimit.remaining_amount__v)
            };


            ds.SelectFields = intrestedFields;

            // Update sample limits with proper values.
            foreach (var sl in sls)
            {
                // Limits that have account types, or that are per call, are neither changed nor
                // saved here.
                if (string.IsNullOrEmpty(sl.account_types__v) && !sl.limit_per_call__v)
                {
                    if (sl.remaining_quantity__v != null)
                    {
                        // Example: remaining 10 with quantity 3 becomes 7.
                        sl.remaining_quantity__v = sl.remaining_quantity__v - quantity;
                        sl.IsChanged_vod = true;
                    }

                    if (sl.remaining_amount__v != null && productValue != null)
                    {
                        // The amount is reduced only when the currencies match or either one is
                        // null. Example: quantity 3 at 2.50 subtracts 7.50, so 20 becomes 12.50.
                        if (currencyIsoCode == null || sl.CurrencyIsoCode == null ||
                            currencyIsoCode.Equals(sl.CurrencyIsoCode))
                        {
                            decimal? productLimitValue = quantity * productValue;
                            sl.remaining_amount__v = sl.remaining_amount__v - productLimitValue;
                            sl.IsChanged_vod = true;
                        }
                    }

                    // The flag may also have been true before this call, and such a limit is saved
                    // even if nothing changed here.
                    if (sl.IsChanged_vod)
                    {
                        var result = ds.Save(sl, null);
                        // Logging happens only after a successful save. The entry is the limit's
                        // ToString followed by ":value:x" and ":quantity:y" for whichever
                        // remaining fields are non-null.
                        if (result)
                        {
                            //CRMBSS - 2967: Log the resultant sample limit updates to activity logs
                            var logValues = new StringBuilder();
                            if (sl.remaining_amount__v != null)
                            {
                                logValues.Append(":value:").Append(sl.remaining_amount__v);
                            }

                            if (sl.remaining_quantity__v != null)
                            {
                                logValues.Append(":quantity:").Append(sl.remaining_quantity__v);
                            }

                            ActivityLog.updateActionLog("LocalUpdateSampleLimits", "sample_limit__v", null, callId,
                                $"{sl}{logValues.ToString()}", null, null, null, ActivityLog.logid.noId);
                        }
                    }
                }
            }
        }
    }
}
