/*
 * Holds one link between two account__v records, one as child and one as parent, together with the
 * static queries that load these links. Most setters raise a change notification only when the
 * value actually differs. IsPrimary, primary__v, IsParentAccountVisible and ParentAccount look up
 * related accounts on demand, and the last two share the cached _parentAccount field. The static
 * searches query child_account__v with ChildAccountFields as the select list and filter on
 * child_account__v or parent_account__v, then group or pick the rows by child account id.
 * CompareByFurigana and CompareByParentChildName sort rows by furigana and then by name, and
 * SearchAttendeeChildAccount uses them as its last tie-break.
 */
using CommonServiceLocator;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
	public class MChildAccount : SObject
    {
        /// <summary>
        /// Object API name. The constructor writes the same literal into SObjName, so every new
        /// instance maps to this object.
        /// </summary>
        public const string SObjectTypeName = "child_account__v";

        public MChildAccount()
        {
            this.SObjName = "child_account__v";
        }

        #region Fields and Properties
        private string _childAccount;
        public string child_account__v
        {
            set
            {
                // Setter pattern repeated below: the backing field changes and
                // RaisePropertyChanged fires only when the new value differs, so assigning an
                // equal string again raises no notification.
                if (_childAccount != value)
                {
                    _childAccount = value;
                    RaisePropertyChanged("child_account__v");
                }
            }
            get { return _childAccount; }
        }

        private string _parent_account__v;
        public string parent_account__v
        {
            set
            {
                if (_parent_account__v != value)
                {
                    _parent_account__v = value;
                    RaisePropertyChanged("parent_account__v");
                }
            }
            get { return _parent_account__v; }
        }

        private string _parentAccountIdentifier;
        public string parent_account_identifier__v 
        {
            set
            {
                if (_parentAccountIdentifier != value)
                {
                    _parentAccountIdentifier = value;
                    RaisePropertyChanged("parent_account_identifier__v");
                }
            }
            get { return _parentAccountIdentifier; }
        }

        private string _parent_record_type__v;
        public string parent_record_type__v
        {
            set
            {
                if (_parent_record_type__v != value)
                {
                    _parent_record_type__v = value;
                    RaisePropertyChanged("parent_record_type__v");
                }
            }
            get { return _parent_record_type__v; }
        }

        private string _child_record_type__v;
        public string child_record_type__v
        {
            set
            {
                if (_child_record_type__v != value)
                {
                    _child_record_type__v = value;
                    RaisePropertyChanged("child_record_type__v");
                }
            }
            get { return _child_record_type__v; }
        }

        /// <summary>
        /// Method to get the record_type__v field from the child account.
        /// </summary>
        /// <returns>The record type of the child account.</returns>
        public string GetRecordTypeForChildAccount()
        {
            // Returns an empty string rather than null when no child account reference was loaded.
            MAccount acct = GetInnerChildAccountObject();
            return acct != null ? acct.object_type__v : String.Empty;
        }

        /// <summary>
        /// Method to get the inner account from the reference in the child account.
        /// </summary>
        /// <returns>An MAccount of the Child Account.</returns>
        public MAccount GetInnerChildAccountObject()
        {
            // Needs to be on this object not on the ChildAccount object, the references are coming from here.
            if (this.References != null &&
                this.References.ContainsKey("child_account__vr")) 
            {
                // The 'as' cast gives null when the stored reference is not an MAccount, so
                // callers get null both for a missing key and for another type.
                return this.References["child_account__vr"] as MAccount;
            }
            return null;
        }

        private int? _parent_affiliation_count__v;
        public int? parent_affiliation_count__v 
        {
            set
            {
                // For int? the lifted != treats null and 0 as different, so a change from null to
                // 0 still raises a notification.
                if (_parent_affiliation_count__v != value)
                {
                    _parent_affiliation_count__v = value;
                    RaisePropertyChanged("parent_affiliation_count__v");
                }
            }
            get { return _parent_affiliation_count__v; }
        }

        private int? _child_affiliation_count__v;
        public int? child_affiliation_count__v 
        {
            set
            {
                if (_child_affiliation_count__v != value)
                {
                    _child_affiliation_count__v = value;
                    RaisePropertyChanged("child_affiliation_count__v");
                }
            }
            get { return _child_affiliation_count__v; }
        }

        /// <summary>
        /// Plain auto-properties: unlike the properties above, setting them raises no change
        /// notification.
        /// </summary>
        public string parent_furigana__v { get; set; }
        public string best_times__v { get; set; }
        public string parent_child_name__v { get; set; }
        public string child_name__v { get; set; }
        public string parent_name__v { get; set; }
        public string child_furigana__v { get; set; }
        public string child_account_search_lastfirst__v { get; set; }
        public string child_account_identifier__v { get; set; }
        public string parent_child_furigana__v { get; set; }
        public string external_id__v { get; set; }

        private string _customer_master_status__v;
        public string customer_master_status__v 
        {
            set
            {
                if ( _customer_master_status__v != value )
                {
                    _customer_master_status__v = value;
                    RaisePropertyChanged("customer_master_status__v");
                }
            }
            get { return _customer_master_status__v; }
        }

        public bool network_primary__v { get; set; }

        public bool copy_address__v { get; set; }

        public virtual string primary__v
        {
            get
            {
                // Each read runs IsPrimary, which queries the account store, so binding or sorting
                // on this property costs one lookup per read.
                if (this.IsPrimary())
                {
                    return MessageManager.getMessageCatalog(
                        MessageCatalogConstants.MSG_COMMON_YES,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        new string[] { "Yes" });
                }
                return MessageManager.getMessageCatalog(
                    MessageCatalogConstants.MSG_COMMON_NO,
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    new string[] { "No" });
            }
            // Assignments are discarded; the value always comes from IsPrimary and the message
            // catalog.
            set { }
        }

        private bool _DCRPrimary;
        public bool DCRPrimary
        {
            set
            {
                if ( _DCRPrimary != value )
                {
                    _DCRPrimary = value;
                    RaisePropertyChanged("DCRPrimary");
                }
            }
            get { return _DCRPrimary; }
        }

        /// <summary>
        /// Needed method because MChildAccount.primary__v is not the correct representation of what primary is on Mobile.
        /// </summary>
        public bool IsPrimary()
        {
            // Without a child account id there is nothing to look up, so the link is not primary.
            if (String.IsNullOrEmpty(this._childAccount))
            {
                return false;
            }

            // Loads only id and primary_parent__v of the child account; account is null when
            // nothing matches or the result is not an MAccount.
            var account = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>().GetObjectFromId("account__v", this._childAccount, new HashSet<string> {"id", "primary_parent__v"}) as MAccount;
            if (account != null)
            {
                string accountPrimaryId = account.primary_parent__v;
                // Primary means the child account's primary_parent__v names this row's parent.
                // Example: child C has primary_parent__v P1, so the C–P1 row returns true and the
                // C–P2 row returns false. string.Equals compares ordinally and is case-sensitive.
                if (!String.IsNullOrEmpty(accountPrimaryId) && accountPrimaryId.Equals(this.parent_account__v))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool? _createChildAcctObject;
        public static bool CreateChildAcctObject
        {
            get
            {
                // Asked once through the metadata provider and held in a static field, so every
                // later read in the process reuses the first answer.
                if (!_createChildAcctObject.HasValue)
                {
                    _createChildAcctObject = GetMetadataProvider().CanCreate("child_account__v");
                }
                return _createChildAcctObject.Value;
            }
        }
        #endregion

        // Fields for the search.
        public static HashSet<string> ChildAccountFields = new HashSet<string>()
        {
            "id",
            "child_account__v",
            "child_name__v",
            "parent_name__v",
            "parent_child_name__v",
            "child_furigana__v",
            "child_account_search_lastfirst__v",
            "child_account_identifier__v",
            "parent_account_identifier__v",
            "parent_furigana__v",
            "parent_account__v",
            "parent_child_furigana__v",
            "best_times__v",
            "child_record_type__v"
        };

        /// <summary>
        /// Returns all Child Accounts that are associated with any Account in the list of ids provided.
        /// </summary>
        /// <param name="ids">A Hashset of Account Ids</param>
        /// <returns>Returns all Child Accounts that are associated with any Account in the list of ids provided.</returns>
		public static Dictionary<string, List<MChildAccount>> SearchChildAccounts(HashSet<string> ids)
        {
            // Keyed by child_account__v: each input id matches rows where it is either the child
            // or the parent, and every row is filed under its own child id. Example: ids {A} with
            // rows child A/parent P and child C/parent A gives the keys A and C.
            Dictionary<string, List<MChildAccount>> childByParent = new Dictionary<string, List<MChildAccount>>();

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "child_account__v";

            string accounts = ids.ToCommaSeperated();
            dataService.SelectFields = ChildAccountFields;
            
            // Extra select fields come from scheduler filter entries prefixed 'CHILD_ACC.'; when
            // none are configured, only ChildAccountFields is selected.
            HashSet<string> fields = GetFilterNames("CHILD_ACC");
            if (fields != null && fields.Count > 0)
            {
                dataService.SelectFields.UnionWith(fields);
            }
            
            // The same id list is tested against both columns, so the query returns links in which
            // any input id is either the child or the parent.
            dataService.WhereClause = "child_account__v in " + accounts + " or parent_account__v in " + accounts;
            dataService.Execute(true);

            // Each group becomes one list, so the result holds every returned row bucketed by
            // child id; an input id with no rows gets no entry.
            foreach (var group in dataService.GetSObjects().Cast<MChildAccount>().GroupBy(x => x.child_account__v))
            {
                childByParent[group.Key] = new List<MChildAccount>();
                foreach (MChildAccount childAccount in group.ToList())
                {
                    childByParent[group.Key].Add(childAccount);
                }
            }
            return childByParent;
        }
        
        /// <summary>
        ///  This function will fetch the names of the fields that were listed for the given table
        ///  in the scheduler filter setting.
        /// </summary>
        /// <param name="shortTableName">The table prefix the fields are listed under in the setting</param>
        /// <returns>Returns an <see cref="HashSet{String}"/> with the names of the fields that were listed
        /// for the table in the scheduler filter setting</returns>
        private static HashSet<string> GetFilterNames(string shortTableName)
        {
            // Reads the scheduler_filter__v text from tortenex_settings__v with an empty default,
            // and an empty or blank text gives an empty set.
            string commaSeparatedStringOfOrderByFields = TortenexSettings.GetTextWithDefault(
                "scheduler_filter__v",
                string.Empty,
                "tortenex_settings__v");

            HashSet<string> orderedFields = new HashSet<string>();
            if (!string.IsNullOrWhiteSpace(commaSeparatedStringOfOrderByFields))
            {
                string[] commaSeparatedStringOfOrderByFieldsArray = commaSeparatedStringOfOrderByFields.Split(
                    new[] {","},
                    StringSplitOptions.RemoveEmptyEntries);
                
                foreach (string orderByObjectWithField in commaSeparatedStringOfOrderByFieldsArray)
                {
                    string orderByObjectWithFieldTrimmed = orderByObjectWithField.Trim();
                    // Only the entry is upper-cased, not the argument, so the prefix test ignores
                    // case only when shortTableName is passed in upper case, as 'CHILD_ACC' is.
                    // Example: 'child_acc.best_times__v, ACCOUNT.name__v' gives {best_times__v}.
                    if (orderByObjectWithFieldTrimmed.ToUpper().StartsWith(shortTableName + "."))
                    {
                        // Only the prefix and its dot are removed; the field name keeps its
                        // original casing.
                        string orderByField = orderByObjectWithFieldTrimmed.Substring(shortTableName.Length + 1);
                        if (!orderedFields.Contains(orderByField))
                        {
                            orderedFields.Add(orderByField);
                        }
                    }
                }
            }

            return orderedFields;
        }

        /// <summary>
        /// Fetch all parent accounts for accounts in the incoming id list and all corresponding child accounts.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public static Dictionary<string, List<MChildAccount>> SearchAttendeeAllChildAccounts(HashSet<string> ids, string location)
        {
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "child_account__v";
            dataService.SelectFields = ChildAccountFields;        

            // checking to see if mobile_id exists (blank value for Hub users)
            if (GetMetadataProvider().GetFieldDefn("account__v", "mobile_id__v") != null)
            {
                var fields = new HashSet<string> { "id", "mobile_id__v" };
                // Looks up the input ids against both id and mobile_id__v on account__v, so a
                // caller holding either form of an account's id also matches links stored under
                // the other form.
                var accounts = DataServiceUtils.GetObjectsByQuery(
                    "account__v", 
                    fields,
                    string.Format("id IN {0} OR mobile_id__v IN {0}", ids.ToCommaSeperated()));

                if (accounts != null)
                {
                    // UnionWith adds to the caller's own set, so after the call ids also holds the
                    // matched accounts' id and mobile_id__v values.
                    ids.UnionWith(accounts.Select(x => x.id));
                    ids.UnionWith(accounts.Select(x => x.mobile_id__v));
                }
            }

            string accountIds = ids.ToCommaSeperated();
            dataService.WhereClause = "child_account__v in " + accountIds + " or parent_account__v in " + accountIds;

            //Join parent accounts
            var parentService = DataServiceFactory.GetInstance();
            parentService.ObjectName = "account__v";
            // The parent join is added before Execute so that GetParent can return it below. Rows
            // whose parent account did not join are then dropped, and the rest are grouped into
            // lists keyed by child account id.
            dataService.AddParent("parent_account__vr", parentService);
            dataService.Execute(true);

            //Return all child accounts found that have a valid parent account
            return dataService.GetSObjects()
                .OfType<MChildAccount>()
                .Where(x => x.GetParent("parent_account__vr") != null)
                .GroupBy(x => x.child_account__v)
                .ToDictionary(obj => obj.Key, obj => obj.ToList());
        }

        /// <summary>
        /// Retrieves single child account for each given account
        /// </summary>
        public static Dictionary<string, MChildAccount> SearchAttendeeChildAccount(HashSet<string> ids, string location)
        {
            // Holds exactly one chosen link per child account id.
            var childByAccount = new Dictionary<string, MChildAccount>();

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "child_account__v";
            dataService.SelectFields = ChildAccountFields;

            // checking to see if mobile_id exists (blank value for Hub users)
            if (GetMetadataProvider().GetFieldDefn("account__v", "mobile_id__v") != null)
            {
                var fields = new HashSet<string> { "id", "mobile_id__v" };
                var accounts = DataServiceUtils.GetObjectsByQuery(
                    "account__v",
                    fields,
                    string.Format("id IN {0} OR mobile_id__v IN {0}", ids.ToCommaSeperated()));

                if (accounts != null)
                {
                    // As in SearchAttendeeAllChildAccounts, the caller's ids set is enlarged with
                    // the matched id and mobile_id__v values.
                    ids.UnionWith(accounts.Select(x => x.id));
                    ids.UnionWith(accounts.Select(x => x.mobile_id__v));
                }
            }

            var accountIds = ids.ToCommaSeperated();
            dataService.WhereClause = "child_account__v in " + accountIds + " or parent_account__v in " + accountIds;
            dataService.Execute(true);
            var childAccounts = dataService.GetSObjects();
            // Groups by child id. The loop below visits every row but acts only on the first row
            // seen for each child id, because later rows find that key already present.
            var grouped = childAccounts.Cast<MChildAccount>().GroupBy(x => x.child_account__v);
            foreach (var item in childAccounts.Cast<MChildAccount>())
            {
                if (!childByAccount.ContainsKey(item.child_account__v))
                {
                    MChildAccount selected = null;
                    var relList = grouped.FirstOrDefault(x => x.Key == item.child_account__v).ToList();
                    if (relList != null)
                    {
                        // Selection order: a row whose parent is the given location, then a row
                        // whose parent is the child's primary parent, then the first row after
                        // sorting by CompareByFurigana. Example: child C with parents P1 and P2
                        // and location P2 gives the C–P2 row; with no location and
                        // primary_parent__v P1 it gives C–P1.
                        if (!string.IsNullOrEmpty(location))
                        {
                            selected = relList.FirstOrDefault(x => x.parent_account__v == location);
                            if (selected != null)
                            {
                                childByAccount.Add(selected.child_account__v, selected);
                            }
                        }

                        if (selected == null)
                        {
                            // IsPrimary queries the account store once for each row it tries.
                            selected = relList.FirstOrDefault(x => x.IsPrimary());
                            if (selected != null)
                            {
                                childByAccount.Add(selected.child_account__v, selected);
                            }
                            else
                            {
                                // Sort reorders relList, which ToList built as a separate list, so
                                // the grouped query results stay in their original order.
                                relList.Sort(CompareByFurigana);
                                var firstRel = relList.First();
                                childByAccount.Add(firstRel.child_account__v, firstRel);
                            }
                        }
                    }
                }
            }

            return childByAccount;
        }

        /// <summary>
        /// Returns whether furigana name ordering should be used.
        /// </summary>
        public static bool OrderedByFurigana()
        {
            // Furigana ordering needs both the parent_child_furigana__v field on child_account__v
            // and a user language that starts with 'JA' in any case; missing user info or language
            // counts as false.
            var metadataProvider = GetMetadataProvider();
            if (metadataProvider.GetObjectField("parent_child_furigana__v", "child_account__v") == null)
            {
                return false;
            }

            if (metadataProvider.GetUserInfo()?.userLanguage?.StartsWith("JA", StringComparison.OrdinalIgnoreCase) ?? false)
            {
                return true;
            }

            return false;
        }

        // Is parent account visible.
        private bool? _parentAccountVisible = null;
        public bool IsParentAccountVisible()
        {
            // Computed once per instance; later calls return the cached answer.
            if (_parentAccountVisible != null)
            {
                return (bool)_parentAccountVisible;
            }
            // Set to false before the lookup, so a missing view permission, an empty parent id or
            // an exception leaves a cached false and no retry.
            _parentAccountVisible = false;

            // Requires view permission on account__v's name__v field and a non-blank parent id
            // before any query runs.
            bool wanted_fields_exist = ServiceLocator.Current.GetInstance<IMetadataProvider>().Verify(FieldPermission.View, new string[] { "name__v" }, "account__v");
            bool dependent_fields_exist = !string.IsNullOrWhiteSpace(this.parent_account__v);
            if (wanted_fields_exist && dependent_fields_exist)
            {
                try
                {
                    // Also fills _parentAccount, so a later ParentAccount read returns this
                    // account without a second lookup.
                    _parentAccount = DataServiceUtils.GetObjectFromId("account__v", this.parent_account__v) as MAccount;
                    _parentAccountVisible = (_parentAccount != null);
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed, and the method then returns false.
                    ActivityLog.updateActionLog("MChildAccount.IsParentAccountVisible", id, "Error counting parent accounts: " + ex.Message);
                }
            }
            return (bool)_parentAccountVisible;
        }

        // Cached parent account.
        private MAccount _parentAccount = null;
        public MAccount ParentAccount
        {
            get
            {
                // Only a non-null account is cached, so when the parent cannot be read or found,
                // each access repeats the permission checks and the lookup.
                if (_parentAccount != null)
                {
                    return _parentAccount;
                }

                try
                {
                    var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
                    const string childAccountObject = "child_account__v";
                    const string accountObject = "account__v";
                    bool childAccountIsReadable = metadataProvider.HasReadPermission(childAccountObject);
                    bool accountIsReadable = metadataProvider.HasReadPermission(accountObject);
                    bool hasParentAccountId = !string.IsNullOrEmpty(this.parent_account__v);

                    // Needs read permission on both child_account__v and account__v plus a parent
                    // id; otherwise null is returned without a query.
                    if (!childAccountIsReadable || !accountIsReadable || !hasParentAccountId)
                    {
                        return null;
                    }
                    
                    _parentAccount = DataServiceUtils.GetObjectFromId("account__v", this.parent_account__v) as MAccount;
                }
                catch (Exception ex)
                {
                    // The exception is logged and the getter goes on to return _parentAccount,
                    // which is still null because the assignment did not complete.
                    ActivityLog.updateActionLog("MChildAccount.ParentAccount", id, "Error retrieving parent account: " + ex.Message);
                }

                return _parentAccount;
            }
        }

        /// <summary>
        /// Returns List of valid ChildAccounts for a list of accounts
        /// </summary>
        /// <param name="accountIds">List of accounts ids</param>
        /// <param name="isChild">Indicates if should look for accounts that are a child</param>
        /// <returns></returns>
        public static List<MChildAccount> GetChildAccounts(List<string> accountIds, bool isChild)
        {
            List<MChildAccount> childAccounts = new List<MChildAccount>();

            // If list is empty or null, then there are no child accounts.
            // Dont need to calculate again.
            if (accountIds == null || !accountIds.Any())
            { 
                // Null or empty input returns an empty list without any query.
                return childAccounts;
            }

            var objService = DataServiceFactory.GetInstance();
            objService.ObjectName = "child_account__v";
            objService.SelectFields = ChildAccountFields;

            // With isChild true, rows whose child_account__v is in the list match; with false,
            // rows whose parent_account__v is in the list match.
            if (isChild)
            {
                objService.WhereClause = " child_account__v in " + accountIds.ToCommaSeperated();
            }
            else
            {
                objService.WhereClause = " parent_account__v in " + accountIds.ToCommaSeperated();
            }

            objService.Execute(true);
            var queryResults = objService.GetSObjects();
            // When there are no rows, the empty list created above is returned.
            if (queryResults.Count > 0)
            {
                childAccounts = queryResults.Cast<MChildAccount>().ToList();
            }

            return childAccounts;
        }

        /// <summary>
        /// Returns a dictionary of ChildAccounts for a set of child\parent account pairs
        /// </summary>
        /// <param name="childParentPairs"></param>
        /// <returns>Dictionary of ChildAccounts keyed by pair, where the pair key is the parent id and the pair value is the child id</returns>
        public static Dictionary<KeyValuePair<string, string>, MChildAccount> GetChildAccounts(HashSet<KeyValuePair<string, string>> childParentPairs)
        {
            var childAccounts = new Dictionary<KeyValuePair<string, string>, MChildAccount>();
            // In each pair the Key is the parent id and the Value is the child id; GetChildAccount
            // builds its pair in that order.
            var parentIds = childParentPairs.Select(x => x.Key);
            var childIds = childParentPairs.Select(x => x.Value);

            var objService = DataServiceFactory.GetInstance();
            objService.ObjectName = "child_account__v";
            objService.SelectFields = ChildAccountFields;

            // The query crosses every parent with every child, so it can return combinations that
            // were not asked for. Example: pairs (P1,C1) and (P2,C2) can also fetch the P1–C2 row,
            // and the per-pair match below leaves it out.
            objService.WhereClause = " parent_account__v in " + parentIds.ToCommaSeperated() +
                                     " and child_account__v in " + childIds.ToCommaSeperated();
            
            objService.Execute(true);
            var queryResults = objService.GetSObjects();
            if (queryResults.Count > 0)
            {
               foreach (var pair in childParentPairs)
               {
                   // Each pair takes the first row matching both ids, scanning all results again
                   // for every pair; a pair with no matching row gets no entry.
                   var childAccount = queryResults.Cast<MChildAccount>().FirstOrDefault(x => x.child_account__v == pair.Value && x.parent_account__v == pair.Key);
                   if (childAccount != null)
                   {
                       childAccounts.Add(pair, childAccount);
                   }
               }
            }

            return childAccounts;
        }

        /// <summary>
        /// Returns a child Account based on the given parent and child account ids
        /// </summary>
        public static MChildAccount GetChildAccount(string parent, string child)
        {
            var pairs = new KeyValuePair<string, string>(parent, child);
            var childrenDict = GetChildAccounts(new HashSet<KeyValuePair<string, string>> { pairs });
            if (childrenDict.Count > 0)
            {
                // With a single pair the dictionary holds at most one entry, and that entry is the
                // requested row.
                return childrenDict.First().Value;
            }

            return null;
        }

        public static int CompareByParentChildName(MChildAccount x, MChildAccount y)
        {
            // A null name on x makes the rows equal whatever y holds. When only y's name is null,
            // String.CompareTo returns a positive value, so x sorts after y.
            if (x.parent_child_name__v == null)
            {
                return 0;
            }

            return x.parent_child_name__v.CompareTo(y.parent_child_name__v);
        }

        public static int CompareByFurigana(MChildAccount x, MChildAccount y)
        {
            // If A and B are null, then they are equal
            // If A is null then B is greater.
            // If B is null then A is greater.
            if (x == null)
            {
                return y == null ? 0 : -1;
            }

            if (y == null)
            {
                return 1;
            }
            
            // When IsNothing holds for x's furigana and IsSomething holds for y's, x sorts first;
            // when neither side has furigana, the names decide.
            if (StringExtensions.IsNothing(x.parent_child_furigana__v))
            {
                // If both items are empty, then they are equal
                return StringExtensions.IsSomething(y.parent_child_furigana__v) ? -1 : CompareByParentChildName(x, y);
            }

            // x has furigana and y has none, so y sorts first.
            if (StringExtensions.IsNothing(y.parent_child_furigana__v))
            {
                return 1;
            }

            int compared = 0;
            // OrderedByFurigana queries metadata on every comparison. When it returns false,
            // compared stays 0 and only parent_child_name__v decides, even for rows that have
            // furigana.
            if (OrderedByFurigana())
            {
                compared = x.parent_child_furigana__v.CompareTo(y.parent_child_furigana__v);
            }
            
            return compared != 0 ? compared : CompareByParentChildName(x, y);
        }

        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string child_account = "child_account__v";
            public const string parent_account = "parent_account__v";
        }
    }
}
