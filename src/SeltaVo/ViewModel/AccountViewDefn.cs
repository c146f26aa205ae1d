/*
 * Loads a saved account view, an account list, or the child-account view from the local SQLite
 * store, and turns its column and criteria strings into query structures that data services run.
 * LoadDefn fills the columns, criteria and flags first. The constructor then takes one of two
 * paths. It either parses them into SoqlElements and renders one statement, whose subqueries
 * ParseSoqlPartsSoql splits into separate SoqlParts, or it builds a DataServiceNode tree plus
 * MyAccountsFilterItem filters for child accounts. GetAccountDataService later assembles
 * IDataService graphs from whichever structure was built. Built definitions are cached in a static
 * dictionary keyed by the resolved view id.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.SynoTor;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.ViewModel
{   
    /// <summary>
    /// Holds one parsed view definition. Instances are only created through GetAcctViewDefn,
    /// because the constructor is private, and each one runs its whole load and parse during
    /// construction.
    /// </summary>
    [DebuggerDisplay("AccountViewDefn - {ViewName}")]
    public class AccountViewDefn
    {
        /// <summary>
        /// Both services are resolved from the service locator when the instance is constructed, so
        /// the locator must be configured before GetAcctViewDefn is first called.
        /// </summary>
        private readonly IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Backing field for AddressScope; it starts as "mine" to match the initial true value of
        /// AddressScopeMine.
        /// </summary>
        private string _addressScope = "mine";
        private string _ownershipScope = string.Empty;
        /// <summary>
        /// Filled by Initialize from the paired OperValue and OperString arrays, e.g. "gte" maps to
        /// "&gt;=" and both "c" and "sw" map to "like".
        /// </summary>
        private Dictionary<string, string> _operators = new Dictionary<string, string>();
        /// <summary>
        /// Stored statement__v text of the loaded view, or the fallback account query;
        /// SearchAccountsUserOwn inspects it for the owner placeholder.
        /// </summary>
        private string _queryString;
        private SeltaVo.Metadata.GetUserInfoResult _userInfo;
        private bool _isList;
        /// <summary>
        /// Cleared by LoadDefn when RepoDynamicAttribute reports that the dynamic attribute
        /// criteria could not be combined into a valid where clause; loading still continues.
        /// </summary>
        public bool IsValidView = true;

        /// <summary>
        /// True when the stored statement filters on the owner placeholder or the ownership scope
        /// is "mine"; set once at the end of LoadDefn.
        /// </summary>
        public bool ShouldSearchAccountsUserOwn;
        /// <summary>
        /// Configuration ids taken from dynamic attribute columns and criteria. It is a set, so an
        /// id used both as a column and in a criterion is kept once, and GetDataService only
        /// attaches the dynamic attribute child when the set is non-empty.
        /// </summary>
        private HashSet<string> _dacIdFields = new HashSet<string>();
        /// <summary>
        /// One filter per dynamic attribute criterion, combined by LoadDefn into _daWhereClause.
        /// </summary>
        private List<string> _daSearchCriteria = new List<string>();
        /// <summary>
        /// Combined dynamic attribute filter that GetDataService appends to the account where
        /// clause with "and".
        /// </summary>
        private string _daWhereClause = string.Empty;
        /// <summary>
        /// Column flags are set in LoadDefn from the object prefix of each column, e.g.
        /// "address__v.city_cda__v" sets HasColumnAddress. Criteria flags are set the same way from
        /// each criterion; child_account__vr. criteria count as account criteria and
        /// childaccount_tsf__v. criteria count as TSF criteria.
        /// </summary>
        public bool HasColumnAddress;
        public bool HasColumnTSF;
        public bool HasColumnProdMetrics;
        public bool HasColumnDynamicAttributes;
        public bool HasCriteriaAccount;
        public bool HasCriteriaAddress;
        public bool HasCriteriaTSF;
        public bool HasCriteriaProdMetrics;
        public bool HasCriteriaDynamicAttributes;

        /// <summary>
        /// Root of the child-account query tree. Parents are keyed by relationship name and
        /// children by object name. It is only built for a child-account view that is not a list,
        /// so it stays null otherwise.
        /// </summary>
        private DataServiceNode _cNode;

        /// <summary>
        /// Operator tokens as they appear in the middle segment of a stored criterion
        /// "field:::OP:::value".
        /// </summary>
        private const string EqualsOperator = "EQ";
        private const string NotEqualsOperator = "NE";
        private const string LessThanOperator = "LT";
        private const string GreaterThanOperator = "GT";
        private const string LessThanEqualOperator = "LTE";
        private const string GreaterThanEqualOperator = "GTE";
        private const string StartsWithOperator = "STARTSWITH";
        private const string InOperator = "IN";

        /// <summary>
        /// Process-wide cache keyed by the resolved ViewId, shared by all callers until Clear is
        /// called.
        /// </summary>
        private static Dictionary<string, AccountViewDefn> _cachedAcctViewDefn = new Dictionary<string, AccountViewDefn>();
        /// <summary>
        /// Paired by index with OperString, so both arrays must keep the same order. Initialize
        /// throws if OperString is shorter or a value here repeats.
        /// </summary>
        private static readonly string[] OperValue = new string[] { "eq", "ne", "lt", "gt", "lte", "gte", "c", "nc", "sw" };
        private static readonly string[] OperString = new string[] { "=", "!=", "<", ">", "<=", ">=", "like", "not like", "like" };

        public string ViewId { get; set; }
        public string ViewName { get; set; }
        /// <summary>
        /// Setting the scope also recomputes AddressScopeMine with a case-sensitive comparison to
        /// "mine", so any other text, including "Mine", makes AddressScopeAll true. The value must
        /// not be null, because Equals is called on it.
        /// </summary>
        public string AddressScope
        {
            get
            {
                return _addressScope;
            }
            set
            {
                _addressScope = value;
                AddressScopeMine = _addressScope.Equals("mine");
            }
        }
        public bool AddressScopeAll
        {
            get { return !AddressScopeMine; }
        }
        /// <summary>
        /// Starts true to match the default "mine" address scope; only the AddressScope setter
        /// changes it.
        /// </summary>
        public bool AddressScopeMine { get; private set; } = true;
        /// <summary>
        /// True only for the exact text "all". QueryTerrId starts as an empty string, so this reads
        /// false until a territory id is set.
        /// </summary>
        public bool QueryTerrIsAll { get { return QueryTerrId.Equals("all"); } }
        public string QueryTerrId { get; set; } = "";
        public string QueryTerrList { get; set; } = "";
        public string ViewScope { get; set; } = "private";
        /// <summary>
        /// A null scope counts as private, and only the exact text "public" counts as public;
        /// LoadDefn sets it from the public__v column.
        /// </summary>
        public bool IsPublic
        {
            get
            {
                if (ViewScope == null)
                {
                    return false;
                }
                else
                {
                    return ViewScope.Equals("public");
                }
            }
        }
        public string OwnerId { get; set; }
        /// <summary>
        /// Unlike AddressScope, the comparison is made on the literal, so a null scope just leaves
        /// OwnershipScopeMine false. LoadDefn only sets it when view__v has the ownership_scope__v
        /// field.
        /// </summary>
        public string OwnershipScope
        {
            get
            {
                return _ownershipScope;
            }

            set
            {
                _ownershipScope = value;
                OwnershipScopeMine = "mine".Equals(_ownershipScope);
            }
        }
        public bool OwnershipScopeMine { get; private set; } = false;

        private string[] _queryColumns = Array.Empty<string>();
        public Dictionary<string, string> LookupColumnMap { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Column paths such as "address__v.city_cda__v" or "toLabel(x)". The private setter and
        /// Array.Resize in LoadDefn both replace the backing array.
        /// BuildChildAccountDataServiceNode rewrites the paths into its own normalized form.
        /// </summary>
        public string[] QueryColumns
        {
            get
            {
                return _queryColumns;
            }
            private set
            {
                _queryColumns = value;
            }
        }
        /// <summary>
        /// Raw stored criteria split on ";;;", each in the form "field:::OP:::value". It stays null
        /// when no view row was read or the row had no criteria value.
        /// </summary>
        public string[] QueryCriteria { get; private set; }

        private readonly List<SoqlParts> _listSOQL = new List<SoqlParts>();    // list of the resulting SOQL strings each to be analyzed via VAQL

        /// <summary>
        /// Per-object select fields, where clauses and relation names collected by
        /// ParseQueryColumns, ParseQueryCriteria and AddChildRelationships; the account__v element
        /// is kept first.
        /// </summary>
        private List<SoqlElements> _listSoqlElements = new List<SoqlElements>();
        private bool _isChildAccountView = false;
        public bool IsChildAccountView
        {
            get
            {
                return _isChildAccountView;
            }
            set
            {
                _isChildAccountView = value;
            }
        }
        /// <summary>
        /// Filters parsed from QueryCriteria for the child-account view; this class only builds
        /// them and never turns them into where clauses.
        /// </summary>
        public List<MyAccountsFilterItem> CFilters { get; } = new List<MyAccountsFilterItem>();
        /// <summary>
        /// Relation names of child services that carry a where clause, rebuilt on every
        /// GetDataServiceForCriteriaOnly call.
        /// </summary>
        public Dictionary<string, bool> MapObjectCriteria = new Dictionary<string, bool>();

        /// <summary>
        /// The order matters. Initialize fills the operator map, and LoadDefn fills the columns,
        /// criteria and flags that every later step reads. BuildChildAccountDataServiceNode must
        /// run before BuildChildAccountFilterCriteria, because the filter step adds hidden criteria
        /// fields into the _cNode tree. A list that is also flagged as a child-account view still
        /// takes the SOQL path.
        /// </summary>
        private AccountViewDefn(string viewId, bool isList, bool isChildAccountView)
        {
            ViewId = viewId;
            this._isList = isList;
            this._isChildAccountView = isChildAccountView;
            Initialize();

            LoadDefn();

            if (!isChildAccountView || isList)
            {
                ParseSoqlParts();
            }
            else
            {
                BuildChildAccountDataServiceNode();
                BuildChildAccountFilterCriteria();
            }
        }

        /// <summary>
        /// Child-account views ignore criteriaOnly and return the child_account__v graph. Other
        /// views get either only the services backed by the parsed view, or that graph enlarged
        /// with address, TSF, parent link and dynamic attribute services. Each branch returns null
        /// when its source structure is missing.
        /// </summary>
        public IDataService GetAccountDataService(bool criteriaOnly = false)
        {
            if (IsChildAccountView)
            {
                return GetDataServiceForChildAccount();
            }
            if (criteriaOnly)
            {
                return GetDataServiceForCriteriaOnly();
            }
            return GetDataService();
        }

        /// <summary>
        /// Starts from the account__v SoqlParts and attaches each other part with both an object
        /// name and a relation name as a child under that relation name; a part whose service comes
        /// back null is skipped. MapObjectCriteria is cleared first, so it only reflects this call,
        /// and then records each relation whose child service has a where clause, once per
        /// relation.
        /// </summary>
        private IDataService GetDataServiceForCriteriaOnly()
        {
            MapObjectCriteria.Clear();
            var accountParts = SoqlParts.FindByObjectName(_listSOQL, "account__v");
            if (accountParts == null)
            {
                return null;
            }

            IDataService accountService = accountParts.GetDataService(this);
            foreach (var soqlParts in _listSOQL)
            {
                // Only child relationships of account__v are attached
                if (soqlParts.ObjectName.IsNothing() || soqlParts.ObjectName.Equals("account__v") || soqlParts.RelationName.IsNothing())
                {
                    continue;
                }

                IDataService childService = soqlParts.GetDataService(this);
                if (childService == null)
                {
                    continue;
                }

                // The relation name is both the child key on the account service and the key
                // recorded in MapObjectCriteria.
                accountService.AddChild(soqlParts.RelationName, childService);
                if (!string.IsNullOrEmpty(childService.WhereClause) && !MapObjectCriteria.ContainsKey(soqlParts.RelationName))
                {
                    MapObjectCriteria.Add(soqlParts.RelationName, true);
                }
            }
            return accountService;
        }

        /// <summary>
        /// Adds the default related services only where the view did not already supply one under
        /// the same relation name, so a view column on address__v keeps its own address service.
        /// TSF is added only once an address child exists, and the parent link only when metadata
        /// describes child_account__v.
        /// </summary>
        private IDataService GetDataService()
        {
            IDataService accountService = GetDataServiceForCriteriaOnly();
            if (accountService == null)
            {
                return null;
            }

            if (accountService.GetChild("address__vr") == null)
            {
                accountService.AddChild("address__vr", CreateAddressDataService(true));
            }

            if (accountService.GetChild("address__vr") != null && accountService.GetChild("tsf__vr") == null)
            {
                accountService.AddChild("tsf__vr", CreateTsfDataService());
            }

            if (_metadataProvider.GetDescribeObjectResult("child_account__v", null) != null && accountService.GetChild("parent_account__vr") == null)
            {
                accountService.AddChild("parent_account__vr", CreateParentAccountLinkDataService());
            }

            // Three conditions must all hold before a dynamic attribute service is attached. All
            // three metadata checks must pass. The view must use dynamic attributes as columns or
            // criteria. At least one configuration id must have been collected.
            bool hasDynamicAttributes = _metadataProvider.GetDescribeObjectResult("dynamic_attribute_configuration__v", null) != null
                                        && _metadataProvider.GetDescribeObjectResult("dynamic_attribute__v", null) != null
                                        && _metadataProvider.DoesFieldExist("dynamic_attribute__v", "dynamic_attribute_configuration__v");
            if (hasDynamicAttributes && (HasColumnDynamicAttributes || HasCriteriaDynamicAttributes) && _dacIdFields.Count > 0)
            {
                // The same id list filters both the attribute rows and their configurations.
                string configurationIds = StringUtils.ToCommaSeperated(_dacIdFields);

                IDataService attributeService = DataServiceFactory.GetInstance();
                attributeService.ObjectName = "dynamic_attribute__v";
                attributeService.SelectFields = RepoDynamicAttribute.DynamicAttributeFields;
                attributeService.ResultType = typeof(MDynamicAttribute);
                // Latest active attribute per account and configuration; multi-select picklists keep one row per selected value
                attributeService.WhereClause = "id in (select id from (select id, max(modified_date__v) from dynamic_attribute__v"
                                             + " where active__v = 'true' and dynamic_attribute_record_type__v != 'multi_select_picklist__v'"
                                             + " group by account__v, dynamic_attribute_configuration__v)"
                                             + " union select id from (select id, max(modified_date__v) from dynamic_attribute__v"
                                             + " where active__v = 'true' and dynamic_attribute_record_type__v = 'multi_select_picklist__v'"
                                             + " group by account__v, dynamic_attribute_configuration__v,dynamic_attribute_value_text__v))"
                                             + " and dynamic_attribute_configuration__v in " + configurationIds;

                // The dynamic attribute criteria filter the account query itself and are joined to
                // any existing account filter with "and".
                if (HasCriteriaDynamicAttributes && !string.IsNullOrEmpty(_daWhereClause) && accountService.ObjectName == "account__v")
                {
                    accountService.WhereClause = string.IsNullOrEmpty(accountService.WhereClause)
                        ? _daWhereClause
                        : accountService.WhereClause + " and " + _daWhereClause;
                }

                IDataService configurationService = DataServiceFactory.GetInstance();
                configurationService.ObjectName = "dynamic_attribute_configuration__v";
                configurationService.SelectFields = RepoDynamicAttribute.DynamicAttributeConfigurationFields;
                configurationService.ResultType = typeof(MDynamicAttributeConfiguration);
                configurationService.WhereClause = "id in " + configurationIds;
                // Only active configurations are kept when the status field exists in metadata;
                // without it, every listed configuration is loaded.
                if (_metadataProvider.DoesFieldExist("dynamic_attribute_configuration__v", "dynamic_attribute_configuration_status__v"))
                {
                    configurationService.WhereClause = configurationService.WhereClause + " and dynamic_attribute_configuration_status__v = 'active__v'";
                }

                // The object type lookup is attached as a parent of the configuration only when
                // the configuration object has that field.
                if (_metadataProvider.GetFieldDefn("dynamic_attribute_configuration__v", "object_type__v") != null)
                {
                    IDataService objectTypeService = DataServiceFactory.GetInstance();
                    objectTypeService.ObjectName = "object_type__v";
                    objectTypeService.SelectFields = new HashSet<string>() { "id", "name__v", "api_name__v" };
                    configurationService.AddParent("object_type__v", objectTypeService);
                }

                // The resulting chain runs from the account to its dynamic_attributes__vr
                // children, then to each attribute's configuration parent, then optionally to that
                // configuration's object type.
                attributeService.AddParent("dynamic_attribute_configuration__vr", configurationService);
                accountService.AddChild("dynamic_attributes__vr", attributeService);
            }
            return accountService;
        }

        /// <summary>
        /// The child-account path passes false for the account reached through child_account__vr,
        /// so those addresses come unsorted.
        /// </summary>
        private IDataService CreateAddressDataService(bool orderByName)
        {
            IDataService addressService = DataServiceFactory.GetInstance();
            addressService.ObjectName = "address__v";
            addressService.SelectFields = MAddress.MyAccountsClassicViewFields;
            if (orderByName)
            {
                // COLLATE NOCASE makes the name sort ignore letter case.
                addressService.OrderByClause = "Order by name__v COLLATE NOCASE";
            }
            return addressService;
        }

        /// <summary>
        /// Limits TSF rows to the user's territories; when the user has none, no where clause is
        /// set and the rows are unfiltered.
        /// </summary>
        private IDataService CreateTsfDataService()
        {
            IDataService tsfService = DataServiceFactory.GetInstance();
            tsfService.ObjectName = "tsf__v";
            tsfService.SelectFields = new HashSet<string>() { "address__v", "preferred_account__v", "modified_date__v", "territory__v", "territory_name__v" };
            string territoryWhere = GenerateWhereClauseForTerritories();
            if (territoryWhere.IsSomething())
            {
                tsfService.WhereClause = territoryWhere;
            }
            return tsfService;
        }

        /// <summary>
        /// Used as the parent_account__vr child of an account; it selects only the link id and the
        /// child_account__v field.
        /// </summary>
        private IDataService CreateParentAccountLinkDataService()
        {
            IDataService linkService = DataServiceFactory.GetInstance();
            linkService.ObjectName = "child_account__v";
            linkService.SelectFields = new HashSet<string>() { "id", "child_account__v" };
            return linkService;
        }

        /// <summary>
        /// Turns a DataServiceNode into a service with the node's object, fields and where clause.
        /// For account__v it guarantees a non-null field set containing ispersonaccount__v and the
        /// classic view fields, plus the email fields when they are defined.
        /// AddParentDataServiceForChildAccount relies on that non-null set when it adds more
        /// account fields.
        /// </summary>
        private IDataService CreateNodeDataService(DataServiceNode node)
        {
            IDataService ds = DataServiceFactory.GetInstance();
            ds.ObjectName = node.ObjectName;
            ds.SelectFields = node.SelectFields;
            if (ds.ObjectName == "account__v")
            {
                if (ds.SelectFields == null)
                {
                    ds.SelectFields = new HashSet<string>() { "ispersonaccount__v" };
                }
                else
                {
                    ds.SelectFields.Add("ispersonaccount__v");
                }
                ds.SelectFields.UnionWith(MAccount.MyAccountsClassicViewFields);
                if (MAccount.AcctEmailFields != null)
                {
                    ds.SelectFields.UnionWith(MAccount.AcctEmailFields);
                }
            }
            ds.WhereClause = node.WhereClause;
            return ds;
        }

        /// <summary>
        /// Walks node.Parents recursively, building one service per parent and attaching it under
        /// its relationship key. Each parent's own parents and children are then added to that new
        /// service, so the service graph mirrors the node tree at any depth. Account parents also
        /// get extra contact and order fields plus the same address and TSF children the main
        /// account query uses.
        /// </summary>
        private void AddParentDataServiceForChildAccount(IDataService ds, DataServiceNode node)
        {
            if (ds == null || node == null || node.Parents == null || node.Parents.Count == 0)
            {
                return;
            }

            foreach (var pair in node.Parents)
            {
                DataServiceNode parentNode = pair.Value;
                IDataService parentService = CreateNodeDataService(parentNode);

                if (parentNode.ObjectName == "account__v")
                {
                    parentService.SelectFields.Add("do_not_call__v");
                    parentService.SelectFields.Add("formatted_name__v");
                    parentService.SelectFields.UnionWith(MAccount.OrderTypeFields);

                    if (parentService.GetChild("address__vr") == null)
                    {
                        parentService.AddChild("address__vr", CreateAddressDataService(true));
                    }
                    if (parentService.GetChild("address__vr") != null && parentService.GetChild("tsf__vr") == null)
                    {
                        parentService.AddChild("tsf__vr", CreateTsfDataService());
                    }
                }

                ds.AddParent(pair.Key, parentService);
                if (parentNode.Parents != null && parentNode.Parents.Count > 0)
                {
                    AddParentDataServiceForChildAccount(parentService, parentNode);
                }
                if (parentNode.Childen != null && parentNode.Childen.Count > 0)
                {
                    AddChildDataServiceForChildAccount(parentService, parentNode);
                }
            }
        }

        /// <summary>
        /// Mirror of the parent walk for node.Childen; each child is again expanded in both
        /// directions.
        /// </summary>
        private void AddChildDataServiceForChildAccount(IDataService ds, DataServiceNode node)
        {
            if (ds == null || node == null || node.Childen == null || node.Childen.Count == 0)
            {
                return;
            }

            foreach (var pair in node.Childen)
            {
                DataServiceNode childNode = pair.Value;
                string relationName = pair.Key;
                // BuildChildAccountDataServiceNode keys child nodes by object name, so the two
                // child objects it knows are renamed to the relationship names the service graph
                // uses. Other keys pass through unchanged.
                if (relationName == "childaccount_tsf__v")
                {
                    relationName = "child_account_tsfs__vr";
                }
                else if (relationName == "product_metrics__v")
                {
                    relationName = "product_metrics__vr";
                }

                IDataService childService = CreateNodeDataService(childNode);

                // Each known child object always gets a fixed set of extra fields on top of the
                // view's columns; e.g. a TSF child always selects territory__v, address__v and
                // territory_name__v.
                switch (childNode.ObjectName)
                {
                    case "tsf__v":
                        childService.SelectFields.Add("territory__v");
                        childService.SelectFields.Add("address__v");
                        childService.SelectFields.Add("territory_name__v");
                        break;
                    case "childaccount_tsf__v":
                        childService.SelectFields.Add("territory__v");
                        break;
                    case "address__v":
                        childService.SelectFields.Add("primary_cda__v");
                        childService.SelectFields.UnionWith(MAddress.MyAccountsClassicViewFields);
                        if (MAddress.AddrEmailFields != null)
                        {
                            childService.SelectFields.UnionWith(MAddress.AddrEmailFields);
                        }
                        break;
                    case "product_metrics__v":
                        childService.SelectFields.Add("products__v");
                        childService.SelectFields.Add("detail_group__v");
                        childService.SelectFields.Add("modified_date__v");
                        break;
                }

                ds.AddChild(relationName, childService);
                if (childNode.Parents != null && childNode.Parents.Count > 0)
                {
                    AddParentDataServiceForChildAccount(childService, childNode);
                }
                if (childNode.Childen != null && childNode.Childen.Count > 0)
                {
                    AddChildDataServiceForChildAccount(childService, childNode);
                }
            }
        }

        /// <summary>
        /// Returns null unless BuildChildAccountDataServiceNode ran. The root's select fields are
        /// extended with the four link fields. An owner filter is added when the ownership scope is
        /// "mine" and child_account__v has ownerid__v.
        /// </summary>
        private IDataService GetDataServiceForChildAccount()
        {
            if (_cNode == null)
            {
                return null;
            }

            IDataService childAccountService = DataServiceFactory.GetInstance();
            childAccountService.ObjectName = "child_account__v";
            childAccountService.SelectFields = _cNode.SelectFields;
            foreach (var requiredField in new[] { "parent_child_name__v", "parent_account__v", "child_account__v", "parent_child_furigana__v" })
            {
                childAccountService.SelectFields.Add(requiredField);
            }

            if (OwnershipScopeMine && _metadataProvider.DoesFieldExist("child_account__v", "ownerid__v"))
            {
                // The owner clause follows any existing node filter with "and"; with no filter it
                // stands alone, e.g. "ownerid__v = 'U1'".
                string ownerClause = "ownerid__v = '" + _metadataProvider.GetUserInfo().userId + "'";
                _cNode.WhereClause = string.IsNullOrEmpty(_cNode.WhereClause) ? ownerClause : _cNode.WhereClause + " and " + ownerClause;
            }
            childAccountService.WhereClause = _cNode.WhereClause;

            AddParentDataServiceForChildAccount(childAccountService, _cNode);
            AddChildDataServiceForChildAccount(childAccountService, _cNode);

            // When present, the account reached through child_account__vr gets an unsorted address
            // child and a parent link child unless the tree already supplied them.
            IDataService childAccountParent = childAccountService.GetParent("child_account__vr");
            if (childAccountParent != null)
            {
                if (childAccountParent.GetChild("address__vr") == null)
                {
                    childAccountParent.AddChild("address__vr", CreateAddressDataService(false));
                }
                if (childAccountParent.GetChild("parent_account__vr") == null)
                {
                    childAccountParent.AddChild("parent_account__vr", CreateParentAccountLinkDataService());
                }
            }
            return childAccountService;
        }

        /// <summary>
        /// Territory names are collected into a set, so duplicates collapse. One name yields an
        /// equality filter and several yield an IN filter built by StringUtils.ToCommaSeperated.
        /// None yields null, which CreateTsfDataService treats as no filter.
        /// </summary>
        private string GenerateWhereClauseForTerritories()
        {
            var territoryNames = new HashSet<string>();
            foreach (ITerritoryObject territory in RepoTerritory.GetUserTerritories(false))
            {
                territoryNames.Add(territory.Name);
            }

            if (territoryNames.Count == 1)
            {
                return "territory_name__v = '" + territoryNames.First() + "'";
            }
            if (territoryNames.Count > 1)
            {
                return "territory_name__v in " + StringUtils.ToCommaSeperated(territoryNames);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds CFilters from QueryCriteria. A criterion is dropped unless it splits on ":::"
        /// into exactly three parts and uses a known operator; e.g.
        /// "child_account__vr.name__v:::STARTSWITH:::Ab" becomes a StartsWith filter on that path
        /// with value "Ab". Fields the filter needs that the columns did not select are then added
        /// to _cNode, and the item is marked as a hidden criteria column.
        /// </summary>
        private void BuildChildAccountFilterCriteria()
        {
            this.CFilters.Clear();
            if (this.QueryCriteria != null && this.QueryCriteria.Length > 0)
            {
                foreach (var criteria in this.QueryCriteria)
                {
                    string[] parts = criteria.Split(new string[] { ":::" }, StringSplitOptions.None);

                    if (parts != null && parts.Length == 3)
                    {
                        var item = new MyAccountsFilterItem();
                        var valid = true;
                        item.FieldName = parts[0];
                        item.ComparisonValue = parts[2];
                        switch (parts[1])
                        {
                            case EqualsOperator:
                                item.ComparisonOperator = MyAccountsExpressionType.Equal;
                                break;
                            case NotEqualsOperator:
                                item.ComparisonOperator = MyAccountsExpressionType.NotEqual;
                                break;
                            case LessThanOperator:
                                item.ComparisonOperator = MyAccountsExpressionType.LessThan;
                                break;
                            case GreaterThanOperator:
                                item.ComparisonOperator = MyAccountsExpressionType.GreaterThan;
                                break;
                            case LessThanEqualOperator:
                                item.ComparisonOperator = MyAccountsExpressionType.LessThanOrEqual;
                                break;
                            case GreaterThanEqualOperator:
                                item.ComparisonOperator = MyAccountsExpressionType.GreaterThanOrEqual;
                                break;
                            case StartsWithOperator:
                                item.ComparisonOperator = MyAccountsExpressionType.StartsWith;
                                break;
                            case InOperator:
                                item.ComparisonOperator = MyAccountsExpressionType.Includes;
                                break;
                            default:
                                valid = false;
                                break;
                        }

                        if (valid)
                        {
                            // The filter is kept before the tree update runs, so an exception
                            // while adding hidden fields is only logged and does not drop the
                            // filter.
                            this.CFilters.Add(item);

                            //Is this a hidden criteria? Data Service select fields need to be updated accordingly
                            try
                            {
                                var parts1 = item.FieldName.Split('.');
                                if (parts1 != null && parts1.Length != 0)
                                {
                                    // The tree update recognizes three shapes, mirroring
                                    // BuildChildAccountDataServiceNode: a relationship path, a
                                    // plain child_account__v field, and a field on a TSF or
                                    // product metrics child.
                                    if (this._cNode != null)
                                    {
                                        //Relationship fields
                                        if (ConstantsAPI.EndsWithRelationshipSuffix(parts1[0]))
                                        {
                                            //relationship fields Ex. parent_account__vr.<field> or child_account__vr.<field>
                                            if (!string.IsNullOrEmpty(parts1[0]))
                                            {
                                                // The prefix must match the outbound relationship of
                                                // a lookup field on child_account__v. Otherwise the
                                                // criterion adds nothing to the tree and the item
                                                // keeps IsHiddenCriteriaColumn false.
                                                var f = this._metadataProvider.GetObjectFields("child_account__v").Where(x => x.RelationshipOutboundName == parts1[0] && !string.IsNullOrEmpty(x.ReferenceTo)).FirstOrDefault();
                                                if (f != null)
                                                {
                                                    if (!this._cNode.Parents.ContainsKey(parts1[0]))
                                                    {
                                                        DataServiceNode child = new DataServiceNode()
                                                        {
                                                            ObjectName = f.ReferenceTo,
                                                            SelectFields = new HashSet<string>()
                                                        };
                                                        this._cNode.Parents[parts1[0]] = child;
                                                    }

                                                    // A middle relationship segment with a field after
                                                    // it, e.g. "parent_account__vr.x__vr.field__v", is
                                                    // resolved as a child relationship of the referenced
                                                    // object, and the field is added to that grandchild
                                                    // node.
                                                    if (ConstantsAPI.EndsWithRelationshipSuffix(parts1[1]) && parts1.Length > 2)
                                                    {
                                                        var gdd = _metadataProvider.GetDescribeObjectResult(f.ReferenceTo, null);
                                                        var childRelationship = gdd?.ChildRelationships.Where(x => x.Name == parts1[1]).FirstOrDefault();
                                                        if (childRelationship != null)
                                                        {
                                                            if (this._cNode.Parents[parts1[0]].Childen == null)
                                                            {
                                                                this._cNode.Parents[parts1[0]].Childen = new Dictionary<string, DataServiceNode>();
                                                            }
                                                            if (!this._cNode.Parents[parts1[0]].Childen.ContainsKey(parts1[1]))
                                                            {
                                                                DataServiceNode child = new DataServiceNode()
                                                                {
                                                                    ObjectName = childRelationship.ChildObject,
                                                                    SelectFields = new HashSet<string>()
                                                                };
                                                                this._cNode.Parents[parts1[0]].Childen[parts1[1]] = child;
                                                            }

                                                            if (parts1.Length == 3 && !this._cNode.Parents[parts1[0]].Childen[parts1[1]].SelectFields.Contains(parts1[2]))
                                                            {
                                                                var f1 = _metadataProvider.GetFieldDefn(childRelationship.ChildObject, parts1[2]);
                                                                if (f1 != null && !string.IsNullOrEmpty(f1.RelationshipOutboundName) && !string.IsNullOrEmpty(f1.ReferenceTo) &&
                                                                    this._cNode.Parents.ContainsKey(parts1[0]) && this._cNode.Parents[parts1[0]].Childen != null)
                                                                {
                                                                    if (this._cNode.Parents[parts1[0]].Childen[parts1[1]].Parents == null || !this._cNode.Parents[parts1[0]].Childen[parts1[1]].Parents.ContainsKey(f1.RelationshipOutboundName))
                                                                    {
                                                                        if (this._cNode.Parents[parts1[0]].Childen[parts1[1]].Parents == null)
                                                                        { this._cNode.Parents[parts1[0]].Childen[parts1[1]].Parents = new Dictionary<string, DataServiceNode>(); }
                                                                        DataServiceNode parentNode = new DataServiceNode()
                                                                        {
                                                                            ObjectName = f1.ReferenceTo,
                                                                            SelectFields = new HashSet<string>()
                                                                        };
                                                                        this._cNode.Parents[parts1[0]].Childen[parts1[1]].Parents[f1.RelationshipOutboundName] = parentNode;
                                                                    }
                                                                }
                                                                // In this two-hop case the field is only added, and
                                                                // the item only flagged, when the grandchild node
                                                                // did not already select it.
                                                                this._cNode.Parents[parts1[0]].Childen[parts1[1]].SelectFields.Add(parts1[2]);
                                                                item.IsHiddenCriteriaColumn = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // For a plain parent field, the definition is looked
                                                        // up on account__v, and a lookup field there also
                                                        // gets its own parent node. The item is flagged
                                                        // hidden even when the field was already selected.
                                                        if (!this._cNode.Parents[parts1[0]].SelectFields.Contains(parts1[1]))
                                                        {
                                                            var field = this._metadataProvider.GetFieldDefn("account__v", parts1[1]);
                                                            if (field != null && !string.IsNullOrEmpty(field.RelationshipOutboundName) && !string.IsNullOrEmpty(field.ReferenceTo) &&
                                                                this._cNode.Parents.ContainsKey(parts1[0]))
                                                            {
                                                                if (this._cNode.Parents[parts1[0]].Parents == null || !this._cNode.Parents[parts1[0]].Parents.ContainsKey(field.RelationshipOutboundName))
                                                                {
                                                                    if (this._cNode.Parents[parts1[0]].Parents == null)
                                                                    { this._cNode.Parents[parts1[0]].Parents = new Dictionary<string, DataServiceNode>(); }
                                                                    DataServiceNode parentNode = new DataServiceNode()
                                                                    {
                                                                        ObjectName = field.ReferenceTo,
                                                                        SelectFields = new HashSet<string>()
                                                                    };
                                                                    this._cNode.Parents[parts1[0]].Parents[field.RelationshipOutboundName] = parentNode;
                                                                }
                                                            }
                                                            this._cNode.Parents[parts1[0]].SelectFields.Add(parts1[1]);
                                                        }
                                                        item.IsHiddenCriteriaColumn = true;
                                                    }
                                                }
                                            }
                                        }
                                        else if (parts1.Length == 1 && this._cNode.SelectFields != null && !this._cNode.SelectFields.Contains(parts1[0]))
                                        {
                                            //Field of child_account__v
                                            this._cNode.SelectFields.Add(parts1[0]);
                                            // A single-segment criterion is a field of
                                            // child_account__v itself. If it is a lookup, its
                                            // referenced record is added as a parent under the
                                            // relationship name unless one already exists.
                                            var f = this._metadataProvider.GetFieldDefn("child_account__v", parts1[0]);
                                            if (f != null && !string.IsNullOrEmpty(f.RelationshipOutboundName) && !string.IsNullOrEmpty(f.ReferenceTo) &&
                                                !this._cNode.Parents.ContainsKey(f.RelationshipOutboundName))
                                            {
                                                DataServiceNode child = new DataServiceNode()
                                                {
                                                    ObjectName = f.ReferenceTo,
                                                   SelectFields = new HashSet<string>()
                                                };
                                                this._cNode.Parents[f.RelationshipOutboundName] = child;
                                            }
                                            item.IsHiddenCriteriaColumn = true;
                                        }
                                        //If the criteria field is from childaccount_tsf__v or product_metrics__v child relationship Ex. childaccount_tsf__v.territory__v
                                        else if (parts1.Length >= 2 && (parts1[0] == "childaccount_tsf__v" || parts1[0] == "product_metrics__v"))
                                        {
                                            // TSF and product metrics criteria add a child node
                                            // keyed by object name, but only if child_account__v
                                            // lists that object as a child relationship. Product
                                            // metrics children also get product and detail group
                                            // parents, as in the column parsing.
                                            var gdd = _metadataProvider.GetDescribeObjectResult("child_account__v", null);
                                            var childRelationship = gdd?.ChildRelationships.Where(x => x.ChildObject == parts1[0]).FirstOrDefault();
                                            if (childRelationship != null)
                                            {
                                                if (this._cNode.Childen == null)
                                                {
                                                    this._cNode.Childen = new Dictionary<string, DataServiceNode>();
                                                }
                                                if (!this._cNode.Childen.ContainsKey(parts1[0]))
                                                {
                                                    DataServiceNode child = new DataServiceNode()
                                                    {
                                                        ObjectName = parts1[0],
                                                        SelectFields = new HashSet<string>()
                                                    };
                                                    this._cNode.Childen[parts1[0]] = child;
                                                    if (parts1[0] == "product_metrics__v")
                                                    {
                                                        child.Parents = new Dictionary<string, DataServiceNode>();
                                                        child.Parents["product__vr"] = new DataServiceNode()
                                                        {
                                                            ObjectName = "product__v",
                                                            SelectFields = new HashSet<string>()
                                                        };
                                                        child.Parents["detail_group__vr"] = new DataServiceNode()
                                                        {
                                                            ObjectName = "detail_group__v",
                                                            SelectFields = new HashSet<string>()
                                                        };
                                                    }
                                                }
                                                if (!this._cNode.Childen[parts1[0]].SelectFields.Contains(parts1[1]))
                                                {
                                                    this._cNode.Childen[parts1[0]].SelectFields.Add(parts1[1]);
                                                    var field = this._metadataProvider.GetFieldDefn(parts1[0], parts1[1]);
                                                    if (field != null && !string.IsNullOrEmpty(field.RelationshipOutboundName) && !string.IsNullOrEmpty(field.ReferenceTo))
                                                    {
                                                        if (this._cNode.Childen[parts1[0]].Parents == null || !this._cNode.Childen[parts1[0]].Parents.ContainsKey(field.RelationshipOutboundName))
                                                        {
                                                            if (this._cNode.Childen[parts1[0]].Parents == null)
                                                            { this._cNode.Childen[parts1[0]].Parents = new Dictionary<string, DataServiceNode>(); }
                                                            DataServiceNode parentNode = new DataServiceNode()
                                                            {
                                                                ObjectName = field.ReferenceTo,
                                                                SelectFields = new HashSet<string>()
                                                            };
                                                            this._cNode.Childen[parts1[0]].Parents[field.RelationshipOutboundName] = parentNode;
                                                        }
                                                    }
                                                }
                                                item.IsHiddenCriteriaColumn = true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exp)
                            {
                                // Exceptions are logged per criterion and the loop moves on to the
                                // next one.
                                Logger.Critical("BuildChildAccountFilterCriteria method in AccountViewDefn", exp.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the child_account__v query tree from QueryColumns. When at least one column is
        /// recognized, QueryColumns is replaced with normalized paths made of a relation or object,
        /// the target object and the field. Columns that match neither a lookup relationship nor a
        /// child relationship are left out of the rewritten list.
        /// </summary>
        private void BuildChildAccountDataServiceNode()
        {
            this._cNode = new DataServiceNode()
            {
                ObjectName = "child_account__v",
                SelectFields = new HashSet<string>(),
            };
            this._cNode.Parents = new Dictionary<string, DataServiceNode>();

            var qs = new List<string>();
            foreach (var query in this.QueryColumns)
            {
                String col = query;
                if (col.StartsWith("toLabel("))
                {
                    //Special case for toLabel
                    col = col.Substring(8, col.Length - 9);         // "toLabel(something)"  ==> "something" 

                }
                var parts = col.Split('.');
                if (parts != null && parts.Length > 1)
                {
                    if (ConstantsAPI.EndsWithRelationshipSuffix(parts[0]))
                    {
                        //relationship fields Ex. parent_account__vr.<field> or child_account__vr.<field>
                        var f = this._metadataProvider.GetObjectFields("child_account__v").Where(x => x.RelationshipOutboundName == parts[0] && !string.IsNullOrEmpty(x.ReferenceTo)).FirstOrDefault();
                        // The prefix counts as a relationship only if some child_account__v field
                        // uses it as outbound relationship name and refers to an object. The
                        // parent node is keyed by that name and typed by the referenced object.
                        if (f != null)
                        {
                            if (!this._cNode.Parents.ContainsKey(parts[0]))
                            {
                                DataServiceNode child = new DataServiceNode()
                                {
                                    ObjectName = f.ReferenceTo,
                                    SelectFields = new HashSet<string>()
                                };
                                this._cNode.Parents[parts[0]] = child;
                            }

                            // Three segments with a relationship in the middle, e.g.
                            // "parent_account__vr.x__vr.field__v", reach a child object of the
                            // referenced record. The list entry becomes the relation, the child
                            // object and the field.
                            if (ConstantsAPI.EndsWithRelationshipSuffix(parts[1]) && parts.Length > 2)
                            {
                                var gdd = _metadataProvider.GetDescribeObjectResult(f.ReferenceTo, null);
                                var childRelationship = gdd?.ChildRelationships.Where(x => x.Name == parts[1]).FirstOrDefault();
                                if (childRelationship != null)
                                {
                                    if (this._cNode.Parents[parts[0]].Childen == null)
                                    {
                                        this._cNode.Parents[parts[0]].Childen = new Dictionary<string, DataServiceNode>();
                                    }
                                    if (!this._cNode.Parents[parts[0]].Childen.ContainsKey(parts[1]))
                                    {
                                        DataServiceNode child = new DataServiceNode()
                                        {
                                            ObjectName = childRelationship.ChildObject,
                                            SelectFields = new HashSet<string>()
                                        };
                                        this._cNode.Parents[parts[0]].Childen[parts[1]] = child;
                                    }

                                    if (parts.Length == 3 && !this._cNode.Parents[parts[0]].Childen[parts[1]].SelectFields.Contains(parts[2]))
                                    {
                                        this._cNode.Parents[parts[0]].Childen[parts[1]].SelectFields.Add(parts[2]);
                                        var f1 = _metadataProvider.GetFieldDefn(childRelationship.ChildObject, parts[2]);
                                        if (f1 != null && !string.IsNullOrEmpty(f1.RelationshipOutboundName) && !string.IsNullOrEmpty(f1.ReferenceTo) &&
                                            this._cNode.Parents.ContainsKey(parts[0]) && this._cNode.Parents[parts[0]].Childen != null)
                                        {
                                            if (this._cNode.Parents[parts[0]].Childen[parts[1]].Parents == null || !this._cNode.Parents[parts[0]].Childen[parts[1]].Parents.ContainsKey(f1.RelationshipOutboundName))
                                            {
                                                if (this._cNode.Parents[parts[0]].Childen[parts[1]].Parents == null)
                                                { this._cNode.Parents[parts[0]].Childen[parts[1]].Parents = new Dictionary<string, DataServiceNode>(); }
                                                DataServiceNode parentNode = new DataServiceNode()
                                                {
                                                    ObjectName = f1.ReferenceTo,
                                                    SelectFields = new HashSet<string>()
                                                };
                                                this._cNode.Parents[parts[0]].Childen[parts[1]].Parents[f1.RelationshipOutboundName] = parentNode;
                                            }
                                        }
                                    }
                                    qs.Add(parts[0] + "." + childRelationship.ChildObject + "." + parts[2]);
                                }
                            }
                            else
                            {
                                // For a plain parent field, the field is added to the parent node;
                                // if account__v defines it as a lookup, its referenced object
                                // becomes a grandparent node. The list entry inserts the
                                // referenced object, so "parent_account__vr.name__v" becomes
                                // "parent_account__vr.account__v.name__v" when the field refers to
                                // account__v.
                                if (!this._cNode.Parents[parts[0]].SelectFields.Contains(parts[1]))
                                {
                                    this._cNode.Parents[parts[0]].SelectFields.Add(parts[1]);
                                    var field = this._metadataProvider.GetFieldDefn("account__v", parts[1]);
                                    if (field != null && !string.IsNullOrEmpty(field.RelationshipOutboundName) && !string.IsNullOrEmpty(field.ReferenceTo) && 
                                        this._cNode.Parents.ContainsKey(parts[0]))
                                    {
                                        if (this._cNode.Parents[parts[0]].Parents == null || !this._cNode.Parents[parts[0]].Parents.ContainsKey(field.RelationshipOutboundName))
                                        {
                                            if (this._cNode.Parents[parts[0]].Parents == null)
                                            { this._cNode.Parents[parts[0]].Parents = new Dictionary<string, DataServiceNode>(); }
                                            DataServiceNode parentNode = new DataServiceNode()
                                            {
                                                ObjectName = field.ReferenceTo,
                                                SelectFields = new HashSet<string>()
                                            };
                                            this._cNode.Parents[parts[0]].Parents[field.RelationshipOutboundName] = parentNode;
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(f.ReferenceTo))
                                {
                                    qs.Add(parts[0] + "." + f.ReferenceTo + "." + string.Join(".", parts.Skip(1)));
                                }
                            }
                        }
                    }
                    else
                    {
                        //Child Relationship
                        var gdd = _metadataProvider.GetDescribeObjectResult("child_account__v", null);
                        // A non-relationship prefix is read as a child object of child_account__v;
                        // columns whose prefix is no such child are dropped.
                        var childRelationship = gdd?.ChildRelationships.Where(x => x.ChildObject == parts[0]).FirstOrDefault();
                        if (childRelationship != null)
                        {
                            if (this._cNode.Childen == null)
                            {
                                this._cNode.Childen = new Dictionary<string, DataServiceNode>();
                            }
                            if (!this._cNode.Childen.ContainsKey(parts[0]))
                            {
                                DataServiceNode child = new DataServiceNode()
                                {
                                    ObjectName = parts[0],
                                    SelectFields = new HashSet<string>()
                                };
                                this._cNode.Childen[parts[0]] = child;
                                //product_metrics__v needs its product and detail group parents
                                if (parts[0] == "product_metrics__v")
                                {
                                    child.Parents = new Dictionary<string, DataServiceNode>();

                                    child.Parents["product__vr"] = new DataServiceNode()
                                    {
                                        ObjectName = "product__v",
                                        SelectFields = new HashSet<string>()
                                    };

                                    child.Parents["detail_group__vr"] = new DataServiceNode()
                                    {
                                        ObjectName = "detail_group__v",
                                        SelectFields = new HashSet<string>()
                                    };
                                }
                            }
                            if (!this._cNode.Childen[parts[0]].SelectFields.Contains(parts[1]))
                            {
                                this._cNode.Childen[parts[0]].SelectFields.Add(parts[1]);
                                // Only TSF and product metrics children have their lookup fields
                                // expanded into parent nodes.
                                if (parts[0] == "childaccount_tsf__v" || parts[0] == "product_metrics__v")
                                {
                                    var field = this._metadataProvider.GetFieldDefn(parts[0], parts[1]);
                                    if (field != null && !string.IsNullOrEmpty(field.RelationshipOutboundName) && !string.IsNullOrEmpty(field.ReferenceTo))
                                    {
                                        if (this._cNode.Childen[parts[0]].Parents == null || !this._cNode.Childen[parts[0]].Parents.ContainsKey(field.RelationshipOutboundName))
                                        {
                                            if (this._cNode.Childen[parts[0]].Parents == null)
                                            { this._cNode.Childen[parts[0]].Parents = new Dictionary<string, DataServiceNode>(); }
                                            DataServiceNode parentNode = new DataServiceNode()
                                            {
                                                ObjectName = field.ReferenceTo,
                                                SelectFields = new HashSet<string>()
                                            };
                                            this._cNode.Childen[parts[0]].Parents[field.RelationshipOutboundName] = parentNode;
                                        }
                                    }
                                }
                            }
                            //For product_metrics__v the subquery result is generated differently
                            if (parts[0] != "product_metrics__v")
                            {
                                qs.Add(parts[0] + "." + parts[1]);
                            }
                            else
                            {
                                // Product metrics columns keep their full text, and their third
                                // and fourth segments filter the child rows.
                                // "product_metrics__v.f__v.P1.G1" adds "(products__v = 'P1' and
                                // detail_group__v = 'G1')", and a later column on the same child
                                // is joined with " or ". A three-segment column filters on the
                                // product alone. Single quotes in values are doubled.
                                qs.Add(col);
                                if (parts.Length == 4 && !string.IsNullOrEmpty(parts[2]) && !string.IsNullOrEmpty(parts[3]))
                                {
                                    if (string.IsNullOrEmpty(this._cNode.Childen[parts[0]].WhereClause))
                                    {
                                        this._cNode.Childen[parts[0]].WhereClause = this._cNode.Childen[parts[0]].WhereClause + "(" + "products__v = '" + EscapeSqlValue(parts[2]) + "' and detail_group__v = '" + EscapeSqlValue(parts[3]) + "'" + ")";
                                    }
                                    else
                                    {
                                        this._cNode.Childen[parts[0]].WhereClause = this._cNode.Childen[parts[0]].WhereClause + " or " + "(" + "products__v = '" + EscapeSqlValue(parts[2]) + "' and detail_group__v = '" + EscapeSqlValue(parts[3]) + "'" + ")";
                                    }
                                }
                                else if (parts.Length == 3 && !string.IsNullOrEmpty(parts[2]))
                                {
                                    if (string.IsNullOrEmpty(this._cNode.Childen[parts[0]].WhereClause))
                                    {
                                        this._cNode.Childen[parts[0]].WhereClause = this._cNode.Childen[parts[0]].WhereClause + "(" + "products__v = '" + EscapeSqlValue(parts[2]) + "'" + ")";
                                    }
                                    else
                                    {
                                        this._cNode.Childen[parts[0]].WhereClause = this._cNode.Childen[parts[0]].WhereClause + " or " + "(" + "products__v = '" + EscapeSqlValue(parts[2]) + "'" + ")";
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Field of object itself (child_account__v)
                    if (!this._cNode.SelectFields.Contains(parts[0]))
                    {
                        // A single segment is a field of child_account__v. A lookup field adds its
                        // referenced object as a parent keyed by the outbound relationship name,
                        // and the list entry is prefixed with "child_account__v.".
                        this._cNode.SelectFields.Add(parts[0]);
                        var f = this._metadataProvider.GetFieldDefn("child_account__v", parts[0]);
                        if (f != null && !string.IsNullOrEmpty(f.RelationshipOutboundName) && !string.IsNullOrEmpty(f.ReferenceTo) &&
                            !this._cNode.Parents.ContainsKey(f.RelationshipOutboundName))
                        {
                            string referenceObject = string.Empty;
                            if (!string.IsNullOrEmpty(f.ReferenceTo) && f.RelationshipOutboundName == "Owner" && string.Equals(f.ReferenceTo, "user__sys"))
                            {
                                referenceObject = "user__sys";
                            }
                            else
                            {
                                referenceObject = f.ReferenceTo;
                            }
                            DataServiceNode child = new DataServiceNode()
                            {
                                ObjectName = referenceObject,
                                SelectFields = new HashSet<string>()
                            };
                            this._cNode.Parents[f.RelationshipOutboundName] = child;
                        }
                    }
                    qs.Add("child_account__v." + parts[0]);
                }
            }

            // Both account ends of the link are present as account__v parents even when no column
            // names them. This lets AddParentDataServiceForChildAccount attach address and TSF
            // services to them and GetDataServiceForChildAccount find child_account__vr.
            if (this._cNode.Parents != null && !this._cNode.Parents.ContainsKey("child_account__vr"))
            {
                DataServiceNode accountNode = new DataServiceNode()
                {
                    ObjectName = "account__v",
                    SelectFields = new HashSet<string>()
                };
                this._cNode.Parents["child_account__vr"] = accountNode;
            }

            if (this._cNode.Parents != null && !this._cNode.Parents.ContainsKey("parent_account__vr"))
            {
                DataServiceNode accountNode = new DataServiceNode()
                {
                    ObjectName = "account__v",
                    SelectFields = new HashSet<string>()
                };
                this._cNode.Parents["parent_account__vr"] = accountNode;
            }

            // An empty result keeps the original columns instead of clearing them.
            if (qs.Count > 0)
            {
                QueryColumns = qs.ToArray();
            }
        }

        /// <summary>
        /// Fills _operators once per instance from the paired static arrays.
        /// </summary>
        void Initialize()
        {
            for (int i = 0; i < OperValue.Length; i++)
            {
                _operators.Add(OperValue[i], OperString[i]);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Loads columns, criteria, scopes and flags. An account list takes its columns from a
        /// setting and its name from account_list__v; a view reads one row of view__v from the
        /// local database. A missing view falls back as shown below. Any exception, including the
        /// View Not Found exceptions thrown here, is logged and swallowed, keeping whatever values
        /// were already set.
        /// </summary>
        void LoadDefn()
        {
            // if this is for my account listview, get colums to use via VaultSetting
            if (_isList)
            {
                // The setting's value, or the three default columns, is a comma list; empty
                // entries are removed and each entry is trimmed.
                string defaultQueryColumns = TortenexSettings.GetTextWithDefault("account_list_cols__v", "account__v.formatted_name__v,address__v.street_address_1_cda__v,address__v.city_cda__v", "tortenex_settings__v");
                QueryColumns = defaultQueryColumns.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                for (var i = 0; i < QueryColumns.Length; i++)
                {
                    QueryColumns[i] = QueryColumns[i].Trim();
                }
                // List views always use the mine address scope.
                AddressScope = "mine";
                ViewName = _metadataDbService.GetObjectNameFromId("account_list__v", ViewId);
                for (var i = 0; i < QueryColumns.Length; i++)
                {
                    string col = QueryColumns[i];
                    if (col.StartsWith("address__v."))
                    {
                        HasColumnAddress = true;
                    }
                    else if (col.StartsWith("tsf__v."))
                    {
                        HasColumnTSF = true;
                    }
                    else if (col.StartsWith("product_metrics__v."))
                    {
                        HasColumnProdMetrics = true;
                    }
                }

                // Dynamic attribute columns are appended as
                // "dynamic_attribute_configuration__v.<id>", up to 19 columns in all. Example: 3
                // columns and 20 ids give a length of 19, and ids 0 to 15 fill indices 3 to 18. Id
                // 16 then fails the index check and the loop stops. Only the 16 ids that fit reach
                // _dacIdFields.
                var daQueryColumnConfigurationIds = RepoDynamicAttribute.GetDynamicAttributeConfigurationIdsForAccountList();
                if (daQueryColumnConfigurationIds != null && daQueryColumnConfigurationIds.Count > 0)
                {
                    this.HasColumnDynamicAttributes = true;
                    var originalColumnCount = QueryColumns.Length;
                    var newArrayLength = originalColumnCount + daQueryColumnConfigurationIds.Count < 20 ? originalColumnCount + daQueryColumnConfigurationIds.Count : 19;
                    // Array.Resize replaces _queryColumns, the array the QueryColumns property
                    // returns, so the writes below go through the property.
                    Array.Resize<string>(ref _queryColumns, newArrayLength);
                    for (var i = 0; i < daQueryColumnConfigurationIds.Count; i++)
                    {
                        if (originalColumnCount + i > 18)
                        {
                            break;
                        }
                        _dacIdFields.Add(daQueryColumnConfigurationIds[i]);
                        QueryColumns[originalColumnCount + i] = "dynamic_attribute_configuration__v" + "." + daQueryColumnConfigurationIds[i];
                    }
                }

            }
            else
            {
                String criteriaString = "";
                String queryColumns = null;

                // The ownership_scope__v column is only selected and read when view__v has that
                // field in metadata, so the statement never names an absent column.
                bool hasOwnershipScope = _metadataProvider.DoesFieldExist<view__v>("ownership_scope__v");
                
                string statement = string.Empty;
                if (!hasOwnershipScope)
                {
                    statement = "Select id, name__v, address_scope__v, statement__v, columns__v, criteria__v, public__v, ownerid__v From view__v ";
                }
                else
                {
                    statement = "Select id, name__v, address_scope__v, statement__v, columns__v, criteria__v, public__v, ownerid__v, ownership_scope__v From view__v ";
                }

                _userInfo = _metadataProvider.GetUserInfo();
                // With an id, the view must be owned by the user or public. Without one, the
                // user's first MyAccounts view by name is loaded, and ViewId is then set from that
                // row.
                if (ViewId != null && ViewId.Length > 0)
                {
                    statement = statement + "Where id='" + EscapeSqlValue(ViewId) + "' And (ownerid__v='" + EscapeSqlValue(_userInfo.userId) + "' Or public__v='true')";
                }
                else
                {
                    statement = statement + "Where ownerid__v='" + EscapeSqlValue(_userInfo.userId) + "' And type__v='MyAccounts' Order By Name Limit 1";
                }

                // The same pooled-connection command serves both the view query and the "all"
                // fallback query below.
                SQLiteCommand statementCommand = DbFunc.NewPooledConn.CreateCommand();
                statementCommand.CommandText = statement;

                Logger.Debug("SQL", statementCommand.CommandText);
                try
                {
                    using (var statementResult = statementCommand.ExecuteReader(false))
                    {
                        var id = statementResult.GetOrdinal("id");
                        var name = statementResult.GetOrdinal("name__v");
                        var scope = statementResult.GetOrdinal("address_scope__v");
                        var statementIndex = statementResult.GetOrdinal("statement__v");
                        var columns = statementResult.GetOrdinal("columns__v");
                        var criteria = statementResult.GetOrdinal("criteria__v");
                        var pub = statementResult.GetOrdinal("public__v");
                        var ownerId = statementResult.GetOrdinal("ownerid__v");
                        // Stays 0 and is never read when view__v has no ownership scope field.
                        var ownershipScope = 0;
                        if (hasOwnershipScope)
                        {
                            ownershipScope = statementResult.GetOrdinal("ownership_scope__v");
                        }

                        // Only the first row is read.
                        if (statementResult.Read())
                        {

                            ViewId = statementResult.VGetString(id);
                            ViewName = statementResult.VGetString(name);
                            // A missing address scope falls back to "mine".
                            AddressScope = statementResult.VGetString(scope, "mine");
                            _queryString = statementResult.VGetString(statementIndex);
                            queryColumns = statementResult.VGetString(columns);
                            criteriaString = statementResult.VGetString(criteria);
                            // public__v is read as a boolean and mapped to the ViewScope text that
                            // IsPublic checks.
                            ViewScope = statementResult.VGetStringAsBool(pub) ? "public" : "private";
                            OwnerId = statementResult.VGetString(ownerId);
                            if (hasOwnershipScope)
                            {
                                OwnershipScope = statementResult.VGetString(ownershipScope);
                            }

                            if (queryColumns != null)
                            {
                                // Stored columns are split on commas without trimming, unlike the
                                // list setting.
                                QueryColumns = queryColumns.Split(',');
                                for (var i = 0; i < QueryColumns.Length; i++)
                                {
                                    string col = QueryColumns[i];
                                    if (col.StartsWith("address__v."))
                                    {
                                        HasColumnAddress = true;
                                    }
                                    else if (col.StartsWith("tsf__v."))
                                    {
                                        HasColumnTSF = true;
                                    }
                                    else if (col.StartsWith("product_metrics__v."))
                                    {
                                        HasColumnProdMetrics = true;
                                    }
                                    else if (col.StartsWith("dynamic_attribute_configuration__v."))
                                    {
                                        this.HasColumnDynamicAttributes = true;
                                        var daConfigId = RepoDynamicAttribute.GetDynamicAttributeConfigurationId(col);
                                        if (!string.IsNullOrEmpty(daConfigId))
                                        {
                                            _dacIdFields.Add(daConfigId);
                                        }
                                    }
                                }
                            }

                            if (criteriaString != null)
                            {
                                // Criteria are separated by ";;;", keeping empty entries, and each
                                // prefix sets a flag. Dynamic attribute criteria also yield a
                                // configuration id and a filter, which are kept only when the id
                                // is non-empty.
                                QueryCriteria = criteriaString.Split(new string[] { ";;;" }, StringSplitOptions.None);
                                for (var i = 0; i < QueryCriteria.Length; i++)
                                {
                                    string col = QueryCriteria[i];
                                    if (col.StartsWith("account__v."))
                                    {
                                        HasCriteriaAccount = true;
                                    }
                                    else if (col.StartsWith("child_account__vr."))
                                    {
                                        HasCriteriaAccount = true;
                                    }
                                    else if (col.StartsWith("address__v."))
                                    {
                                        HasCriteriaAddress = true;
                                    }
                                    else if (col.StartsWith("tsf__v.") || col.StartsWith("childaccount_tsf__v."))
                                    { 
                                        HasCriteriaTSF = true;
                                    }
                                    else if (col.StartsWith("product_metrics__v."))
                                    {
                                        HasCriteriaProdMetrics = true;
                                    }
                                    else if (col.StartsWith("dynamic_attribute_configuration__v."))
                                    {
                                        this.HasCriteriaDynamicAttributes = true;
                                        string daCriteria = null;
                                        var daConfigId = RepoDynamicAttribute.GetDynamicAttributeConfigurationIdAndCriteria(col, ref daCriteria);
                                        if (!string.IsNullOrEmpty(daConfigId))
                                        {
                                            _dacIdFields.Add(daConfigId);
                                            if (!string.IsNullOrEmpty(daCriteria))
                                            {
                                                _daSearchCriteria.Add(daCriteria);
                                            }
                                        }
                                    }
                                }
                                // All collected dynamic attribute filters are combined in one
                                // call; a rejected combination marks the view invalid.
                                if (this.HasCriteriaDynamicAttributes && _daSearchCriteria.Count > 0)
                                {
                                    var valid = true;
                                    this._daWhereClause = RepoDynamicAttribute.BuildDataServiceDAWhereClause(this._daSearchCriteria, ref valid);
                                    if (!valid)
                                    {
                                        this.IsValidView = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The "all" view has no stored definition: redirect to the first view the user can see.
                            if (ViewId != null && ViewId.Equals("all"))
                            {
                                statement = "Select id, name__v from view__v where ownerid__v = '" + EscapeSqlValue(_metadataProvider.GetUserInfo().userId)
                                            + "' Or (public__v = 'true' and profile__v='')"                                             // View can be public to everyone, OR...
                                            + " Or (public__v='true' and profile__v like '%" + EscapeSqlValue(_metadataProvider.GetUserInfo().applicationProfile) + "%')" // ...to users with a matching profile
                                            + " Order By Name COLLATE NOCASE Limit 1";     // Only need one as we are just look for name/id

                                statementCommand.CommandText = statement;
                                Logger.Debug("SQL", statementCommand.CommandText);

                                MyAccountsView listViewAssignment = null;
                                try
                                {
                                    using (var listViewResult = statementCommand.ExecuteReader(false))
                                    {
                                        var listViewId = listViewResult.GetOrdinal("id");
                                        var listViewName = listViewResult.GetOrdinal("name__v");
                                        if (listViewResult.Read())
                                        {
                                            listViewAssignment = new MyAccountsView(listViewResult.VGetString(listViewId), listViewResult.VGetString(listViewName), false);
                                        }
                                    }
                                }
                                catch (Exception exp)
                                {
                                    Logger.WriteException("loadDefn", exp);
                                }

                                // A found view is loaded by calling LoadDefn again with its id, so
                                // the second pass takes the id branch of the query. With no
                                // visible view, defaults are set and the thrown exception is
                                // caught by the outer handler.
                                if (listViewAssignment != null)
                                {
                                    ViewId = listViewAssignment.ViewId;
                                    ViewName = listViewAssignment.ViewName;
                                    LoadDefn();
                                }
                                else
                                {
                                    ViewName = "My Accounts";
                                    _queryString = "Select id,formatted_name__v from account__v";
                                    QueryColumns = new String[] { "account__v.name__v" };

                                    throw new Exception("View Not Found: " + ViewId);
                                }
                            }
                            else if (ViewId != null && ViewId.Equals("All Locations"))
                            {
                                // All Locations has no stored row either. It gets a localized
                                // name, two fixed child-account columns and no criteria.
                                ViewName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ALL_LOCATIONS, MessageCatalogConstants.MSG_CAT_COMMON, "All Locations");
                                QueryColumns = new []{"parent_child_name__v", "child_account__vr.account_identifier__v"};
                            }
                            else
                            {
                                // Any other missing view gets the My Accounts defaults. An empty
                                // id ends here without an exception; a non-empty one throws, and
                                // the outer catch logs it.
                                ViewName = "My Accounts";
                                _queryString = "Select id,formatted_name__v from account__v";
                                QueryColumns = new String[] { "account__v.name__v" };
                                if (!string.IsNullOrEmpty(ViewId))
                                {
                                    throw new Exception("View Not Found: " + ViewId);
                                }
                            }
                        }

                        // Runs after any recursive load, so a redirected view's _queryString is
                        // the one checked.
                        if (_queryString != null)
                        {
                            ShouldSearchAccountsUserOwn = SearchAccountsUserOwn(_queryString);
                        }

                    }

                }
                catch (Exception exp)
                {
                    Logger.Error("loadDefn", exp.Message);
                    Logger.Info("loadDefn", exp.StackTrace);
                }
            }
        }

        /// <summary>
        /// The placeholder match is exact, including the leading space and no spaces around "=". A
        /// "mine" ownership scope also counts as searching the user's own accounts.
        /// </summary>
        private bool SearchAccountsUserOwn(String statement)
        {
            if (statement.Contains(" ownerid__v=:ownerid__v"))
            {
                return true;
            }

            if (OwnershipScopeMine)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one statement for an account list: the account fields plus each child's subquery,
        /// restricted to accounts that are items of the list. It then splits that statement with
        /// ParseSoqlPartsSoql. A missing account__v element gives an empty list, although after
        /// ParseQueryColumns there is always one.
        /// </summary>
        public List<string> ParseSoqlPartsList()
        {
            var parentNode = SoqlElements.FindByObjectName(_listSoqlElements, "account__v");
            if (parentNode == null)
            {
                return ParseSoqlPartsSoql("");
            }
            var parentSql = new StringBuilder();
            
            string formatString;

            // account_list__v also has id and mobile_id__v, we want to search by both.
            if (!string.IsNullOrEmpty(ViewId) && ViewId.Length > 20 && _metadataProvider.DoesFieldExist("account_list__v", "mobile_id__v"))
            {
                // Ids longer than 20 characters are also matched against mobile_id__v when that
                // field exists. The list filters are written as "( Select" with a space, which
                // ParseSoqlPartsSoql does not treat as a subquery, so they stay inside the main
                // statement.
                formatString = "Select {0} From account__v Where account__v.id In "
                             + "( Select account__v from account_list_item__v where account_list_item__v.account_list__v In "
                             + "( Select id from account_list__v where id = '" + EscapeSqlValue(ViewId) + "' or mobile_id__v = '" + EscapeSqlValue(ViewId) + "'))";
            }
            else
            {
                formatString = "Select {0} From account__v Where account__v.id In "
                             + "( Select account__v from account_list_item__v where account_list_item__v.account_list__v = '" + EscapeSqlValue(ViewId) + "')";
            }

            // Each child element adds its subquery text after a comma; elements whose subquery
            // text is empty are left out.
            parentSql.Append(AccountUtility.ConvertListToInList(parentNode.SelectFields));
            foreach (var element in _listSoqlElements)
            {
                //Only child relationships to be included in the parenthese
                if (!element.ObjectName.Equals("account__v"))
                {
                    string subQueryStr = element.GetSubQueryString();
                    if (!string.IsNullOrEmpty(subQueryStr))
                    {
                        parentSql.Append(",");
                        parentSql.Append(subQueryStr);
                    }
                }
            }
            formatString = String.Format(formatString, parentSql.ToString() );
            return ParseSoqlPartsSoql(formatString);
        }

        /// <summary>
        /// Builds the view statement from the account fields, each child's subquery, and the
        /// account element's where clause as the main WHERE. It then splits the statement with
        /// ParseSoqlPartsSoql, so each child becomes its own statement.
        /// </summary>
        public List<string> ParseSoqlPartsView()
        {
            var parentNode = SoqlElements.FindByObjectName(_listSoqlElements, "account__v");
            if (parentNode == null)
            {
                return ParseSoqlPartsSoql("");
            }
            var parentSql = new StringBuilder();
            string formatString = "Select {0} From account__v";
            
            parentSql.Append(AccountUtility.ConvertListToInList(parentNode.SelectFields));
            foreach (var element in _listSoqlElements)
            {
                if (element.ObjectName.Equals("account__v") && element.WhereClause.IsSomething())
                {
                    formatString = formatString + " WHERE " + element.WhereClause;
                }
                else
                {
                    //Child relationship
                    string subQueryStr = element.GetSubQueryString();
                    if (!string.IsNullOrEmpty(subQueryStr))
                    {
                        parentSql.Append(",");
                        parentSql.Append(subQueryStr);
                    }
                }
            }
            // Formatting with the builder inserts its text into the {0} placeholder.
            formatString = String.Format(formatString, parentSql );
            return ParseSoqlPartsSoql(formatString);
        }

        /// <summary>
        /// Pulls each "(SELECT " group, matched case-insensitively, out of the statement and
        /// returns the inner texts first and the remaining outer statement last. Example: "Select
        /// id,(Select name__v From address__vr) From account__v" gives "Select name__v From
        /// address__vr", then "Select id, From account__v". Empty input, or any exception, gives an
        /// empty list.
        /// </summary>
        public List<string> ParseSoqlPartsSoql(string soql)
        {
            List<string> sqlList = new List<string>();
            if (String.IsNullOrEmpty(soql))
            {
                return sqlList;
            }
            try
            {
                while (true)
                {

                    // Find a sub count
                    var countStart = soql.IndexOf("(SELECT ", StringComparison.CurrentCultureIgnoreCase);
                    if (countStart < 0)
                    {
                        break;
                    }

                    // Skip the open parentheses
                    int countStartNext = countStart + "(SELECT ".Length;
                    var soqlLength = soql.Length;

                    // Find the close parenthesis, keeping in mind the number of parentheses seen
                    int parenthesisDepth = 1;
                    // Depth counting keeps nested parentheses, such as an IN list inside a
                    // subquery, within the extracted child. Without a closing parenthesis the scan
                    // reaches the end, and the removal below throws; the catch turns that into an
                    // empty list.
                    for (; countStartNext < soqlLength; countStartNext++)
                    {
                        char current = soql[countStartNext];
                        if (current == '(')
                        {
                            parenthesisDepth++;
                        }
                        else if (current == ')')
                        {
                            parenthesisDepth--;
                            if (parenthesisDepth == 0)
                            {
                                break;
                            }
                        }
                    }
                    string child = soql.Substring(countStart + 1, countStartNext - countStart - 1);
                    sqlList.Add(child);
                    // Removing the parenthesized group, parentheses included, lets the next
                    // IndexOf find the following subquery.
                    soql = soql.Remove(countStart, (countStartNext - countStart) + 1);
                }
                sqlList.Add(soql);
                return sqlList;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Looks up the requested id first, then caches the new instance under its resolved ViewId.
        /// A request for "all" that resolves to a real view is stored under that view's id, so it
        /// is not found under "all" next time; an empty id is never looked up. isList and
        /// isChildAccountView are not part of the key, so a cached instance is returned whatever
        /// flags are passed.
        /// </summary>
        public static AccountViewDefn GetAcctViewDefn(string viewId, bool isList, bool isChildAccountView)
        {
            if ( !String.IsNullOrEmpty( viewId ) && ( _cachedAcctViewDefn.ContainsKey( viewId ) ) )
            {
                return _cachedAcctViewDefn[viewId];
            }
            var view = new AccountViewDefn( viewId, isList, isChildAccountView );
            if ( !String.IsNullOrEmpty( view.ViewId ) && ( !_cachedAcctViewDefn.ContainsKey( view.ViewId ) ) )
            {
                _cachedAcctViewDefn.Add( view.ViewId, view );
            }
            return view;
        }

        /// <summary>
        /// Empties the cache so the next request reloads its view from the database.
        /// </summary>
        public static void Clear()
        {
            _cachedAcctViewDefn.Clear();
        }

        /// <summary>
        /// ParseQueryColumns runs first so the account element exists. For views, criteria are
        /// parsed before AddChildRelationships, so objects that appear only in criteria also get a
        /// relation name and the TSF territory filter. Each resulting string becomes one SoqlParts
        /// in _listSOQL, the list GetDataServiceForCriteriaOnly reads.
        /// </summary>
        public void ParseSoqlParts()
        {
            ParseQueryColumns();
            List<string> soqlStringList;
            if (_isList)
            {
                AddChildRelationships();
                soqlStringList = ParseSoqlPartsList();
            }
            else
            {
                ParseQueryCriteria();
                AddChildRelationships();
                soqlStringList = ParseSoqlPartsView();
            }
            foreach (var soql in soqlStringList)
            {
                _listSOQL.Add(new SoqlParts(soql, null));
            }
        }

        // Sorting out the record columns to be returned from the view.
        // Columns may or may not have relationship specified with them.
        private void ParseQueryColumns()
        {
            // "a.b" selects b on object a, "a.b.c" also records c as extra criteria, and a single
            // segment selects a field of account__v. Columns whose field does not exist on the
            // object are skipped. dynamic_attribute_configuration__v columns never create an
            // element, since GetDataService loads those attributes separately.
            foreach (var query in QueryColumns)
            {
                String col = query;
                if (col.StartsWith("toLabel("))
                {
                    //Special case for toLabel
                    col = col.Substring(8, col.Length - 9);         // "toLabel(something)"  ==> "something" 
                    
                }

                var parts = col.Split('.');
                String objectName, fieldName;
                String extraCritera = null;
                if (parts.Length > 1)
                {
                    //relationship query
                    objectName = parts[0];
                    fieldName = parts[1];
                    if (parts.Length > 2)
                    {
                        extraCritera = parts[2];
                    }
                }
                else 
                {
                    //Field of account__v
                    objectName = "account__v";
                    fieldName = parts[0];                    
                }
                var node = SoqlElements.FindByObjectName(_listSoqlElements, objectName);
                if (node == null)
                {
                    //We don't need to query dynamic_attribute_configuration__v object 
                    if ("dynamic_attribute_configuration__v" == objectName || !_metadataProvider.DoesFieldExist( objectName, fieldName) )
                    {
                        continue;
                    }
                    // Extra criteria come only from the column that creates the element; later
                    // columns on the same object ignore their third segment.
                    node = new SoqlElements();
                    node.ObjectName = objectName;
                    if (!String.IsNullOrEmpty(extraCritera))
                        node.ExtraCriteria = extraCritera;
                    this._listSoqlElements.Add(node);
                }
                else if (!_metadataProvider.DoesFieldExist(objectName, fieldName) )
                {
                    continue;
                }
                node?.SelectFields.Add(fieldName);
            }
            // If no column created the account element, one is inserted at the front, and it
            // always selects id and ownerid__v.
            var node1 = SoqlElements.FindByObjectName(_listSoqlElements, "account__v");
            if (node1 == null)
            {
                node1 = new SoqlElements();
                node1.ObjectName = "account__v";
                _listSoqlElements.Insert(0, node1);
            }
            node1.SelectFields.Add("id");
            node1.SelectFields.Add("ownerid__v");
        }

        /// <summary>
        /// Turns each "field:::OP:::value" criterion into a where fragment on its object's element,
        /// skipping malformed items, unknown operators and fields missing from metadata. Text
        /// fields compare EQ and NE with LIKE and NOT LIKE; number fields use = and !=. Examples:
        /// "name__v:::STARTSWITH:::O'Neil" gives "name__v LIKE 'O''Neil%'", and "x__v:::IN:::a,b"
        /// gives "x__v IN ('a','b')". A number field with GT and 5 gives "x__v &gt; 5" unquoted.
        /// </summary>
        private void ParseQueryCriteria()
        {
            if (QueryCriteria == null || QueryCriteria.Length <= 0)
            {
                return;
            }
            foreach (var item in QueryCriteria)
            {
                var queryParts = item.Split(new string[] { ":::" }, StringSplitOptions.None);
                if (queryParts == null || queryParts.Length != 3)
                {
                    continue;
                }
                // A key with a dot names its object and field; a bare key is a field of
                // account__v.
                var keyParts = queryParts[0].Split('.');
                String objName, colName;
                if (keyParts.Length >= 2)
                {
                    objName = keyParts[0];
                    colName = keyParts[1];
                }
                else
                {
                    objName = "account__v";
                    colName = queryParts[0];
                }
                // Make sure the field does exist, otherwise skip this criteria
                Field field = _metadataProvider.GetObjectField( colName, objName );
                if (field == null)
                {
                    continue;
                }

                bool isNumberFieldType = field.IsNumberFieldType;
                string comparisonString;
                switch (queryParts[1])
                {
                    case EqualsOperator:
                        comparisonString = isNumberFieldType ? "=" : "LIKE";
                        break;
                    case NotEqualsOperator:
                        comparisonString = isNumberFieldType ? "!=" : "NOT LIKE";
                        break;
                    case LessThanOperator:
                        comparisonString = "<";
                        break;
                    case GreaterThanOperator:
                        comparisonString = ">";
                        break;
                    case LessThanEqualOperator:
                        comparisonString = "<=";
                        break;
                    case GreaterThanEqualOperator:
                        comparisonString = ">=";
                        break;
                    case StartsWithOperator:
                        comparisonString = "LIKE";
                        break;
                    case InOperator:
                        comparisonString = InOperator;
                        break;
                    default:
                        comparisonString = string.Empty;
                        break;
                }
                var op = comparisonString;
                var value = queryParts[2];
                if (!op.IsNothing())
                {
                    SoqlElements node;
                    node = SoqlElements.FindByObjectName(_listSoqlElements, objName);
                    if (node == null)
                    {
                        // dynamic_attribute_configuration__v criteria are not introduced as an object filter
                        if ("dynamic_attribute_configuration__v" == objName)
                        {
                            continue;
                        }
                        node = new SoqlElements();
                        node.ObjectName = objName;
                        _listSoqlElements.Add(node);
                    }
                    string where;
                    comparisonString = queryParts[1];
                    if (comparisonString == StartsWithOperator)
                    {
                        where = colName + " " + op + " '" + EscapeSqlValue(value) + "%'";
                    }
                    else if (comparisonString == InOperator)
                    {
                        where = colName + " " + op + " ('" + String.Join("','", value.Split(',').Select(EscapeSqlValue)) + "')";
                    }
                    else if (comparisonString == EqualsOperator || comparisonString == NotEqualsOperator)
                    {
                        where = colName + " " + op + " " + (isNumberFieldType ? value : "'" + EscapeSqlValue(value) + "'");
                    }
                    else
                    {
                        where = colName + " " + op + " " + (isNumberFieldType ? value : "'" + EscapeSqlValue(value) + "'");
                    }
                    // Several criteria on one object are joined with AND, and the filtered column
                    // is also added to the element's select fields.
                    node.WhereClause = (node.WhereClause?.IsNothing() ?? true) ? where : node.WhereClause + " AND " + where;
                    node.SelectFields.Add(colName);
                }
            }
        }

        /// <summary>
        /// Gives each non-account element the name of the first account__v child relationship whose
        /// child object matches. Without an account describe result, no names are set. TSF elements
        /// also get a territory filter using the :territory__v placeholder, appended with AND after
        /// any criteria.
        /// </summary>
        private void AddChildRelationships()
        {
            var accountDescribeObject = _metadataProvider.GetDescribeObjectResult("account__v", null);
            var relationships = accountDescribeObject?.ChildRelationships ?? Array.Empty<ChildRelationship>();
            foreach (var node in _listSoqlElements)
            {
                //tsf__v is limited to the user's territories
                if (node.ObjectName.Equals("tsf__v"))
                {
                    var where2 = "territory_name__v in (:territory__v)";
                    node.WhereClause = (node.WhereClause?.IsNothing() ?? true) ? where2 : node.WhereClause + " AND " + where2;
                }

                if (node.ObjectName.Equals("account__v"))
                {
                    continue;
                }
                foreach (var childRelationship in relationships)
                {
                    if (childRelationship.ChildObject.Equals(node.ObjectName))
                    {
                        node.RelationName = childRelationship.Name;
                        break;
                    }
                }
            }
        }
    }
}
