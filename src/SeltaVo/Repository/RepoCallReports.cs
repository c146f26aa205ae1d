/*
 * Loads call-report data through IDataService queries: the products a user can record on a call,
 * calls for an account or for a user, related accounts (parents, children and affiliations),
 * persons, users, follow-up templates and account authorizations. Each query takes a fresh service
 * from DataServiceFactory, sets an object name, select fields and a where-clause string, attaches
 * parent or child sub-services, then calls Execute and casts GetSObjects results. Product lists
 * live in static fields that InitProductsForUser fills once under _initLock.
 * GetMySetupProductsForUser and the GetCallProduct overloads call it first, and Clear resets the
 * caches so the next call reloads. Many lookups first check whether a mobile_id__v field exists
 * and, if so, widen their filters to match either id or mobile_id__v.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SQLite;
using Tortenex.CrmDesktop.Common.Utilities;
using System.Threading.Tasks;
using SeltaVo.Utils;
using SeltaVo.Settings;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.Repository
{
    public class RepoCallReports
    {
        /// <summary>
        /// Resolved from the service locator on every access. Methods that use it more than once
        /// copy it into a local first, so it is resolved once per call.
        /// </summary>
        static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Product cache keyed by plain product id, or by MProduct.ToProductKey for a
        /// detail/detail-group combination. A null value is a cached miss: GetCallProduct stores
        /// null results too, so an unknown id is not queried again until Clear.
        /// </summary>
        private static Dictionary<string, MProduct> _companyProducts = new Dictionary<string, MProduct>();
        /// <summary>
        /// Doubles as the "products loaded" flag. InitProductsForUser returns at once while this is
        /// non-null, and Clear sets it back to null to force a reload.
        /// </summary>
        private static List<MMySetupProduct> _mySetup = null;
        /// <summary>
        /// SampleProducts returns this field, but initSampleProducts assigns a new list to it on
        /// each load. A reference taken before a reload keeps the old list. The other product lists
        /// keep the same instance and are only cleared and refilled.
        /// </summary>
        private static List<MProduct> _sampleProducts = new List<MProduct>();
        private static List<MProduct> _BRCProducts = new List<MProduct>();
        private static List<MProduct> _promoProducts = new List<MProduct>();
        private static List<MProduct> _otherProducts = new List<MProduct>();
        private static List<MProduct> _detailProducts = new List<MProduct>();
        private static List<MProduct> _altSampleProducts = new List<MProduct>();
        private static List<MProduct> _hvPromoProducts = new List<MProduct>();
        /// <summary>
        /// Null means not yet computed. An empty string means the collaborative-relationship record
        /// type is missing or inactive. Any other value is its id.
        /// </summary>
        private static string _collaborativeRelashipRecTypeId = null;
        /// <summary>
        /// Null until IsSampleOptInConfigured first runs; it then holds the computed answer until
        /// Clear.
        /// </summary>
        private static bool? _isSampleOptInConfigured = null;
        /// <summary>
        /// Serializes Clear and InitProductsForUser, so a reset cannot interleave with a load in
        /// progress.
        /// </summary>
        private static Object _initLock = new object();
        /// <summary>
        /// Lazily built by GetAccountFields and handed out as the same instance. Callers that add
        /// to the returned set change the cached set.
        /// </summary>
        private static ISet<string> accountFields = null;

        /// <summary>
        /// These properties return the cached list instances themselves, not copies. They are empty
        /// until InitProductsForUser has run, because reading them does not trigger a load.
        /// </summary>
        public static List<MProduct> DetailProducts => _detailProducts;
        public static List<MProduct> PromoProducts => _promoProducts;
        public static List<MProduct> SampleProducts => _sampleProducts;
        public static List<MProduct> BRCProducts => _BRCProducts;
        public static List<MProduct> AltSampleProducts => _altSampleProducts;
        public static List<MProduct> HvPromoProducts => _hvPromoProducts;
        public static List<MProduct> OtherProducts => _otherProducts;

        /// <summary>
        /// Clear all in-memory cached data.
        /// </summary>
        public static void Clear()
        {
            // Clearing under the same lock as InitProductsForUser keeps a reset from emptying
            // lists that a load is still filling.
            lock (_initLock)
            {
                _companyProducts.Clear();
                // Nulling _mySetup is what makes the next InitProductsForUser reload, not just
                // clearing the lists.
                _mySetup = null;
                _sampleProducts.Clear();
                _BRCProducts.Clear();
                _promoProducts.Clear();
                _otherProducts.Clear();
                _detailProducts.Clear();
                _altSampleProducts.Clear();
                _hvPromoProducts.Clear();
                _collaborativeRelashipRecTypeId = null;
                _isSampleOptInConfigured = null;
                // The next GetAccountFields call rebuilds the set from the constants and the
                // current metadata configuration.
                accountFields = null;
            }
        }

        /// <summary>
        /// Ensures products are loaded, then returns a shallow copy of the collapsed my-setup list.
        /// Callers can add or remove entries without touching the cache, but the MMySetupProduct
        /// objects are shared.
        /// </summary>
        public static List<MMySetupProduct> GetMySetupProductsForUser()
        {
            InitProductsForUser();
            return new List<MMySetupProduct>(_mySetup);
        }

        /// <summary>
        /// Gets the product that should be considered the active product
        /// for a given call.    Depending on the call type, the 
        /// product can be shown from more than one type of source.
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public static MProduct GetCallProduct(string[] ids)
        {
            // A two-element array is read as group id, then product id. Any other length uses only
            // ids[0], so an empty array throws IndexOutOfRangeException.
            if (ids.Length == 2)
            {
                return GetCallProduct(ids[0], ids[1]);
            }
            return GetCallProduct(ids[0]);
        }

        /// <summary>
        /// Gets the product that should be considered the active product
        /// for a given call.    Depending on the call type, the 
        /// product can be shown from more than one type of source.
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public static MProduct GetCallProduct(string productId)
        {
            // Returns before loading anything when the id is null or empty.
            if (string.IsNullOrEmpty(productId)) return null;
            InitProductsForUser();
            // On a miss the product is queried once and the result is cached, even when it is
            // null. Cached products, including entries seeded by InitProductsForUser, are returned
            // without a query.
            if (!_companyProducts.ContainsKey(productId))
            {
                _companyProducts[productId] = getCallProduct(productId);
            }
            return _companyProducts[productId];
        }

        /// <summary>
        /// Gets the product by its id.  If that product's source is a detail group then
        /// convert it to a clone with the detail group as the source.
        /// </summary>
        /// <param name="productGroupId"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        public static MProduct GetCallProduct(string productGroupId, string productId)
        {
            InitProductsForUser();
            // When ToProductKey gives back the bare product id (checked below), only the plain
            // product is cached and returned.
            String productKey = MProduct.ToProductKey(productId, productGroupId);
            if (!_companyProducts.ContainsKey(productKey))
            {
                // Resolves the plain product through the single-id overload, which may come from
                // the cache or from a query.
                MProduct prod = GetCallProduct(productId);
                _companyProducts[productId] = prod;
                if (productKey != productId)
                {
                    // Pre-stores null under the combination key. A combination that fails the
                    // checks below is then cached as a miss, and the final lookup returns null
                    // instead of throwing KeyNotFoundException.
                    _companyProducts[productKey] = null;
                    // A combined entry is built only when RepoProducts lists productGroupId among
                    // the product's groups. For example, with P1 in group G1, ("G1","P1") caches a
                    // clone whose ProductGroup is the G1 product. With P1 not in G1, the key maps
                    // to null.
                    if (prod != null && RepoProducts.GetProductGroupByProduct(productId).Where(x => x.product_catalog__v == productGroupId).FirstOrDefault() != null)
                    {
                        MProduct detailGroup = GetCallProduct(productGroupId);
                        if (detailGroup != null)
                        {
                            // The clone gets the group so the plain product cached under productId
                            // keeps its own ProductGroup unchanged.
                            MProduct clone = prod.Clone() as MProduct;
                            clone.ProductGroup = detailGroup;
                            _companyProducts[productKey] = clone;
                        }
                    }
                }
            }
            return _companyProducts[productKey];
        }

        /// <summary>
        /// Selects a field for every property declared directly on MProduct, filters by exact id,
        /// and returns the first row cast with "as". It returns null when no row matches.
        /// </summary>
        private static MProduct getCallProduct(string productId)
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "product__v";
            dataService.SelectFields = new HashSet<string>();
            foreach (PropertyInfo prop in typeof(MProduct).GetTypeInfo().DeclaredProperties)
            {
                dataService.SelectFields.Add(prop.Name);
            }
            dataService.WhereClause = "id = '" + productId + "'";
            dataService.Execute();

            foreach (SObject obj in dataService.GetSObjects())
            {
                return obj as MProduct;
            }
            return null;
        }

        /// <summary>
        /// Works in two stages. getCallIdsForAccount first collects the ids of the account's calls
        /// and of every call in the same parent/child hierarchy. Those ids, limited to the date
        /// range, then select the call rows, joined with object type, account and address parents.
        /// It returns an empty list without a second query when no ids are found.
        /// </summary>
        public static List<MCall> GetCallsByAccount(DateTime startDate, DateTime endDate, string acctId)
        {
            var calls = new List<MCall>();
            var ids = getCallIdsForAccount(acctId);
            if (ids == null || ids.Count == 0)
                return calls;
            var metadataProvider = MetadataProvider;
            // Both bounds are formatted with the call_date__v field definition and the invariant
            // culture, so the quoted strings match how call dates are compared in the where
            // clause.
            string startDateStr = ValueFormatterAPI.ValueToString(startDate, metadataProvider.GetObjectField("call_date__v", "call2__v"), System.Globalization.CultureInfo.InvariantCulture);
            string endDateStr = ValueFormatterAPI.ValueToString(endDate, metadataProvider.GetObjectField("call_date__v", "call2__v"), System.Globalization.CultureInfo.InvariantCulture);

            IDataService childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "call2__v";
            childDataService.SelectFields = new HashSet<string>() { "account__v", "call_date__v", "call_datetime__v", "call_type__v", "call2_status__v", "entity_display_name__v", "color__v", "duration__v", "pre_call_notes__v","medical_event__v",
                "object_type__v", "ownerid__v", "attendees__v", "attendee_type__v", "parent_call__v", "signature_date__v", "sample_card__v", "sample_send_card__v", "add_detail__v" };

            StringBuilder sb = new StringBuilder("");
            // Equal start and end dates produce a single equality test. Otherwise the range is
            // inclusive at both ends.
            if (startDate == endDate)
            {
                sb.Append("call_date__v ='").Append(startDateStr).Append("'");
            }
            else
            {
                sb.Append("call_date__v >='").Append(startDateStr).Append("'");
                sb.Append(" and call_date__v <= '").Append(endDateStr).Append("'");
            }

            bool isMobileIdExist = metadataProvider.GetFieldDefn("call2__v", "mobile_id__v", true) != null;
            if (isMobileIdExist)
            {
                // When any id is longer than 20 characters, rows match on id against all ids or on
                // mobile_id__v against only those long ids. For example, ids {a (18 chars), b (36
                // chars)} give "id in <a,b> OR mobile_id__v in <b>".
                if (ids.Any(x => x != null && x.Length > 20))
                {
                    string formatedIds1 = ids.ToCommaSeperated();
                    string formatedIds2 = ids.Where(x => x != null && x.Length > 20).ToCommaSeperated();
                    sb.Append($" and (id in {formatedIds1} OR mobile_id__v in {formatedIds2}) ");
                }
                else
                {
                    sb.Append(" and id in ").Append(ids.ToCommaSeperated());
                }
            }
            else
            {
                sb.Append(" and id in ").Append(ids.ToCommaSeperated());
            }
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "object_type__v";
            objDataService.SelectFields = new HashSet<string>() { "id", "name__v" };
            // Each returned call carries its object type's id and name__v through this parent.
            childDataService.AddParent("object_type__v", objDataService);

            // If an account__vr parent is already attached, it is extended rather than replaced.
            // Either way the two fields and the MAccount result type below are applied.
            IDataService acctDataService = childDataService.GetParent("account__vr");
            if (acctDataService == null)
            {
                acctDataService = DataServiceFactory.GetInstance();
                acctDataService.ObjectName = "account__v";

                acctDataService.SelectFields = new HashSet<string>() { "id", "name__v", "account_identifier__v",
                    "formatted_name__v", "primary_parent__v" };
                IDataService accountOBjDataService = DataServiceFactory.GetInstance();
                accountOBjDataService.ObjectName = "object_type__v";
                accountOBjDataService.SelectFields = new HashSet<string>() { "id", "name__v" };
                acctDataService.AddParent("object_type__v", accountOBjDataService);

                childDataService.AddParent("account__vr", acctDataService);
            }
            acctDataService.SelectFields.Add("ispersonaccount__v");
            acctDataService.SelectFields.Add("object_type__v");
            // Rows from this parent are built as MAccount objects.
            acctDataService.ResultType = typeof(MAccount);

            // The address parent follows the same reuse-or-create pattern. The extra address
            // fields and the MAddress result type are applied in both cases.
            IDataService addressDataService = childDataService.GetParent("parent_address__vr");
            if (addressDataService == null)
            {
                addressDataService = DataServiceFactory.GetInstance();
                addressDataService.ObjectName = "address__v";

                addressDataService.SelectFields = new HashSet<string>() { "id", "name__v" };
                childDataService.AddParent("parent_address__vr", addressDataService);
            }

            addressDataService.SelectFields.Add("street_address_2_cda__v");
            addressDataService.SelectFields.Add("city_cda__v");
            addressDataService.SelectFields.Add("state_province__v");
            addressDataService.SelectFields.Add("postal_code_cda__v");
            addressDataService.SelectFields.Add("best_times__v");
            addressDataService.ResultType = typeof(MAddress);

            childDataService.WhereClause = sb.ToString();
            childDataService.Execute();

            foreach (SObject obj in childDataService.GetSObjects())
            {
                calls.Add(obj as MCall);
            }
            return calls;
        }

        /// <summary>
        /// Returns the user's non-deleted calls in the date range that have an account, or a
        /// medical event when that field exists. Calls owned by the user are always included.
        /// Parent calls of group calls the user attended are added through getUserAsAttendeeCalls.
        /// Object type, account, address, optional child account and call2_detail children are
        /// joined so each MCall comes back populated.
        /// </summary>
        public static List<MCall> GetCallsByUser(DateTime startDate, DateTime endDate, string userId)
        {
            var metadataProvider = MetadataProvider;
            string startDateStr = ValueFormatterAPI.ValueToString(startDate, metadataProvider.GetObjectField("call_date__v", "call2__v"), System.Globalization.CultureInfo.InvariantCulture);
            string endDateStr = ValueFormatterAPI.ValueToString(endDate, metadataProvider.GetObjectField("call_date__v", "call2__v"), System.Globalization.CultureInfo.InvariantCulture);
            IDataService childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "call2__v";
            childDataService.SelectFields = new HashSet<string>() { "account__v", "call_date__v", "call_datetime__v","call_type__v", "call2_status__v", "entity_display_name__v", "color__v", "duration__v", "pre_call_notes__v", "medical_event__v",
                "object_type__v", "ownerid__v", "attendees__v", "attendee_type__v", "parent_call__v", "signature_date__v", "sample_card__v", "sample_send_card__v", "add_detail__v", "detailed_products__v", "zvod_unique_group_activities__v",
                "child_account_id__v", "remote_meeting__v", "ms_teams_remote_meeting__v", "remote_meeting_type__v", "mobile_last_modified_datetime__v", "modified_date__v" };
            if (metadataProvider.CheckFLS("call2__v", "ms_teams_remote_meeting__v"))
            {
                childDataService.SelectFields.Add("ms_teams_remote_meeting__v");
            }

            // The clause starts with the deleted-row filter so every later fragment can begin with
            // " and".
            StringBuilder sb = new StringBuilder("isDeleted = 'false' ");
            if (startDate == endDate)
            {
                sb.Append(" and call_date__v ='").Append(startDateStr).Append("'");
            }
            else
            {
                sb.Append(" and call_date__v >='").Append(startDateStr).Append("'");
                sb.Append(" and call_date__v <= '").Append(endDateStr).Append("'");
            }
            // When call2__v defines medical_event__v, calls with only a medical event pass too.
            // Otherwise a non-empty account__v is required.
            if (metadataProvider.GetObjectField("medical_event__v", "call2__v") != null)
            {
                sb.Append(" and ((account__v != '' and account__v is not null) OR (medical_event__v != '' and medical_event__v is not null))");
            }
            else
            {
                sb.Append(" and account__v != '' and account__v is not null");
            }
            // The attendee query uses the same formatted dates, so it covers the same range. The
            // returned ids are parent call ids and may repeat.
            List<string> ids = getUserAsAttendeeCalls(startDateStr, endDateStr, userId);
            if (ids.Count > 0)
            {
                bool isMobileIdExist = metadataProvider.GetObjectField("mobile_id__v", "call2__v") != null;
                if (isMobileIdExist)
                {
                    if (ids.Any(x => x != null && x.Length > 20))
                    {
                        string formatedIds1 = ids.ToCommaSeperated();
                        string formatedIds2 = ids.Where(x => x != null && x.Length > 20).ToCommaSeperated();
                        // The outer parentheses keep the owner-or-id alternative from escaping the
                        // date and account conditions. For example, user U with attendee parents
                        // {P1} appends " and ((ownerid__v='U' ) or (id in <P1>))".
                        sb.Append(" and ((ownerid__v='").Append(userId).Append("'")
                          .Append($" ) or (id in {formatedIds1} OR mobile_id__v in {formatedIds2}))");
                    }
                    else
                    {
                        sb.Append(" and ((ownerid__v='").Append(userId).Append("'")
                            .Append(" ) or (id in ").Append(ids.ToCommaSeperated()).Append("))");
                    }
                }
                else
                {
                    sb.Append(" and ((ownerid__v='").Append(userId).Append("'")
                        .Append(" ) or (id in ").Append(ids.ToCommaSeperated()).Append("))");
                }

                // The parent call join, giving the parent's display name, account and id, is added
                // only when the user attended some group call.
                IDataService parentDataService = DataServiceFactory.GetInstance();
                parentDataService.ObjectName = "call2__v";
                parentDataService.SelectFields = new HashSet<string>() { "entity_display_name__v", "account__v", "id" };
                childDataService.AddParent("parent_call__vr", parentDataService);
            }
            else
            {
                // Only get this users own calls.
                sb.Append(" and ownerid__v IN ('', '").Append(userId).Append("')");
            }
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "object_type__v";
            objDataService.SelectFields = new HashSet<string>() { "id", "name__v" };
            childDataService.AddParent("object_type__v", objDataService);

            IDataService acctDataService = childDataService.GetParent("account__vr");
            if (acctDataService == null)
            {
                acctDataService = DataServiceFactory.GetInstance();
                acctDataService.ObjectName = "account__v";

                acctDataService.SelectFields = new HashSet<string>() { "id", "name__v", "account_identifier__v",
                    "formatted_name__v", "primary_parent__v", "do_not_call__v"
                };
                IDataService accountOBjDataService = DataServiceFactory.GetInstance();
                accountOBjDataService.ObjectName = "object_type__v";
                accountOBjDataService.SelectFields = new HashSet<string>() { "id", "name__v" };
                acctDataService.AddParent("object_type__v", accountOBjDataService);

                childDataService.AddParent("account__vr", acctDataService);
            }
            acctDataService.SelectFields.Add("ispersonaccount__v");
            acctDataService.SelectFields.Add("object_type__v");
            acctDataService.ResultType = typeof(MAccount);

            IDataService addressDataService = childDataService.GetParent("parent_address__vr");
            if (addressDataService == null)
            {
                addressDataService = DataServiceFactory.GetInstance();
                addressDataService.ObjectName = "address__v";

                addressDataService.SelectFields = new HashSet<string>() { "id", "name__v" };
                childDataService.AddParent("parent_address__vr", addressDataService);
            }

            addressDataService.SelectFields.Add("street_address_2_cda__v");
            addressDataService.SelectFields.Add("city_cda__v");
            addressDataService.SelectFields.Add("state_province__v");
            addressDataService.SelectFields.Add("postal_code_cda__v");
            addressDataService.SelectFields.Add("best_times__v");
            addressDataService.ResultType = typeof(MAddress);

            IDataService childAccountDataService = childDataService.GetParent("child_account__vr");
            // The child account join is added only when the EnableChildAccount setting is on and
            // no such parent is already attached.
            if (childAccountDataService == null && TortenexSettings.EnableChildAccount)
            {
                childAccountDataService = DataServiceFactory.GetInstance();
                childAccountDataService.ObjectName = "child_account__v";

                childAccountDataService.SelectFields = new HashSet<string>() { "id", "name__v", "parent_child_name__v",
                    "child_account_identifier__v" };
                childDataService.AddParent("child_account__vr", childAccountDataService);
            }

            // Call details are loaded as a child collection. detail_group__v is selected only when
            // detail groups are enabled in metadata.
            IDataService detailDataService = childDataService.GetChild("call2_detail__vr");
            if (detailDataService == null)
            {
                detailDataService = DataServiceFactory.GetInstance();
                detailDataService.ObjectName = "call2_detail__v";

                detailDataService.SelectFields = new HashSet<string>() { "id", "name__v",
                        "type__v", "product__v" , "detail_priority__v"
                        };
                if (metadataProvider.IsDetailGroupEnabled())
                {
                    detailDataService.SelectFields.Add("detail_group__v");
                }
                childDataService.AddChild("call2_detail__vr", detailDataService);
            }

            childDataService.WhereClause = sb.ToString();
            childDataService.Execute();

            var calls = new List<MCall>();
            foreach (SObject obj in childDataService.GetSObjects())
            {
                calls.Add(obj as MCall);
            }
            return calls;
        }

        /// <summary>
        /// Returns the ids of the account's calls widened to their whole call hierarchy. The first
        /// query maps each of the account's calls to its parent id, or its own id when it has no
        /// parent, and removes duplicates through dictionary keys. The second query adds every call
        /// whose parent_call__v is one of those roots. For example, child C2 of P plus standalone S
        /// give roots {P, S}. Children C2 and C3 of P then give {P, S, C2, C3}.
        /// </summary>
        static private List<string> getCallIdsForAccount(string acctId)
        {
            var result = new Dictionary<string, bool>();

            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "call2__v";
            objDataService.SelectFields = new HashSet<string>() { "id", "parent_call__v", "ownerid__v" };
            var metadataProvider = MetadataProvider;
            // Checks whether account__v defines mobile_id__v. If so, the account is read so calls
            // that reference it by either its id or its mobile id are found.
            bool isMobileIdExist = metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null;
            if (isMobileIdExist)
            {
                var account = DataServiceUtils.GetObjectFromId("account__v", acctId, new List<string>() { "mobile_id__v", "id" }) as MAccount;
                if (account != null && !string.IsNullOrEmpty(account.mobile_id__v))
                {
                    // Used only when the account record was found and has a non-empty mobile id.
                    // In every other case the plain acctId filter applies.
                    objDataService.WhereClause = $" isDeleted = 'false' and (account__v = '{account.id}' OR account__v = '{account.mobile_id__v}')";
                }
                else
                {
                    objDataService.WhereClause = String.Format("isDeleted = 'false' and account__v = '{0}'", acctId);
                }
            }
            else
            {
                objDataService.WhereClause = String.Format("isDeleted = 'false' and account__v = '{0}'", acctId);
            }

            objDataService.Execute();

            var mobileIds = new HashSet<string>();
            foreach (MCall call in objDataService.GetSObjects())
            {
                //If the call does not have a parent call, use its own id. b/c we will query for calls with parent call that match these ids
                var id = string.IsNullOrEmpty(call.parent_call__v) ? call.id : call.parent_call__v;
                // Only root calls with a non-empty mobile_id__v add to mobileIds. The child query
                // then also matches children that point at a root by that value.
                if (string.IsNullOrEmpty(call.parent_call__v) && !string.IsNullOrEmpty(call.mobile_id__v))
                 {
                    mobileIds.Add(call.mobile_id__v);
                }
                // The dictionary serves as an ordered-insertion set: the bool values are never
                // read, and ContainsKey keeps each id once.
                if (!result.ContainsKey(id))
                {
                    result.Add(id, false);
                }
            }
            var callList = new List<string>(result.Keys);
            // With no roots found, the child query is skipped and an empty list is returned.
            if (callList.Count > 0)
            {
                // Now we have call ids of unique parent calls, now we need to query all calls that reference these parents calls(child calls)
                // or have these as their ids.
                IDataService pcObjDataService = DataServiceFactory.GetInstance();
                pcObjDataService.ObjectName = "call2__v";
                pcObjDataService.SelectFields = new HashSet<string>() { "id" };

                if (mobileIds.Count > 0)
                {
                    pcObjDataService.WhereClause = $"isDeleted = 'false' and (parent_call__v in {callList.ToCommaSeperated()} OR parent_call__v in {mobileIds.ToCommaSeperated()})";
                }
                else
                {
                    pcObjDataService.WhereClause = "isDeleted = 'false' and parent_call__v in " + callList.ToCommaSeperated();
                }

                pcObjDataService.Execute();
                foreach (MCall call in pcObjDataService.GetSObjects())
                {
                    // Child ids already present as roots are not added twice.
                    if (!result.ContainsKey(call.id))
                    {
                        result.Add(call.id, false);
                    }
                }
            }

            return new List<string>(result.Keys);
        }

        /// <summary>
        /// The dates arrive pre-formatted by the caller and are compared as strings. The query
        /// finds child calls in the range whose attendee is this user, and returns their
        /// parent_call__v values. Several attended children of one parent return that parent more
        /// than once.
        /// </summary>
        static private List<string> getUserAsAttendeeCalls(string startDate, string endDate, string userId)
        {
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "call2__v";
            objDataService.SelectFields = new HashSet<string>() { "id", "parent_call__v"};
            StringBuilder sb = new StringBuilder("isDeleted = 'false' and parent_call__v != '' and attendee_type__v='user__v' and user__v='").Append(userId).Append("'");
            if (startDate == endDate)
            {
                sb.Append(" and call_date__v ='").Append(startDate).Append("'");
            }
            else
            {
                sb.Append(" and call_date__v >='").Append(startDate).Append("'");
                sb.Append(" and call_date__v <= '").Append(endDate).Append("'");
            }

            objDataService.WhereClause = sb.ToString();
            objDataService.Execute();
            
            List<string> ids = new List<string>();
            foreach (SObject obj in objDataService.GetSObjects())
            {
                MCall call = obj as MCall;
                if (call != null && !string.IsNullOrEmpty(call.parent_call__v))
                {
                    ids.Add(call.parent_call__v);
                }
            }
            return ids;
        }

        /// <summary>
        /// Loads the child calls of one call, matched by its id or by mobileId when given. A blank
        /// id returns an empty collection without a query. The select fields are copied from
        /// callDataSvc, so children carry the same columns as the parent query. Each name in
        /// relatedObjs is looked up on callDataSvc, and that same sub-service is attached here.
        /// relatedObjs should therefore name children already added to callDataSvc.
        /// </summary>
        public static ICollection<MCall> LoadChildCall(string id, string mobileId, IDataService callDataSvc, ISet<string> relatedObjs)
        {
            ICollection<MCall> childCalls = new List<MCall>();            
            if (string.IsNullOrWhiteSpace(id)) return childCalls;
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "call2__v";
            objDataService.SelectFields = new HashSet<string>(callDataSvc.SelectFields);
            if (string.IsNullOrEmpty(mobileId))
            {
                objDataService.WhereClause = "parent_call__v = '" + id + "'";
            }
            else
            {
                objDataService.WhereClause = $"parent_call__v = '{id}' OR parent_call__v = '{mobileId}'";
            }
            IDataService childAccountDataService = DataServiceFactory.GetInstance();
            childAccountDataService.ObjectName = "child_account__v";
            // Child account details are joined so each child call carries its child account's
            // names, identifier and parent account.
            childAccountDataService.SelectFields = new HashSet<string>() { "id",  "child_account__v", "child_name__v", "parent_name__v", "parent_child_name__v", "child_furigana__v", "child_account_search_lastfirst__v", "child_account_identifier__v"
            , "parent_account__v"};
            objDataService.AddParent("child_account__vr", childAccountDataService);
            foreach (string relatedObj in relatedObjs)
            {
                objDataService.AddChild(relatedObj, callDataSvc.GetChild(relatedObj));
            }
            objDataService.Execute();
            foreach (SObject obj in objDataService.GetSObjects())
            {
                childCalls.Add(obj as MCall);
            }
            return childCalls;
        }

        /// <summary>
        /// Adds to affAccounts the to_account__v of each affiliation leaving the account.
        /// Affiliations pointing back to the account itself are excluded. A blank acctId returns
        /// without a query, and duplicate targets collapse in the caller's set.
        /// </summary>
        public static void LoadAffiliations(string acctId, ISet<string> affAccounts)
        {
            if (string.IsNullOrEmpty(acctId)) return;
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "affiliation__v";
            objDataService.SelectFields = new HashSet<string>() { "to_account__v", "role__v" };
            var metadataProvider = MetadataProvider;
            bool isMobileIdExist = metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null;
            if (isMobileIdExist)
            {
                var account = DataServiceUtils.GetObjectFromId("account__v", acctId, new List<string>() { "mobile_id__v", "id" }) as MAccount;
                if (account != null && !string.IsNullOrEmpty(account.mobile_id__v))
                {
                    // When the account has a mobile id, both identifiers are treated as "self" on
                    // each side of the affiliation.
                    objDataService.WhereClause = $" (from_account__v =  '{account.id}' OR from_account__v = '{account.mobile_id__v}') and ( to_account__v != '{account.id}' AND to_account__v != '{account.mobile_id__v}')";
                }
                else
                {
                    objDataService.WhereClause = $" from_account__v='{acctId}' and to_account__v !='{acctId}'";
                }
            }
            else
            {
                objDataService.WhereClause = $" from_account__v='{acctId}' and to_account__v !='{acctId}'";
            }

            objDataService.Execute();
            foreach (SObject obj in objDataService.GetSObjects())
            {
                MAffiliation affiliation = obj as MAffiliation;
                // Results that are not MAffiliation, or that have a blank target, are skipped.
                if (!string.IsNullOrWhiteSpace(affiliation?.to_account__v))
                {
                    affAccounts.Add(affiliation.to_account__v);
                }
            }
        }

        /// <summary>
        /// Load parent accounts
        /// If accountId is a child account, select parent from child_account__v
        /// Then select parent from affiliations
        /// </summary>
        public static Dictionary<string, SObject> LoadParentAccounts(string acctId, ISet<string> parents, bool loadAffiliations = true)
        {
            // parentAccountInfo maps each parent id to the record that first named it. TryAdd
            // keeps the first entry, so a child_account__v row wins over an affiliation for the
            // same parent.
            var parentAccountInfo = new Dictionary<string, SObject>();
            if (string.IsNullOrWhiteSpace(acctId)) return parentAccountInfo;

            //check if it has available parent in child_account__v 
            IDataService childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "child_account__v";
            // The select fields come from MChildAccount.ChildAccountFields. The query finds rows
            // where this account is the child, so parent_account__v gives its parents.
            childDataService.SelectFields = MChildAccount.ChildAccountFields;
            var metadataProvider = MetadataProvider;
            bool isMobileIdExist = metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null;
            if (isMobileIdExist)
            {
                var account = DataServiceUtils.GetObjectFromId("account__v", acctId, new List<string>() { "mobile_id__v", "id" }) as MAccount;
                if (account != null && !string.IsNullOrEmpty(account.mobile_id__v))
                {
                    childDataService.WhereClause = $" child_account__v =  '{account.id}' OR child_account__v = '{account.mobile_id__v}'";
                }
                else
                {
                    childDataService.WhereClause = $" child_account__v = '{acctId}'";
                }
            }
            else
            {
                childDataService.WhereClause = $" child_account__v = '{acctId}'";
            }

            childDataService.Execute();
            foreach (SObject obj in childDataService.GetSObjects())
            {
                MChildAccount child = obj as MChildAccount;
                if (!string.IsNullOrWhiteSpace(child.parent_account__v))
                {
                    parents.Add(child.parent_account__v);
                    parentAccountInfo.TryAdd(child.parent_account__v, child);
                }
            }
            // With loadAffiliations false, only child-account parents are returned.
            if (!loadAffiliations) return parentAccountInfo;

            //check if it has available parent in affiliation__v
            IDataService affiliationDataService = DataServiceFactory.GetInstance();
            affiliationDataService.ObjectName = "affiliation__v";
            affiliationDataService.SelectFields = new HashSet<string>() { "from_account__v", "role__v" };
            // The account is read a second time here for the affiliation filter when mobile ids
            // exist.
            if (isMobileIdExist)
            {
                var account = DataServiceUtils.GetObjectFromId("account__v", acctId, new List<string>() { "mobile_id__v", "id" }) as MAccount;
                if (account != null && !string.IsNullOrEmpty(account.mobile_id__v))
                {
                    // This is the reverse of LoadAffiliations: it keeps affiliations pointing to
                    // this account from some other account, and takes from_account__v as the
                    // parent.
                    affiliationDataService.WhereClause = $" (from_account__v !=  '{account.id}' AND from_account__v != '{account.mobile_id__v}') and ( to_account__v = '{account.id}' OR to_account__v = '{account.mobile_id__v}')";
                }
                else
                {
                    affiliationDataService.WhereClause = $" from_account__v !='{acctId}' and to_account__v ='{acctId}'";
                }
            }
            else
            {
                affiliationDataService.WhereClause = $" from_account__v !='{acctId}' and to_account__v ='{acctId}'";
            }
            affiliationDataService.Execute();
            foreach (SObject obj in affiliationDataService.GetSObjects())
            {
                MAffiliation affiliation = obj as MAffiliation;
                if (!string.IsNullOrWhiteSpace(affiliation?.from_account__v))
                {
                    parents.Add(affiliation.from_account__v);
                    parentAccountInfo.TryAdd(affiliation.from_account__v, affiliation);
                }
            }
            return parentAccountInfo;
        }

        /// <summary>
        /// Adds to children the child_account__v of every child_account__v row whose parent is this
        /// account. A blank id returns without a query.
        /// </summary>
        public static void LoadChildren(string acctId, ISet<string> children)
        {
            if (string.IsNullOrWhiteSpace(acctId)) return;
            IDataService childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "child_account__v";
            childDataService.SelectFields = new HashSet<string>() { "child_account__v"};
            var metadataProvider = MetadataProvider;
            bool isMobileIdExist = metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null;
            if (isMobileIdExist)
            {
                var account = DataServiceUtils.GetObjectFromId("account__v", acctId, new List<string>() { "mobile_id__v", "id" }) as MAccount;
                if (account != null && !string.IsNullOrEmpty(account.mobile_id__v))
                {
                    childDataService.WhereClause = $" parent_account__v =  '{account.id}' OR parent_account__v = '{account.mobile_id__v}'";
                }
                else
                {
                    childDataService.WhereClause = $" parent_account__v = '{acctId}'";
                }
            }
            else
            {
                childDataService.WhereClause = $" parent_account__v = '{acctId}'";
            }
            
            childDataService.Execute();
            foreach (SObject obj in childDataService.GetSObjects())
            {
                MChildAccount child = obj as MChildAccount;
                if (!string.IsNullOrWhiteSpace(child.child_account__v))
                {
                    children.Add(child.child_account__v);
                }
            }
        }

        /// <summary>
        /// Load child accounts of specified parent accounts
        /// </summary>
        /// <param name="parentIds">parent account ids</param>
        /// <param name="childs">child accounts of infos of specified parent accounts.
        /// key is child account id, value is list of child account records</param>
        public static void LoadChildAccounts(ISet<string> parentIds, IDictionary<string, List<MChildAccount>> childs)
        {
            // An empty set returns before any query. Rows are grouped by child account id, and
            // existing lists in childs are appended to rather than replaced. For example, parents
            // {A, B} both linking child X give childs[X] = [A→X row, B→X row].
            if (parentIds.Count == 0) return;
            IDataService childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "child_account__v";
            childDataService.SelectFields = MChildAccount.ChildAccountFields;
            childDataService.WhereClause = $" parent_account__v in {parentIds.ToCommaSeperated()}";
            childDataService.Execute();
            foreach (var obj in childDataService.GetSObjects())
            {
                var child = obj as MChildAccount;
                if (!string.IsNullOrWhiteSpace(child.child_account__v))
                {
                    if (!childs.ContainsKey(child.child_account__v))
                    {
                        childs[child.child_account__v] = new List<MChildAccount>();
                    }
                    childs[child.child_account__v].Add(child);
                }
            }
        }

        /// <summary>
        /// Returns account rows for the given ids, matched on mobile_id__v as well for ids longer
        /// than 20 characters when that field exists. When the formatted id list is null, it
        /// returns an empty list before querying.
        /// </summary>
        public static List<MAccount> LoadAccountDetail(IEnumerable<string> ids)
        {
            var accounts = new List<MAccount>();
            
            string formatedIds = ids.ToCommaSeperated();
            if (formatedIds == null)
            {
                return accounts;
            }
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "account__v";
            // This is the cached set from GetAccountFields itself. Adding furigana__v below
            // therefore keeps that field in the cache for every later caller until Clear.
            objDataService.SelectFields = GetAccountFields();
            if (MAccount.OrderedByFurigana())
            {
                objDataService.SelectFields.Add("furigana__v");
            }
            var metadataProvider = MetadataProvider;
            bool isMobileIdExist = metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null;
            if (isMobileIdExist)
            {
                if (ids.Any(x => x != null && x.Length > 20))
                {
                    string formatedIds1 = ids.ToCommaSeperated();
                    string formatedIds2 = ids.Where(x => x != null && x.Length > 20).ToCommaSeperated();
                    objDataService.WhereClause = $" (id in {formatedIds1} OR mobile_id__v in {formatedIds2})";
                }
                else 
                {
                    objDataService.WhereClause = " id in " + formatedIds;
                }
            }
            else 
            {
                objDataService.WhereClause = " id in " + formatedIds;
            }
            objDataService.Execute();

            foreach (SObject obj in objDataService.GetSObjects())
            {
                accounts.Add(obj as MAccount);
            }
            return accounts;
        }

        /// <summary>
        /// Builds and caches the union of the constant account field list and the values of the
        /// metadata mapping of call fields pulled in from the account. The mapping's values are
        /// account field names. The cached instance is returned, so later calls see any additions
        /// callers make to it.
        /// </summary>
        public static ISet<String> GetAccountFields()
        {
            if (accountFields != null)
            {
                return accountFields;
            }
            var accountfields_from_config = new HashSet<String>(MetadataProvider.GetCallFieldsPullinFromAccount().Values);
            accountFields = new HashSet<String>();
            accountFields.UnionWith(SeltaVo.Metadata.ConstantsAPI.AccountFields);
            accountFields.UnionWith(accountfields_from_config);
            return accountFields;
        }

        /// <summary>
        /// Same id matching as LoadAccountDetail, plus an address__vr child service so each
        /// MAccount comes back with its addresses. The select fields come from
        /// RepoAddress.GetAddressFields.
        /// </summary>
        public static List<MAccount> LoadAccountDetailWAddresses(IEnumerable<string> ids)
        {
            var accounts = new List<MAccount>();
            string formatedIds = ids.ToCommaSeperated();
            if (formatedIds == null)
            {
                return accounts;
            }
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "account__v";
            objDataService.SelectFields = GetAccountFields();
            if (MAccount.OrderedByFurigana())
            {
                objDataService.SelectFields.Add("furigana__v");
            }
            var metadataProvider = MetadataProvider;
            bool isMobileIdExist = metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null;
            if (isMobileIdExist)
            {
                if (ids.Any(x => x != null && x.Length > 20))
                {
                    string formatedIds1 = ids.ToCommaSeperated();
                    string formatedIds2 = ids.Where(x => x != null && x.Length > 20).ToCommaSeperated();
                    objDataService.WhereClause = $" (id in {formatedIds1} OR mobile_id__v in {formatedIds2})";
                }
                else 
                {
                    objDataService.WhereClause = " id in " + formatedIds;
                }

            }
            else 
            {
                objDataService.WhereClause = " id in " + formatedIds;
            }
            objDataService.Execute();

            IDataService addressDataService = DataServiceFactory.GetInstance();
            addressDataService.ObjectName = "address__v";
            addressDataService.SelectFields = RepoAddress.GetAddressFields();
            objDataService.AddChild("address__vr", addressDataService);
            // The rows read below come from this Execute, made after the address child is
            // attached.
            objDataService.Execute();

            foreach (SObject obj in objDataService.GetSObjects())
            {
                accounts.Add(obj as MAccount);
            }
            return accounts;
        }

        /// <summary>
        /// Load account and its default child account. Default child account is the account's primary child account or first child account in the list.
        /// </summary>
        /// <param name="ids">account ids</param>
        /// <param name="excludeOphan">true, ignore ophan account(account with no child accounts)</param>
        /// <returns></returns>
        public static Dictionary<MAccount, MChildAccount> LoadAccountDetailWDefaultCA(IEnumerable<string> ids, bool excludeOphan = false)
        {
            var accounts = new Dictionary<MAccount, MChildAccount>();
            string formatedIds = ids.ToCommaSeperated();
            if (formatedIds == null)
            {
                return accounts;
            }
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "account__v";
            objDataService.SelectFields = GetAccountFields();
            if (MAccount.OrderedByFurigana())
            {
                objDataService.SelectFields.Add("furigana__v");
            }
            var metadataProvider = MetadataProvider;
            bool isMobileIdExist = metadataProvider.GetFieldDefn("account__v", "mobile_id__v", true) != null;
            if (isMobileIdExist)
            {
                if (ids.Any(x => x != null && x.Length > 20))
                {
                    string formatedIds1 = ids.ToCommaSeperated();
                    string formatedIds2 = ids.Where(x => x != null && x.Length > 20).ToCommaSeperated();
                    objDataService.WhereClause = $" (id in {formatedIds1} OR mobile_id__v in {formatedIds2})";
                }
                else
                {
                    objDataService.WhereClause = " id in " + formatedIds;
                }
            }
            else
            {
                objDataService.WhereClause = " id in " + formatedIds;
            }

            IDataService childAcctDataService = DataServiceFactory.GetInstance();
            childAcctDataService.ObjectName = "child_account__v";
            childAcctDataService.SelectFields = MChildAccount.ChildAccountFields;
            objDataService.AddChild("child_account__vr", childAcctDataService);
            objDataService.Execute();

            foreach (SObject acct in objDataService.GetSObjects())
            {
                List<SObject> children = acct.GetChild("child_account__vr");
                // Accounts with a null child list are always skipped. Accounts with an empty list
                // are skipped only when excludeOphan is true; otherwise they map to a null child
                // account.
                if (children == null || (excludeOphan && children.Count == 0))
                {
                    continue;
                }
                List<MChildAccount> childList = children.Cast<MChildAccount>().ToList();
                childList.Sort(MChildAccount.CompareByFurigana);
                MChildAccount ca = childList.FirstOrDefault(x => x.IsPrimary());
                if (ca == null && childList.Count > 0)
                {
                    ca = childList[0];
                }
                accounts.Add(acct as MAccount, ca);
            }
            return accounts;
        }

        /// <summary>
        /// Selects every property declared on MPerson as a field. Ids longer than 20 characters
        /// also match mobile_id__v when person__sys defines it.
        /// </summary>
        public static List<MPerson> LoadPersonDetail(IEnumerable<string> ids)
        {
            var persons = new List<MPerson>();
            string formatedIds = ids.ToCommaSeperated();
            if (formatedIds == null)
            {
                return persons;
            }
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "person__sys";
            objDataService.SelectFields = new HashSet<string>();
            foreach (PropertyInfo prop in typeof(MPerson).GetTypeInfo().DeclaredProperties)
            {
                objDataService.SelectFields.Add(prop.Name);
            }
            var metadataProvider = MetadataProvider;
            var isMobileIdExist = metadataProvider.GetObjectField("mobile_id__v", "person__sys", true) != null;
            if (isMobileIdExist) 
            {
                if (ids.Any(x => x != null && x.Length > 20))
                {
                    string formatedIds1 = ids.ToCommaSeperated();
                    string formatedIds2 = ids.Where(x => x != null && x.Length > 20).ToCommaSeperated();
                    objDataService.WhereClause = $" (id in {formatedIds1} OR mobile_id__v in {formatedIds2})";
                }
                else 
                {
                    objDataService.WhereClause = " id in " + formatedIds;
                }
            }
            else 
            {
                objDataService.WhereClause = " id in " + formatedIds;
            }
            objDataService.Execute();

            foreach (SObject obj in objDataService.GetSObjects())
            {
                persons.Add(obj as MPerson);
            }
            return persons;
        }

        /// <summary>
        /// Looks up users by id only, with a fixed set of name and identifier fields. A null
        /// formatted id list returns an empty list.
        /// </summary>
        public static List<MUser> LoadUserDetail(IEnumerable<string> ids)
        {
            var users = new List<MUser>();
            string formatedIds = ids.ToCommaSeperated();
            if (formatedIds == null)
            {
                return users;
            }
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "user__sys";
            objDataService.SelectFields = new HashSet<string>() { "id", "name__v", "company__sys",
                "user_identifier__v", "last_name__sys", "first_name__sys" };
            objDataService.WhereClause = " id in " + formatedIds;
            objDataService.Execute();

            foreach (SObject obj in objDataService.GetSObjects())
            {
                users.Add(obj as MUser);
            }
            return users;
        }

        /// <summary>
        /// Returns the parent_call__v of the first matching call that has one, or null when no call
        /// matches or the matches are root calls. Ids longer than 20 characters also match
        /// mobile_id__v when call2__v defines that field.
        /// </summary>
        public static string GetParentCall(string id)
        {
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "call2__v";
            objDataService.SelectFields = new HashSet<string>() { "parent_call__v" };
            var metadataProvider = MetadataProvider;
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && metadataProvider.DoesFieldExist("call2__v", "mobile_id__v")) {
                objDataService.WhereClause = $" id = '{id}' or mobile_id__v = '{id}'";
            }
            else 
            {
                objDataService.WhereClause = " id = '" + id + "'";
            }

            objDataService.Execute();
            foreach (SObject obj in objDataService.GetSObjects())
            {
                MCall call = obj as MCall;
                if (!string.IsNullOrWhiteSpace(call.parent_call__v))
                {
                    return call.parent_call__v;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the id of the first call2__v object type whose api_name__v is the literal in the
        /// filter, or null when none exists.
        /// </summary>
        public static string getMedicalEventRecordType()
        {
            IDataService objDataService = DataServiceFactory.GetInstance();
            objDataService.ObjectName = "object_type__v";
            objDataService.SelectFields = new HashSet<string>() { "id" };
            objDataService.WhereClause = " object_name__v = 'call2__v' and api_name__v = 'Event_vod'";
            objDataService.Execute();
            foreach (SObject obj in objDataService.GetSObjects())
            {
                return (obj as MObjectType).id;
            }
            return null;
        }

        /// <summary>
        /// Fetches follow-up templates with every property declared on MCallFollowupTemplate as a
        /// field, ordered by name__v. When the template object has a language field, only templates
        /// with no language or the user's language pass. The ordering is appended to the same where
        /// clause as the filter. A user__vr parent with an empty field set is joined.
        /// </summary>
        public static List<MCallFollowupTemplate> LoadDefaultFollowupTemplates()
        {
            List<MCallFollowupTemplate> templates = new List<MCallFollowupTemplate>();

            IDataService templateDataService = DataServiceFactory.GetInstance();
            templateDataService.ObjectName = "call_followup_template__v";

            templateDataService.SelectFields = new HashSet<string>();
            foreach (PropertyInfo prop in typeof(MCallFollowupTemplate).GetTypeInfo().DeclaredProperties)
            {
                templateDataService.SelectFields.Add(prop.Name);
            }

            var metadataProvider = MetadataProvider;
            if (metadataProvider.GetFieldDefn("call_followup_template__v", "language__v") != null)
            {
                templateDataService.WhereClause = "language__v = '' or language__v = '" + metadataProvider.GetUserInfo()?.userLanguage + "'";
            }
            templateDataService.WhereClause += " order by name__v";

            IDataService userDataService = DataServiceFactory.GetInstance();
            userDataService.ObjectName = "user__sys";
            userDataService.SelectFields = new HashSet<string>();
            templateDataService.AddParent("user__vr", userDataService);

            templateDataService.Execute();
            foreach (SObject obj in templateDataService.GetSObjects()) {
                templates.Add(obj as MCallFollowupTemplate);
            }

            return templates;
        }

        /// <summary>
        /// Filters in memory rather than in the query. A template is kept when it has no language,
        /// the user's language is unknown, or the picklist value matches that language. The result
        /// is sorted by name__v.
        /// </summary>
        public static List<MCallFollowupTaskTemplate> LoadCallFollowupTemplates()
        {
            List<MCallFollowupTaskTemplate> templates = new List<MCallFollowupTaskTemplate>();

            IDataService templateDataService = DataServiceFactory.GetInstance();
            var metadataProvider = MetadataProvider;
            string userLang = metadataProvider.GetUserInfo()?.userLanguage;
            templateDataService.ObjectName = "call_followup_template__v";
            templateDataService.SelectFields = MetadataProvider.GetQueryFields("call_followup_template__v");
            templateDataService.Execute();
            foreach (SObject obj in templateDataService.GetSObjects())
            {
                MCallFollowupTaskTemplate template = obj as MCallFollowupTaskTemplate;
                if (template != null && (string.IsNullOrWhiteSpace(template.language__v)
                    || string.IsNullOrWhiteSpace(userLang)
                    || LanguageCodeHelpers.DoesLanguagePicklistValueMatchUserLanguage(template.language__v, userLang)))
                {
                    templates.Add(template);
                }
            }

            return templates.OrderBy(a => a.name__v).ToList();
        }

        /// <summary>
        /// Returns the mid-level account's active collaborative-relationship authorizations for the
        /// given state, sorted by supervising account name. An unavailable record type returns an
        /// empty list before querying.
        /// </summary>
        public static List<MAccountAuthorization> LoadAccountAuthorization(string state, string midLevelAccountId)
        {
            List<MAccountAuthorization> accountAuthorizations = new List<MAccountAuthorization>();
            IDataService dataService = DataServiceFactory.GetInstance();
            string recTypeId = GetCollaborativeRelationshipRecTypeId();
            if (recTypeId == string.Empty)
            {
                return accountAuthorizations;
            }
            dataService.ObjectName = "account_authorization__v";
            dataService.SelectFields = new HashSet<string>() { "id", "account__v",
                "supervising_account__v", "supervising_account_name__v", "collaborative_relationship_state__v", "collaborative_relation_start_date__v", "collaborative_relation_end_date__v"};
            dataService.WhereClause = "collaborative_relationship_inactive__v = 'false' and account__v = '" + midLevelAccountId + "'";

            IDataService accDataService = DataServiceFactory.GetInstance();
            accDataService.ObjectName = "account__v";
            accDataService.SelectFields = new HashSet<string>() { "first_name_cda__v", "last_name_cda__v", "suffix_cda__v", "specialty_1__v" };
            dataService.AddParent("supervising_account__vr", accDataService);

            List<MAccountAuthorization> authorizationList = new List<MAccountAuthorization>();

            dataService.Execute();
            foreach (SObject obj in dataService.GetSObjects())
            {
                // The record type, date window and state are checked in memory. A null start or
                // end date leaves that side open, and both bounds are inclusive of today. For
                // example, start yesterday with no end passes, and an end of yesterday fails.
                MAccountAuthorization authorization = obj as MAccountAuthorization;
                //Filter the start and end date of the record for null and within current date
                if (authorization.object_type__v == recTypeId
                    && (authorization.collaborative_relation_start_date__v == null
                        || authorization.collaborative_relation_start_date__v <= DateTime.Today)
                    && (authorization.collaborative_relation_end_date__v == null
                        || authorization.collaborative_relation_end_date__v >= DateTime.Today)
                    && authorization.collaborative_relationship_state__v != null
                    && authorization.collaborative_relationship_state__v == state)
                {
                    authorizationList.Add(authorization);
                }
            }

            //Sort by supervising account name
            accountAuthorizations = new List<MAccountAuthorization>(authorizationList.OrderBy(x => x.supervising_account_name__v));
            return accountAuthorizations;
        }

        /// <summary>
        /// Only when user info is present, starts an unawaited task that waits about one second and
        /// then loads products. Because InitProductsForUser takes _initLock, a foreground caller
        /// meanwhile waits for the same load or finds it done.
        /// </summary>
        public static void InitRepoCallReportInBackGround()
        {
            if (MetadataProvider.GetUserInfo() != null)
            {
                Task task = new Task(() =>
                {
                    // Waiting on an event that is never signaled acts as a fixed 1000 ms delay.
                    new System.Threading.ManualResetEvent(false).WaitOne(1000);
                    InitProductsForUser();
                });
                task.Start();
            }
        }

        /// <summary>
        /// Loads products in a fixed order under _initLock. It collapses my-setup rows, seeds the
        /// cache, loads samples, builds the detail and dependent lists, and sorts every list.
        /// _mySetup must be assigned first because both detail initializers iterate it. It is set
        /// before the lists are filled, so if a later step throws, later calls return early without
        /// retrying until Clear.
        /// </summary>
        public static void InitProductsForUser()
        {
            lock (_initLock)
            {
                if (_mySetup != null)
                {
                    return;
                }
                
                //Loads the my setups for the current user and collapses favorites.
                List<MMySetupProduct> mysetups = RepoProducts.GetMySetups();
                // Keeps one row per product__v, preferring a favorite. For example, rows [r1, r2
                // favorite] for one product give r2, and [r1, r3] with no favorite give r1.
                _mySetup = mysetups.GroupBy(c => c.product__v).Select(g => 
                {
                    if (g.FirstOrDefault(x => x.favorite__v) != null)
                    {
                        return g.FirstOrDefault(x => x.favorite__v);
                    }
                    return g.FirstOrDefault();
                }
                    ).ToList();

                // Every setup product is cached under its id before the lists are built.
                foreach (MMySetupProduct mySetup in _mySetup)
                {
                    _companyProducts[mySetup.Product.id] = mySetup.Product;
                }

                initSampleProducts();
                // Each list is ordered with MProduct's default comparer.
                _sampleProducts.Sort();

                if (MetadataProvider.IsDetailGroupEnabled())
                {
                    initDetailProductsWhenDetailGroupEnabled();
                }
                else
                {
                    initDetailProducts();
                }
                _BRCProducts.Sort();
                _altSampleProducts.Sort();
                _detailProducts.Sort();
                _promoProducts.Sort();
                _otherProducts.Sort();
                _hvPromoProducts.Sort();
            }
        }

        /// <summary>
        /// Loads sample products whose parent is a company detail product, caching each company
        /// sample. Only samples with a non-empty name and at least one lot go into _sampleProducts.
        /// Lots are looked up by product name here. initOtherSampleProducts instead passes ids with
        /// true and looks lots up by id.
        /// </summary>
        private static void initSampleProducts()
        {
            _sampleProducts = new List<MProduct>();
            IDataService childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "product__v";
            childDataService.SelectFields = new HashSet<string>() { "CurrencyIsoCode" };
            foreach (PropertyInfo prop in typeof(MProduct).GetTypeInfo().DeclaredProperties)
            {
                childDataService.SelectFields.Add(prop.Name);
            }
            // Both the sample query and its parent_product__vr parent filter on product type. The
            // parent must also be a company product.
            childDataService.WhereClause = "product_type__v == 'sample__v'";

            IDataService parentDataService = DataServiceFactory.GetInstance();
            parentDataService.ObjectName = "product__v";
            parentDataService.SelectFields = new HashSet<string>() { "CurrencyIsoCode" };
            foreach (PropertyInfo prop in typeof(MProduct).GetTypeInfo().DeclaredProperties)
            {
                parentDataService.SelectFields.Add(prop.Name);
            }
            parentDataService.WhereClause = "product_type__v == 'detail__v' and company_product__v = 'true'";
            childDataService.AddParent("parent_product__vr", parentDataService);

            childDataService.Execute();

            var sampleProducts = new List<MProduct>();
            var sampleNames = new HashSet<string>();

            foreach (SObject obj in childDataService.GetSObjects())
            {
                MProduct product = obj as MProduct;
                // Only rows whose parent product join matched and that are themselves company
                // products are kept.
                if (product.GetParent("parent_product__vr") != null
                    && product.company_product__v == true)
                {
                    if (product.name__v != string.Empty)
                    {
                        sampleProducts.Add(product);
                        sampleNames.Add(product.name__v);
                    }
                    // Company samples are cached even when their name is empty and they are left
                    // out of the list.
                    _companyProducts[product.id] = product;
                }
            }
            var sampleLots = RepoSampleLots.GetSampleLots(sampleNames, false);

            foreach (var sampleProduct in sampleProducts)
            {
                List<MSampleLot> lots = null;
                if (sampleLots.TryGetValue(sampleProduct.name__v, out lots) && lots.Count > 0)
                {
                    _sampleProducts.Add(sampleProduct);
                }
            }
        }

        /// <summary>
        /// Without detail groups, detail and detail-topic setup products go into _detailProducts
        /// and the cache. Only the ids of detail products, not topics, are passed on as parents for
        /// dependent products.
        /// </summary>
        private static void initDetailProducts()
        {
            var ids = new HashSet<string>();
            foreach (MMySetupProduct mySetup in _mySetup)
            {
                if (mySetup.Product.eProductType == EnumProductType.Detail)
                {
                    _detailProducts.Add(mySetup.Product);
                    _companyProducts[mySetup.product__v] = mySetup.Product;
                    ids.Add(mySetup.Product.id);
                }
                else if (mySetup.Product.eProductType == EnumProductType.Detail_Topic)
                {
                    _detailProducts.Add(mySetup.Product);
                    _companyProducts[mySetup.product__v] = mySetup.Product;
                }
            }

            initOtherSampleProducts(ids);
        }

        /// <summary>
        /// With detail groups enabled, setup products are split into detail, topic and group id
        /// sets, and groups are cached first because clones below take their ProductGroup from the
        /// cache. A detail or topic product in no group is added as is. A product with memberships
        /// yields one clone per group that is also in the user's setups, and is left out entirely
        /// when none is. For example, P in groups {G1, G2} with only G1 set up gives one clone
        /// keyed by its ProductKey.
        /// </summary>
        private static void initDetailProductsWhenDetailGroupEnabled()
        {
            HashSet<string> detailIds = new HashSet<string>();
            HashSet<string> topicIds = new HashSet<string>();
            HashSet<string> groupIds = new HashSet<string>();
            foreach (MMySetupProduct mySetup in _mySetup)
            {
                if (mySetup.Product.eProductType == EnumProductType.Detail)
                {
                    detailIds.Add(mySetup.Product.id);
                }
                else if (mySetup.Product.eProductType == EnumProductType.Detail_Topic)
                {
                    topicIds.Add(mySetup.Product.id);
                }
                else if (mySetup.Product.eProductType == EnumProductType.Detail_Group)
                {
                    groupIds.Add(mySetup.Product.id);
                    _companyProducts[mySetup.product__v] = mySetup.Product;
                }
            }
            Dictionary<string, List<MProductGroup>> detailProdGroups = RepoProducts.GetProductGroups(detailIds.Union(topicIds));

            foreach (MMySetupProduct mySetup in _mySetup)
            {
                if (mySetup.Product.eProductType == EnumProductType.Detail ||
                    mySetup.Product.eProductType == EnumProductType.Detail_Topic)
                {
                    if (!detailProdGroups.ContainsKey(mySetup.product__v))
                    {
                        _detailProducts.Add(mySetup.Product);
                        _companyProducts[mySetup.product__v] = mySetup.Product;
                    }
                    else
                    {
                        foreach (var prodGroup in detailProdGroups[mySetup.product__v])
                        {
                            //Only include detail - detail group combination with detail group 
                            //from company_product_catalog__v
                            if (groupIds.Contains(prodGroup.product_catalog__v))
                            {
                                MProduct newProduct = mySetup.Product.Clone() as MProduct;
                                newProduct.ProductGroup = _companyProducts[prodGroup.product_catalog__v];
                                newProduct.HasDetailGroup = true;

                                _detailProducts.Add(newProduct);
                                _companyProducts[newProduct.ProductKey] = newProduct;
                            }
                        }
                    }
                }
            }

            // Only detail ids, not topic ids, act as parents for dependent products.
            initOtherSampleProducts(detailIds);
        }

        /// <summary>
        /// Loads typed, non-sample products with a company detail parent. Configured virtual-lot
        /// types become candidates, and other company products whose parent is in detailIds are
        /// placed in a bucket by type and cached. A candidate is kept only if one of its lots is
        /// named "No_Lot_vod", and is then bucketed the same way. Candidates need no parent in
        /// detailIds and are not added to _companyProducts.
        /// </summary>
        private static void initOtherSampleProducts(ISet<string> detailIds)
        {
            var childDataService = DataServiceFactory.GetInstance();
            childDataService.ObjectName = "product__v";
            childDataService.SelectFields = new HashSet<string>();
            foreach (var prop in typeof(MProduct).GetTypeInfo().DeclaredProperties)
            {
                childDataService.SelectFields.Add(prop.Name);
            }
            childDataService.WhereClause = "product_type__v != 'sample__v' and product_type__v != ''";
            
            var parentDataService = DataServiceFactory.GetInstance();
            parentDataService.ObjectName = "product__v";
            parentDataService.SelectFields = new HashSet<string>() { "CurrencyIsoCode" };
            foreach (var prop in typeof(MProduct).GetTypeInfo().DeclaredProperties)
            {
                parentDataService.SelectFields.Add(prop.Name);
            }
            parentDataService.WhereClause = "product_type__v == 'detail__v' and company_product__v = 'true'";
            childDataService.AddParent("parent_product__vr", parentDataService);

            childDataService.Execute();

            HashSet<string> sampleIds = new HashSet<string>();
            var sampleProducts = new List<MProduct>();
            foreach (SObject obj in childDataService.GetSObjects())
            {
                MProduct product = obj as MProduct;
                if (product.GetParent("parent_product__vr") != null)
                {
                    // Virtual-lot candidates need a company flag and a non-empty name. Their ids
                    // are gathered so all lots are fetched in one call.
                    if(TortenexSettings.VirtualLotSampleTypes().Contains(product.product_type__v))
                    {
                        if (product.company_product__v && product.name__v != string.Empty)
                        {
                            sampleProducts.Add(product);
                            sampleIds.Add(product.id);
                        }
                    }
                    else if (product.company_product__v && detailIds.Contains(product.parent_product__v))
                    {
                        switch (product.eProductType)
                        {
                            case EnumProductType.Alt_Sample:
                                _altSampleProducts.Add(product);
                                break;
                            case EnumProductType.BRC:
                                _BRCProducts.Add(product);
                                break;
                            case EnumProductType.Promotional:
                                _promoProducts.Add(product);
                                break;
                            case EnumProductType.HVPromotional:
                                _hvPromoProducts.Add(product);
                                break;
                            default:
                                // The default bucket excludes products whose no_promo_items__v is
                                // exactly "TRUE". This is a case-sensitive comparison, so "true"
                                // does not exclude.
                                if (product.no_promo_items__v != "TRUE")
                                    _otherProducts.Add(product);
                                break;
                        }
                        _companyProducts[product.id] = product;
                    }
                }
            }

            // Lots are keyed by product id here, matching the ids passed in.
            var sampleLots = RepoSampleLots.GetSampleLots(sampleIds,true);

            foreach (var sampleProduct in sampleProducts)
            {
                List<MSampleLot> lots = null;
                if (sampleLots.TryGetValue(sampleProduct.id, out lots) && lots.Count > 0)
                {
                    if(lots.FirstOrDefault(x => x.name__v == "No_Lot_vod") != null)
                    {
                        switch (sampleProduct.eProductType)
                        {
                            case EnumProductType.Alt_Sample:
                                _altSampleProducts.Add(sampleProduct);
                                break;
                            case EnumProductType.BRC:
                                _BRCProducts.Add(sampleProduct);
                                break;
                            case EnumProductType.Promotional:
                                _promoProducts.Add(sampleProduct);
                                break;
                            case EnumProductType.HVPromotional:
                                _hvPromoProducts.Add(sampleProduct);
                                break;
                            case EnumProductType.Reprint:
                            case EnumProductType.Sample:
                            default:
                                if (sampleProduct.no_promo_items__v != "TRUE")
                                    _otherProducts.Add(sampleProduct);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computed once, then cached until Clear. Returns the id of the collaborative-relationship
        /// record type on account_authorization__v when it exists and is active. Otherwise it
        /// returns an empty string, and that empty result is cached as well.
        /// </summary>
        public static string GetCollaborativeRelationshipRecTypeId()
        {
            if (_collaborativeRelashipRecTypeId != null)
            {
                return _collaborativeRelashipRecTypeId;
            }

            ObjectType recordType = MetadataProvider.GetObjectTypeByApiName("collaborativerelationship__v", "account_authorization__v");
            if (recordType == null)
            {
                return (_collaborativeRelashipRecTypeId = string.Empty);
            }

            if (recordType.Active == true)
            {
                return (_collaborativeRelashipRecTypeId = recordType.id);
            }

            return (_collaborativeRelashipRecTypeId = string.Empty);
        }

        /// <summary>
        /// Load sophisticated accounts related to the specified account.
        /// include: child accounts, parent accounts and affiliations,
        /// </summary>
        /// <param name="acctId">specified account Id</param>
        /// <param name="accounts">sophisticated account collection. The specified account and the sophisticated 
        /// accounts will be added to this collection</param>
        public static void LoadSOIAHAccounts(string acctId, ISet<string> accounts)
        {
            LoadChildren(acctId, accounts);
            LoadParentAccounts(acctId, accounts);
            LoadAffiliations(acctId, accounts);
        }
        /// <summary>
        /// Computed once, then cached until Clear. Starts from true and turns false if the user
        /// cannot create multichannel_consent__v, the object has no describe result, it lacks the
        /// sample_consent__v object type, or any of the nine required fields is missing. All of
        /// these must hold for true.
        /// </summary>
        public static bool IsSampleOptInConfigured()
        {
            if (_isSampleOptInConfigured == null)
            {
                var metadataProvider = MetadataProvider;
                _isSampleOptInConfigured = true;
                var canCreate = metadataProvider.CanCreate("multichannel_consent__v");
                var multiuChannelObj = metadataProvider.GetDescribeObjectResult("multichannel_consent__v");
                
                if(!canCreate || multiuChannelObj == null)
                {
                    _isSampleOptInConfigured = false;
                }
                
                if (metadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v") == null)
                {
                    _isSampleOptInConfigured = false;
                }
                var requiredFields = new HashSet<string>
                {
                    "account__v",
                    "capture_datetime__v",
                    "opt_expiration_date__v",
                    "external_id__v",
                    "mobile_id__v",
                    "opt_type__v",
                    "sample_consent_template__v",
                    "sample_consent_template_data__v",
                    "signature_datetime__v"
                };
                // Stops at the first missing field, since one missing field is enough for false.
                foreach(var f in requiredFields)
                {
                    if(metadataProvider.GetObjectField(f, "multichannel_consent__v") == null)
                    {
                        _isSampleOptInConfigured = false;
                        break;
                    }
                }
            }
            return _isSampleOptInConfigured.Value;
        }
    }
}
