/*
 * Builds and saves the product metrics (ratings) grids for either an account or a child account.
 * On construction, Initialize does several things in order. It reads the user's setup products and
 * sorts them into tabs keyed by detail-group id, using the empty string for Common. It loads
 * existing product_metrics__v rows and the active metric_configuration__v rows for the account's
 * record type, reads the picklist metric fields, and then builds a topic ListView and a product
 * ListView whose cell templates are generated as XAML text and parsed at run time. Changing
 * SelectedGroup reloads metrics and rebuilds both grids. SaveMetrics writes changed rows with
 * hand-built INSERT or UPDATE statements, and AddGroupDetatilTab and DeleteGroupDetailTab add or
 * remove metric rows through a data service; all of these writes switch auto-sync merge off,
 * trigger an auto send, and restore merge from the navigation state.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;

// ReSharper disable ReplaceWithStringIsNullOrEmpty

#nullable enable
namespace SeltaVo.ViewModel;

/// <summary>
/// Holds the state of one ratings screen. refreshListView replaces TopicListView and
/// ProductListView with new instances on every rebuild and swaps the Child of TopicBorder and
/// ProductBorder. Anything that hosts those list views must therefore read the properties again
/// after a rebuild rather than keep the old references.
/// </summary>
public class VMProductRatings: TortenexObservableObject 
{
    #region Fields

    /// <summary>
    /// These three services are resolved from the global service locator while fields initialize,
    /// before either constructor body runs. The locator must already be configured when this view
    /// model is created.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current
        .GetInstance<IMetadataProvider>();

    private readonly IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current
        .GetInstance<IMetadataDbService>();

    private readonly IDbConnectionProvider _dbConnectionProvider = CommonServiceLocator.ServiceLocator.Current
        .GetInstance<IDbConnectionProvider>();

    /// <summary>
    /// Created on first read by the AccountSunrisebar getter, not by the constructors.
    /// </summary>
    private IAccountSunrisebar? _AccountSunrisebar;
    private VMAccountDetail _dataContext;
    /// <summary>
    /// Filled by getFields with the custom Boolean, Number and Picklist fields of
    /// product_metrics__v. buildListView reads it to decide which configurations get a column, so
    /// getFields must run before the first build.
    /// </summary>
    private IList<Field> _metricColumns;
    /// <summary>
    /// Maps a picklist field name to its display labels. _picklistDictionary holds the matching
    /// names, built from the same ActivePicklistValues with the same "--select--" rule, so position
    /// i in one list corresponds to position i in the other.
    /// </summary>
    private Dictionary<string, ObservableCollection<string>> _picklistDictionaryTranlated = new();
    private Dictionary<string, ObservableCollection<string>> _picklistDictionary = new();
    /// <summary>
    /// Holds only Picklist and Boolean metric fields by name; Number fields are left out. The map
    /// is passed into every Metrics row and is consulted by AddAllowedPicklistValuesOrLabels to
    /// fetch a field's active picklist entries.
    /// </summary>
    private Dictionary<string, Field> _metricFields = new();
    /// <summary>
    /// The field types accepted by arrows__v and number__v metrics. It holds only Number, and
    /// getFields also uses it when choosing metric columns.
    /// </summary>
    private ISet<FieldType> _restTypes = new HashSet<FieldType>{FieldType.Number};
    /// <summary>
    /// Maps a tab key (a detail-group product id, or "" for Common) to the topic products of that
    /// tab. _groupToProduct is the same mapping for detail products, and buildListView reads the
    /// entry for the selected group.
    /// </summary>
    private IDictionary<string, List<SObject?>> _groupToTopic = new Dictionary<string, List<SObject?>>();
    private IDictionary<string, List<SObject?>> _groupToProduct = new Dictionary<string, List<SObject?>>();
    /// <summary>
    /// Maps (detail group, product id) to the stored metrics row. Products with no entry get an
    /// unsaved row when the grid is built.
    /// </summary>
    private IDictionary<Tuple<string, string>, MProductMetrics?> _productToMetric = new Dictionary<Tuple<string, string>, MProductMetrics?>();
    /// <summary>
    /// Maps (detail group, detail_topic__v) to the configurations of that grid, sorted by display
    /// order and name. The bool tells the topic grid from the product grid, matching isTopic in
    /// buildListView.
    /// </summary>
    private IDictionary<Tuple<string, bool>, List<MMetricConfiguration>?> _productToConfig = new Dictionary<Tuple<string, bool>, List<MMetricConfiguration>?>();
    /// <summary>
    /// Collects the header elements made by buildListView for both grids; it is cleared at the
    /// start of each refresh.
    /// </summary>
    private List<FrameworkElement> _columnHeaders = new();
    /// <summary>
    /// Height in pixels given to the arrow, number and combo-box controls in the generated cell
    /// template.
    /// </summary>
    private int _metricHeight = 35;
    /// <summary>
    /// Header border for the topic grid. Its Child is replaced with a new header Grid each time the
    /// topic grid is built with configurations.
    /// </summary>
    public Border TopicBorder = new Border() { BorderThickness = new Thickness(0, 0, 0, 1), BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.SecondaryDisabledForegroundColor)};
    public Border ProductBorder = new Border() { BorderThickness = new Thickness(0, 0, 0, 1), BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.SecondaryDisabledForegroundColor)};
    /// <summary>
    /// Holds the detail-group ids for which this account already has a product_metrics__v row.
    /// fetchActiveGroupTabs fills it, and fetchNames uses it to decide which group tabs appear.
    /// </summary>
    private List<string> _activeDetailGroupTabs = new List<string>();
    /// <summary>
    /// Replaced by fetchMetrics and fetchConfigurations, so it holds whichever of the two ran last.
    /// </summary>
    private IDataService _dataService;
    //custom field names of the product metrics object
    private List<string> _customFields;
    /// <summary>
    /// Both list views are null until the first build, and a new instance is created on every
    /// build.
    /// </summary>
    public ListView? TopicListView, ProductListView;
    /// <summary>
    /// The empty string selects the Common tab. The same key is used in every group-keyed map.
    /// </summary>
    private string _selectedGroup = "";
    /// <summary>
    /// _groupNames holds the tabs shown for this account. _allGroupNames holds every detail group
    /// that is also a setup product, whether or not it has rows yet.
    /// </summary>
    private ObservableCollection<Group> _groupNames = new ObservableCollection<Group>();
    private ObservableCollection<Group> _allGroupNames = new ObservableCollection<Group>();
    private bool _isProductSelected = false;
    /// <summary>
    /// Cache for getMySetupProds; null means not yet loaded.
    /// </summary>
    private List<MMySetupProduct>? _mySetupProds = null;

    #endregion
    
    /// <summary>
    /// Margins written into the generated XAML as thickness strings: four values for left, top,
    /// right and bottom.
    /// </summary>
    private const string LISTVIEW_PRODUCT_NAME_MARGIN_ATTRIBUTE = "13,11,12,13";
    private const string LISTVIEW_ITEM_MARGIN_ATTRIBUTE = "5";

    /// <summary>
    /// The concrete type is chosen from IsChildAccountProductMetrics at the first read and kept
    /// afterwards. In the account constructor the first read happens before the flag could be set,
    /// so it creates the account variant.
    /// </summary>
    public IAccountSunrisebar? AccountSunrisebar
    {
        get
        {
            if (_AccountSunrisebar == null)
            {
                if (IsChildAccountProductMetrics)
                {
                    _AccountSunrisebar = new VMChildAccountSunrisebar(ChildAccountVM);
                }
                else
                {
                    _AccountSunrisebar = new VMAccountSunrisebar();
                }
            }
            return _AccountSunrisebar;
        }
    }

    public VMAccountDetail DataContext => _dataContext;

    /// <summary>
    /// Set only by the child-account constructor, and passed to the child sunrise bar when that bar
    /// is created.
    /// </summary>
    public VMChildAccount ChildAccountVM { get; set; }
    
    /// <summary>
    /// The child account row being rated; its ids and mobile ids filter every query in
    /// child-account mode.
    /// </summary>
    private MChildAccount MChildAccount { get; set; }
    
    public bool IsCommonTabHidden { get; set; }
    
    /// <summary>
    /// Chooses between child-account filters and fields (location__v, location_child__v,
    /// location_parent__v) and plain account__v filters, in every query and in every new row.
    /// </summary>
    public bool IsChildAccountProductMetrics { get; set; }
    
    /// <summary>
    /// Loaded once and cached for the life of this view model; later calls reuse the same list.
    /// </summary>
    private List<MMySetupProduct>? getMySetupProds() {
        if (_mySetupProds == null) {
            _mySetupProds = RepoProducts.GetMySetups();
        }

        return _mySetupProds;
    }

    /// <summary>
    /// With a null dataContext nothing is initialized: all maps stay empty and both list views stay
    /// null.
    /// </summary>
    public VMProductRatings(VMAccountDetail dataContext)
    {
        if (dataContext != null)
        {
            _dataContext = dataContext; 
            // Reading AccountSunrisebar here creates it before Initialize. The account id is set
            // first so the bar refers to this account.
            AccountSunrisebar.AccountId = dataContext.Model?.id;
            Initialize();
        }   
    }

    public VMProductRatings(VMChildAccount vmData)
    {
        MChildAccount = vmData.Model as MChildAccount;
        // The flag must be set before Initialize, because every fetch step reads it to build
        // child-account filters.
        IsChildAccountProductMetrics = true;
        ChildAccountVM = vmData;
        Initialize();
    }

    /// <summary>
    /// Order matters: names need products, fields need configurations for picklist sources, and the
    /// list view needs all of them.
    /// </summary>
    private void Initialize()
    {
        // Runs first because it creates the "" keys that ShowCommonTab, fetchNames and
        // buildListView index directly.
        fetchProducts();
        fetchNames();
        // Also sets _customFields, which buildListView needs to choose between
        // CustomFields-indexer bindings and direct property bindings.
        fetchMetrics();
        fetchConfigurations();
        getFields();
        refreshListView();
    }
    
    /// <summary>
    /// Returns the live list filled by fetchActiveGroupTabs, not a copy.
    /// </summary>
    public List<string> ActiveDetailGroups
    {
        get
        {
            return _activeDetailGroupTabs;
        }
    }
    
    /// <summary>
    /// Example: if the only key is "" with zero topics, this returns false. Two keys give true even
    /// if both lists are empty.
    /// </summary>
    public bool ShowDetailTopics 
    {
        get
        {
            // Hides the topic area only when the sole entry is the empty Common list, so the tab
            // exists but has no topics.
            if (_groupToTopic.Values.Count == 1 && _groupToTopic.Values.First().Count == 0)
            {
                return false;
            }
            return true;
        }
    }

    public string SelectedGroup
    {
        get => _selectedGroup;
        set
        {
            // Setting the same value does nothing, so no reload or rebuild happens.
            if (_selectedGroup != value)
            {
                _selectedGroup = value;
                RaisePropertyChanged(nameof(SelectedGroup));
                RaisePropertyChanged(nameof(SelectedGroupLabel));
                // Changing tab reloads metrics and rebuilds both grids, since rows and configs are
                // keyed by the selected group.
                fetchMetrics();
                refreshListView();
            }
        }
    }

    public string SelectedGroupLabel
    {
        get
        {
            if (String.IsNullOrEmpty(SelectedGroup))
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common");
                
            }
            // Assumes SelectedGroup is always one of GroupNames; an id missing from the list
            // throws here.
            return  GroupNames.Where(x => x.Id.Equals(SelectedGroup)).FirstOrDefault()!.Name;
        }
        
    }
    
    /// <summary>
    /// The setter replaces the whole collection and raises change notification, so bindings pick up
    /// the new, sorted instance.
    /// </summary>
    public ObservableCollection<Group> GroupNames
    {
        get => _groupNames;
        set
        {
            _groupNames = value;
            RaisePropertyChanged(nameof(GroupNames));
        }
    }
    
    public ObservableCollection<Group> AllGroupNames
    {
        get => _allGroupNames;
        set
        {
            _allGroupNames = value;
            RaisePropertyChanged(nameof(AllGroupNames));
        }
    }
    
    /// <summary>
    /// Set by fetchNames without change notification, so it reflects the count at construction.
    /// </summary>
    public int AllGroupsCount { get; set; }

    public bool IsProductSelected
    {
        get => _isProductSelected;
        set
        {
            _isProductSelected = value;
            RaisePropertyChanged(nameof(IsProductSelected));
        }
    }

    /// <summary>
    /// Doubles every single quote so a value can sit inside a quoted SQLite literal; for example,
    /// O'Neil becomes O''Neil. Null stays null, and the string concatenation and
    /// StringBuilder.Append calls below add nothing for null, so the literal becomes ''.
    /// </summary>
    private static string? EscapeSql(string? value)
    {
        return value?.Replace("'", "''");
    }

    //get column with label and metric names
    private void getFields()
    {
        // Only custom Boolean, Number and Picklist fields of product_metrics__v become metric
        // columns.
        _metricColumns = _metadataProvider.GetObjectFields("product_metrics__v").Where(x => x.IsCustom && (x.Type == FieldType.Boolean || _restTypes.Contains(x.Type) || x.Type == FieldType.Picklist) ).ToList();
        // Number fields only become columns and are not added to _metricFields, so they get no
        // picklist entries.
        foreach(Field field in _metricColumns)
        {
            if (field.Type == FieldType.Picklist)
            {
                List<PicklistEntry> pickList = field.ActivePicklistValues.ToList();
                // The first configuration with the field's name across all groups decides whether
                // the "--select--" entry is added, so the same field gets one shared picklist
                // source.
                MMetricConfiguration? configActivePicklist = _productToConfig.Values.SelectMany(t => t).FirstOrDefault(x => x.name__v == field.Name);
                // Labels and names are built with the same configuration, so the optional
                // "--select--" label and its empty name both land at index 0.
                List<string> labels = GetPicklistSource(configActivePicklist, pickList.Select(x => x.Label).ToList(), true);
                List<string> values = GetPicklistSource(configActivePicklist, pickList.Select(x => x.Name).ToList(), false);
                // Add throws on a duplicate name; this relies on getFields running once per
                // instance.
                _picklistDictionaryTranlated.Add(field.Name, new ObservableCollection<string>(labels));
                _picklistDictionary.Add(field.Name, new ObservableCollection<string>(values));
                _metricFields.Add(field.Name, field);
            }
            else if (field.Type == FieldType.Boolean)
            {
                _metricFields.Add(field.Name, field);
            }
        }
    }
    
    /// <summary>
    /// Not safe to run twice: the Add calls for the "" key throw on an existing key, so this relies
    /// on running once from Initialize.
    /// </summary>
    private void fetchProducts()
    {
        // The empty-string key is the "Common" tab: topics and details with no product group land
        // here, so this key must exist before any product is sorted.
        _groupToTopic.Add("", new List<SObject>());
        _groupToProduct.Add("", new List<SObject>());
        List<MMySetupProduct>? prods = getMySetupProds();
        foreach (MMySetupProduct prod in prods!)
        {
            SObject prodProduct;
            prod.References.TryGetValue("product__vr", out prodProduct);

            // The cast assumes every setup product reference is an MProduct; products flagged
            // no_metrics__v are left out of every tab.
            if (!((MProduct)prodProduct).no_metrics__v)
            {
                // Product types are compared by exact, case-sensitive string equality. Types other
                // than the three handled here are ignored.
                if (((MProduct)prodProduct).product_type__v.Equals("detail_group__v"))
                {
                    if (!_groupToTopic.ContainsKey(prodProduct.id))
                    {
                        // A detail group gets its own tab key in both maps even if no topic or
                        // product is linked to it.
                        _groupToTopic[prodProduct.id] = new List<SObject>();
                    }
                    
                    if (!_groupToProduct.ContainsKey(prodProduct.id))
                    {
                        _groupToProduct[prodProduct.id] = new List<SObject>();
                    }
                }
                else if (((MProduct)prodProduct).product_type__v.Equals("detail_topic__v"))
                {
                    // Each topic is looked up in the product-group table; one topic may belong to
                    // several catalogs and is added to each.
                    List<MProductGroup> productGroups = RepoProducts.GetProductGroupByProduct(prodProduct.id);
                    // A topic with no product group goes to the Common tab, added once.
                    if (productGroups.Count == 0 && !_groupToTopic[""].Contains(prodProduct)) {
                        _groupToTopic[""].Add(prodProduct);
                    }
                    foreach (MProductGroup productGroup in productGroups)
                    {
                        // A catalog key is created on demand even if that catalog is not a setup
                        // detail group. fetchNames still lists such a key in AllGroupNames only
                        // when a setup product has that id.
                        if (!_groupToTopic.ContainsKey(productGroup.product_catalog__v))
                        {
                            List<SObject> grp = new List<SObject>();
                            grp.Add(prodProduct);
                            _groupToTopic.Add(productGroup.product_catalog__v, grp);
                        }
                        else
                        {
                            // Unlike the detail branch, duplicates are not checked here, so a
                            // topic in the same catalog twice appears twice.
                            _groupToTopic[productGroup.product_catalog__v].Add(prodProduct);
                        }
                    }
                }
                else if (((MProduct)prodProduct).product_type__v.Equals("detail__v"))
                {
                    List<MProductGroup> productGroups = RepoProducts.GetProductGroupByProduct(prodProduct.id);
                    if (productGroups.Count == 0 && !_groupToProduct[""].Contains(prodProduct)) {
                        _groupToProduct[""].Add(prodProduct);
                    }
                    foreach (MProductGroup productGroup in productGroups)
                    {
                        if (!_groupToProduct.ContainsKey(productGroup.product_catalog__v))
                        {
                            List<SObject> grp = new List<SObject>();
                            grp.Add(prodProduct);
                            _groupToProduct.Add(productGroup.product_catalog__v, grp);
                        }
                        else
                        {
                            if (!_groupToProduct[productGroup.product_catalog__v].Contains(prodProduct)) {
                                _groupToProduct[productGroup.product_catalog__v].Add(prodProduct);
                            }
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// Example: no Common topics but one Common detail product gives true; both lists empty gives
    /// false.
    /// </summary>
    public bool ShowCommonTab()
    {
        if (_groupToProduct[""].Count > 0 || _groupToTopic[""].Count > 0)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Tabs are taken from _groupToTopic keys only. A catalog that appears only in _groupToProduct
    /// never becomes a tab.
    /// </summary>
    private void fetchNames()
    {
        // Must run before the loop below, which tests membership in _activeDetailGroupTabs.
        fetchActiveGroupTabs();
        IsCommonTabHidden = !ShowCommonTab();
        foreach (string prodId in _groupToTopic.Keys)
        {
            // The Common tab is listed only when it has content; it is never added to
            // AllGroupNames.
            if (String.IsNullOrEmpty(prodId) && !IsCommonTabHidden)
            {
                _groupNames.Add(new Group(prodId, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common")));
            }
            else
            {
                // Group tabs are shown only if this account already has a metrics row for that
                // group.
                if (_activeDetailGroupTabs.Contains(prodId) || prodId.Equals("edit"))
                {
                    _groupNames.Add(new Group(prodId, _metadataDbService.GetObjectNameFromId("product__v", prodId)));
                }
                
                // Membership in AllGroupNames depends only on the setup products, not on existing
                // rows. This makes it the candidate list for adding a tab.
                if (getMySetupProds()!.Select(x => x.product__v).Contains(prodId))
                {
                    AllGroupNames.Add(new Group(prodId, _metadataDbService.GetObjectNameFromId("product__v", prodId)));
                }
            }
        }
        // Sorting by name could place Common anywhere, which is why it is moved back to the front
        // below.
        GroupNames = new ObservableCollection<Group>(_groupNames.OrderBy(x => x.Name));
        
              // Move the item with the empty key to index 0
         var itemWithNullKey = GroupNames.FirstOrDefault(x => x.Id == "");
              if(itemWithNullKey != null)
              {
                  int index = GroupNames.IndexOf(itemWithNullKey);
                  GroupNames.Move(index, 0);
              }

        AllGroupNames = new ObservableCollection<Group>(AllGroupNames.OrderBy(x=>x.Name));
        AllGroupsCount = AllGroupNames.Count;
    }

    /// <summary>
    /// Runs one raw SQL query for products__v values of this account's metric rows, limited to
    /// group keys that are setup products. Duplicate values are added as they come; only Contains
    /// is used later.
    /// </summary>
    private void fetchActiveGroupTabs()
    {
        List<MMySetupProduct>? prods = getMySetupProds();
        // With no setup products no query runs, and the list stays empty.
        if (prods is {Count: > 0})
        {
           
            StringBuilder sBuilderSelect = new StringBuilder("('");
            // The "" Common key is excluded, so Common is never treated as an active group tab.
            List<String?> keys = _groupToTopic.Keys
                .Where(x => !String.IsNullOrEmpty(x) && prods.Select(y => y.product__v).Contains(x)).ToList();
            // Example: keys A and B produce ('A','B'); with no keys the list becomes (''), which
            // matches nothing useful.
            sBuilderSelect.Append(String.Join("','", keys.Select(EscapeSql))).Append("')");
            
            StringBuilder strBuilder = new StringBuilder("Select products__v from product_metrics__v where ");
            if (IsChildAccountProductMetrics)
            {
                // Looks up the child account's own account row to get both its id and mobile id,
                // because location_child__v may hold either.
                var accVm = DataServiceUtils.GetObjectFromId("account__v",MChildAccount.child_account__v, new List<string>() {"id","mobile_id__v" }, null);
                if (accVm == null || string.IsNullOrEmpty(accVm.mobile_id__v))
                {
                    // Without a mobile id only the child account id is matched; otherwise both ids
                    // are, since a row may still hold the local id.
                    strBuilder.Append("location_child__v='" + EscapeSql(MChildAccount.child_account__v) + "' ");
                }
                else
                {
                    strBuilder.Append($"(location_child__v='{EscapeSql(accVm.id)}' or location_child__v='{EscapeSql(accVm.mobile_id__v)}') ");   
                }
                 
                if (string.IsNullOrEmpty(MChildAccount.mobile_id__v))
                {
                    strBuilder.Append("and location__v='" + EscapeSql(MChildAccount.id) + "'");
                }
                else
                {
                    strBuilder.Append($"and (location__v='{EscapeSql(MChildAccount.id)}' or location__v='{EscapeSql(MChildAccount.mobile_id__v)}' )");
                }
                
            }
            else if (string.IsNullOrEmpty(_dataContext.Model.mobile_id__v))
            {
                strBuilder.Append("account__v='" + EscapeSql(_dataContext.Model.id) + "' ");
            }
            else
            {
                strBuilder.Append($"(account__v='{EscapeSql(_dataContext.Model.id)}' OR account__v='{EscapeSql(_dataContext.Model.mobile_id__v)}') ");
            }
            strBuilder.Append(" AND products__v IN ").Append(sBuilderSelect.ToString());
            // Needs an open connection; the null-forgiving operator means a missing connection
            // throws here.
            SQLiteCommand sqlCommand = _dbConnectionProvider.SqliteConn!.CreateCommand();
            sqlCommand.CommandText = strBuilder.ToString();
            Logger.Debug("SQL", sqlCommand.CommandText);
            SQLiteDataReader? sqlReader = null;

            try
            {
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    // Reads column 0, the only selected column (products__v), as text.
                    _activeDetailGroupTabs.Add(sqlReader.VGetString(0));
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("ratings loadActiveGroupTabs()", e);
            }
            finally
            {
                // Disposes the reader and command even when the query fails; a failure leaves the
                // tab list empty rather than throwing.
                sqlCommand.VDispose(sqlReader);
            }
        }


    }
    /// <summary>
    /// Reads every item of both current list views, so both grids must have been built. Each item
    /// is handled as a Metrics row. A grid built without configurations has no items and
    /// contributes nothing.
    /// </summary>
    public void SaveMetrics()
    {
        // Checked once per save. When the detail-group column exists, new rows record the selected
        // tab as their group.
        bool metricConfigHasDetailGroup = _metadataProvider.DoesFieldExist("product_metrics__v", MRatings.DETAIL_GROUP_COLUMN);
        SQLiteCommand sqlCommand = _dbConnectionProvider.SqliteConn!.CreateCommand();
        List<Metrics> metrics = new List<Metrics>();
        // Topic rows are collected before product rows, which sets the order of the writes.
        foreach (Metrics metric in TopicListView!.Items)
        {
            metrics.Add(metric);
        }
        foreach (Metrics metric in ProductListView!.Items)
        {
            metrics.Add(metric);
        }

        foreach (Metrics metric in metrics)
        {
            MProductMetrics? metrix = metric.Metric;
            // Rows without changes are skipped entirely, whether or not they were ever stored.
            if (metrix.IsChanged())
            {
                    DateTime d = metrix.created_date__v;
                // A row counts as new only when it has no created date, is flagged IsNew_vod, and
                // the selected group is still among the visible tabs; anything else falls through
                // to the UPDATE path below.
                if (d.Equals(DateTime.MinValue) && metrix.IsNew_vod && GroupNames.Any(IsSelectedGroup))
                {
                    //if new 
                        string SF01_ID_combined  = metrix.id;
                        string name = metrix.name__v;
                        bool hasDefault = false;
                        List<KeyValuePair<string, object?>> modifiedCustomFields = new List<KeyValuePair<string, object?>>();
                        StringBuilder fieldStr = new StringBuilder();
                        StringBuilder valuesStr = new StringBuilder();
                        // The column list and the values list are built in parallel and must
                        // receive items in the same order: the fixed columns, the detail group,
                        // the three location columns, then defaults, then edits.
                        fieldStr.Append("Insert into ").Append("product_metrics__v").Append(" (id,IsNew_vod,name__v,mobile_id__v,account__v,products__v");
                        if (metricConfigHasDetailGroup)
                        {
                            fieldStr.Append(",").Append(MRatings.DETAIL_GROUP_COLUMN);
                        }

                        if (IsChildAccountProductMetrics)
                        {
                            fieldStr.Append(",").Append("location__v, location_child__v, location_parent__v");
                        }
                        // Each entry's Item1 is the field name and Item3 the value to write. Item2
                        // is passed to sync as the earlier value in the UPDATE path.
                        var isnew = metrix.ModifiedFields;
                        List<string> changed = isnew.Select(x => x.Item1).ToList();
                        // Custom fields that already hold a non-empty value but were not edited
                        // are written too, so defaults set on a fresh row are inserted along with
                        // the edits; edited fields are skipped here and written from
                        // ModifiedFields below.
                        foreach (var kv in metrix.CustomFields)
                        {
                            if (!changed.Contains(kv.Key) && kv.Value != null && !string.IsNullOrEmpty(kv.Value.ToString()))
                            {
                                hasDefault = true;
                                modifiedCustomFields.Add(kv);
                            }
                        }
                        // A new row with no edits and no defaults is not inserted at all; it stays
                        // in memory only.
                        if (hasDefault || metrix.ModifiedFields.Count > 0)
                        {
                            MProduct? prod = RepoCallReports.GetCallProduct(metrix.products__v);
                            // The new row uses its own id as both id and mobile_id__v, and
                            // IsNew_vod is stored as the text 'true'.
                            valuesStr.Append(" values ('").Append(EscapeSql(SF01_ID_combined)).Append("','true','").Append(EscapeSql(name)).Append("','").Append(EscapeSql(SF01_ID_combined)).Append("','").Append(EscapeSql(metrix.account__v)).Append("','").Append(EscapeSql(metrix.products__v)).Append("'");

                            if (metricConfigHasDetailGroup)
                            {
                                // A new row gets the currently selected tab as its detail group,
                                // not a value stored on the row.
                                valuesStr.Append(",'").Append(EscapeSql(_selectedGroup)).Append("'");
                            }
                            if (IsChildAccountProductMetrics)
                            {
                                valuesStr.Append(",'").Append(EscapeSql(metrix.location__v)).Append("'");
                                valuesStr.Append(",'").Append(EscapeSql(metrix.location_child__v)).Append("'");
                                valuesStr.Append(",'").Append(EscapeSql(metrix.location_parent__v)).Append("'");
                            }
                            // Non-empty, unedited custom values go in first. Edited fields follow
                            // from ModifiedFields, so no field is listed twice.
                            foreach (var keyValuePair in modifiedCustomFields)
                            {
                                fieldStr.Append(",").Append(keyValuePair.Key);
                                valuesStr.Append(",'").Append(keyValuePair.Value == null ? keyValuePair.Value : keyValuePair.Value.ToString()!.Replace("'", "''")).Append("'");
                            }

                            foreach (Tuple<string, string, string?> tuple in metrix.ModifiedFields)
                            {
                                fieldStr.Append(",").Append(tuple.Item1);
                                valuesStr.Append(",'").Append(tuple.Item3 == null ? tuple.Item3 : tuple.Item3.Replace("'", "''")).Append("'");
                            }
                            fieldStr.Append(") ");
                            valuesStr.Append(")");
                            sqlCommand.CommandText = fieldStr.ToString() + valuesStr;
                            try
                            {

                                // Merge is switched off around the write and then restored from
                                // the current navigation state, so an incoming merge cannot
                                // interleave with this local save and sync trigger.
                                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                                sqlCommand.ExecuteNonQuery();
                                // Only inserts register the id as a new object for sync; the
                                // UPDATE path records original values instead.
                                RepoSync.addObject(SF01_ID_combined, "product_metrics__v");
                                RealTimeSyncUtils.TriggerAutoSend();
                                CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("SaveMetrics", e);
                            }
                            finally
                            {
                                sqlCommand.Dispose();
                            }
                        }
                        // Skips the UPDATE path; a new row is inserted once and never also updated
                        // in the same pass.
                        continue;
                    }

                    // Reached by rows that have a created date, or are not flagged IsNew_vod, or
                    // whose selected group is no longer among the tabs.
                    StringBuilder strBuilder = new StringBuilder();
                    strBuilder.Append("Update ").Append("product_metrics__v").Append(" set ");
                    // Adds a comma before every field except the first. Example: edits a=1 and b=2
                    // give "set a='1',b='2'".
                    bool isFirst = true;
                    foreach (var tuple in metrix.ModifiedFields)
                    {
                        if (!isFirst)
                        {
                            strBuilder.Append(",");
                            isFirst = false;
                        }
                        else
                            isFirst = false;
                        strBuilder.Append(tuple.Item1).Append("='").Append(tuple.Item3 == null? tuple.Item3 : tuple.Item3.Replace("'", "''")).Append("'");
                        // The previous value is recorded per field before the update runs, so sync
                        // can tell what changed from what.
                        RepoSync.saveOriginalValue(metrix.id, tuple.Item1, "product_metrics__v", tuple.Item2, tuple.Item3);

                    }
                    // The id is matched exactly; the extra mobile_id__v match below applies only
                    // to long ids.
                    strBuilder.Append(" where id = '").Append(EscapeSql(metrix.id)).Append("'");
                    // Ids longer than 20 characters are also matched against mobile_id__v, so a
                    // row still known by its local id is found after it gets a server id.
                    if (metrix != null && !string.IsNullOrEmpty(metrix.id) && metrix.id.Length > 20 &&_metadataProvider.DoesFieldExist("product_metrics__v", "mobile_id__v"))
                    {
                        strBuilder.Append(" or mobile_id__v = '").Append(EscapeSql(metrix.id)).Append("'");
                    }
                    sqlCommand.CommandText = strBuilder.ToString();
                    try
                    {
                        CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                        sqlCommand.ExecuteNonQuery();
                        RealTimeSyncUtils.TriggerAutoSend();
                        CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("SaveMetrics", e);
                    }
                    finally
                    {
                        sqlCommand.Dispose();
                    }
                    // Cleared only after the update attempt, whether or not it succeeded; the
                    // edits are not retried on the next save.
                    metrix.ModifiedFields.Clear();
                }
            }
        
    }

    //get metrics and ratings
    private void fetchMetrics()
    {
        _dataService = DataServiceFactory.GetInstance();
        _dataService.ObjectName = "product_metrics__v";
        _dataService.SelectFields = new HashSet<string>();
        foreach(var f in _metadataProvider.GetObjectFields("product_metrics__v"))
        { 
            _dataService.SelectFields.Add(f.Name);
        }

        StringBuilder strBuilder = new StringBuilder();
        if(IsChildAccountProductMetrics)
        {
            var accVm = DataServiceUtils.GetObjectFromId("account__v",MChildAccount.child_account__v, new List<string>() {"id","mobile_id__v" });
            if (accVm == null || string.IsNullOrEmpty(accVm.mobile_id__v))
            {
                strBuilder.Append("location_child__v='" + EscapeSql(MChildAccount.child_account__v) + "' ");
            }
            else
            {
                strBuilder.Append($"(location_child__v='{EscapeSql(accVm.id)}' or location_child__v='{EscapeSql(accVm.mobile_id__v)}') ");   
            }
            // Rows with an empty products__v are excluded, so every loaded row can be keyed by a
            // product.
            strBuilder.Append( " and products__v!='' ");
            if (string.IsNullOrEmpty(MChildAccount.mobile_id__v))
            {
                strBuilder.Append("and location__v='" + EscapeSql(MChildAccount.id) + "'");
            }
            else
            {
                strBuilder.Append($"and (location__v='{EscapeSql(MChildAccount.id)}' or location__v='{EscapeSql(MChildAccount.mobile_id__v)}' )");
            }
        }
        else if (string.IsNullOrEmpty(_dataContext.Model.mobile_id__v))
        {
            strBuilder.Append("account__v='" + EscapeSql(_dataContext.Model.id) + "' and products__v!=''");
        }
        else
        {
            strBuilder.Append($"(account__v='{EscapeSql(_dataContext.Model.id)}' OR account__v='{EscapeSql(_dataContext.Model.mobile_id__v)}') and products__v!=''");   
        }
        _dataService.WhereClause = strBuilder.ToString();
        _dataService.Execute();
        // Entries are added or overwritten but never removed, so rows read for earlier tabs stay
        // in the map after a tab change.
        foreach (MProductMetrics prodMetric in _dataService.GetSObjects())
        {
            // Rows are keyed by (detail group, product); a null detail group maps to "" so
            // Common-tab rows match the lookup in buildListView. A later row with the same key
            // overwrites an earlier one.
            _productToMetric[Tuple.Create(prodMetric.detail_group__v != null ? prodMetric.detail_group__v : "",prodMetric.products__v)] = prodMetric;
        }
        // Custom field names are taken from the first row only; with no rows the list is empty and
        // bindings fall back to direct properties.
        if (_productToMetric.Values.Count > 0)
        {
            _customFields = _productToMetric.Values.First().CustomFields.Keys.ToList();
        }
        else
        {
           _customFields = new List<string>();
        }
        
    }

    /// <summary>
    /// Loads active configurations for this account's record type and groups them per grid. The
    /// fields selected here are the only ones the configuration objects carry.
    /// </summary>
    private void fetchConfigurations()
    {
        _dataService = DataServiceFactory.GetInstance();
        _dataService.ObjectName = "metric_configuration__v";
        _dataService.SelectFields = new HashSet<string>();
        _dataService.SelectFields.Add("red_yellow__v");
        _dataService.SelectFields.Add("yellow_green__v");
        _dataService.SelectFields.Add("display_order__v");
        _dataService.SelectFields.Add("metric_type__v");
        _dataService.SelectFields.Add("detail_topic__v");
        _dataService.SelectFields.Add("detail_group__v");
        _dataService.SelectFields.Add("applies_to__v");
        _dataService.SelectFields.Add("product__v");
        _dataService.SelectFields.Add("available_values__v");
        // The record type id comes from the child account row in child-account mode, otherwise
        // from the account detail view model.
        string recordId;
        if (IsChildAccountProductMetrics)
        {
            recordId = MChildAccount.child_record_type__v;
        }
        else
        { 
            recordId = _dataContext.RecordTypeId;
        }
        var accountRecordType = _metadataProvider.GetObjectTypeApiNameById(recordId,
            "account__v");
        // The LIKE is a coarse prefilter; the exact per-entry record type check follows in the
        // loop.
        _dataService.WhereClause = $"active__v='true' and (applies_to__v like '%{EscapeSql(accountRecordType)}%' OR applies_to__v like '%all__v%')";
        _dataService.Execute();
        foreach (MMetricConfiguration config in _dataService.GetSObjects())
        {
            // A configuration without applies_to__v in CustomFields is dropped, even though the
            // query matched it.
            if (config.CustomFields.ContainsKey("applies_to__v"))
            {
                string applies = "";
                applies = Convert.ToString(config.CustomFields["applies_to__v"]);
                if (!string.IsNullOrEmpty(applies))
                {
                    foreach (var s in applies.Split(';'))
                    {
                        // applies_to__v is a semicolon list; an entry matches on all__v or on the
                        // account record type, compared case-insensitively after trimming.
                        if (!"all__v".IsSameAs(s.Trim()))
                        {
                            // Example: applies_to__v "all__v; typeA__v" matches any record type on
                            // the first entry. "typeA__v ; typeB__v" matches record type typeB__v
                            // on the second entry after trimming and lowering.
                            if (!s.ToLower().Trim().Equals(accountRecordType?.ToLower().Trim()))
                            {
                                continue;
                            }
                        }

                         var field = _metadataProvider.GetFieldDefn("product_metrics__v",config.name__v);
                         // Configurations whose name is not a product_metrics__v field are
                         // dropped; non-editable fields make the configuration read-only.
                         if (field != null)
                         {
                             if (field != null && !field.Editable)
                             {
                                 config.ReadOnly = true;
                             }
                             // Configs are keyed by (detail group, detail_topic__v), with the flag
                             // telling topic grids from product grids; a null group maps to "".
                             Tuple <string, bool> tup = Tuple.Create(config.detail_group__v != null ? config.detail_group__v : "",config.detail_topic__v);
                             if (!_productToConfig.ContainsKey(tup))
                             {
                                 List<MMetricConfiguration> configs = new List<MMetricConfiguration>();
                                 configs.Add(config);
                                 _productToConfig.Add(tup, configs);
                             }
                             else
                             {
                                 _productToConfig[tup]!.Add(config);
                             }
                             // Stops after the first matching entry so one configuration is added
                             // once even if several entries match.
                             break;
                         }
                        
                    }
                   
                }
            }
        }

        // The keys are copied first so each value can be reassigned inside the loop.
        foreach (var key in _productToConfig.Keys.ToList())
        {
           List<MMetricConfiguration> config = _productToConfig[key];
            // Sorted by display order, then name, which fixes the column order of each grid.
            _productToConfig[key] = config.OrderBy(x => x.display_order__v).ThenBy(x => x.name__v).ToList();
        }

    }
    /// <summary>
    /// Stores a new metric row whose products__v is the group id. fetchActiveGroupTabs finds such
    /// rows and shows the tab, but this instance's GroupNames is not updated here.
    /// </summary>
    public void AddGroupDetatilTab(string prodId)
    {
        MProductMetrics prodMetric = SObjectBuilder.CreateNewInstance("product_metrics__v", null) as MProductMetrics;
        IDataService dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "product_metrics__v";
        dataService.SelectFields = new HashSet<string> {"account__v", "products__v"};
        
        if (IsChildAccountProductMetrics)
        {
            prodMetric.location_child__v = MChildAccount.child_account__v;
            prodMetric.location_parent__v = MChildAccount.parent_account__v;
            prodMetric.location__v = MChildAccount.id;
            dataService.SelectFields.Add("location_child__v");
            dataService.SelectFields.Add("location_parent__v");
            dataService.SelectFields.Add("location__v");
        }
        else
        {
            prodMetric.account__v = _dataContext.Model.id;
        }
        string newId = "newM-";
        // The counter text is only left-padded; a counter of 9 or more digits is appended
        // unpadded.
        string newNameId = DatabaseNewNameHelpers.getNextCounterValue();
        // Pads the counter to 9 digits; example: counter "42" gives newM-000000042.
        for (int i = newNameId.Length; i < 9; i++)
        {
            newId += "0";
        }
        newId += newNameId;
        prodMetric.name__v = newId;
        prodMetric.products__v = prodId;
        // Merge is off only around the save and the send trigger, then restored from the current
        // navigation state.
        CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
        dataService.Save(prodMetric);
        RealTimeSyncUtils.TriggerAutoSend();
        CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
    }

    /// <summary>
    /// Merge is switched off before the query, so nothing is merged between reading the rows and
    /// deleting them.
    /// </summary>
    public void DeleteGroupDetailTab(string id)
    {
        CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
        IDataService dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "product_metrics__v";
        dataService.SelectFields = new HashSet<string> {"id", "name__v", "mobile_id__v"};
        if (IsChildAccountProductMetrics)
        {
            // Deletes rows whose product or detail group equals the id, so removing a group tab
            // also removes its members' rows.
            dataService.WhereClause = "(products__v = '" + EscapeSql(id) + "' OR detail_group__v = '" + EscapeSql(id) + "') AND location__v = '" + EscapeSql(MChildAccount.id) + "'";
        }
        else
        {
            dataService.WhereClause = "(products__v = '" + EscapeSql(id) + "' OR detail_group__v = '" + EscapeSql(id) + "') AND account__v = '" + EscapeSql(_dataContext.Model.id) + "'";
        }
        
        dataService.Execute();
        // Each matching row is deleted through the data service, one at a time.
        foreach (MProductMetrics prodMetric in dataService.GetSObjects())
        {
            dataService.Delete(prodMetric);
        }   
        RealTimeSyncUtils.TriggerAutoSend();
        CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(CommonServiceLocator.ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
    }
    
    /// <summary>
    /// Before building new grids it calls Cleanup on the rows of the previous grids, then builds
    /// the topic grid before the product grid for the current _selectedGroup.
    /// </summary>
    public void refreshListView()
    {
        // The list restarts empty, so it holds only the headers of the grids built in this
        // refresh.
        _columnHeaders.Clear();
        if(TopicListView != null && TopicListView.ItemsSource != null)
        {
        // The cast matches the OrderBy result assigned in buildListView; Cleanup runs on old rows
        // before new grids replace them.
        foreach (Metrics m in TopicListView.ItemsSource as IOrderedEnumerable<Metrics>)
        {
            m.Cleanup();
        }}
        if(ProductListView != null && ProductListView.ItemsSource != null)
        {
        foreach (Metrics m in ProductListView.ItemsSource as IOrderedEnumerable<Metrics>)
        {
            m.Cleanup();
        }}
    buildListView("Topic");
    buildListView("Product");
    }
    //build that grid
    private void buildListView(string productType)
    {
        // Any value other than "Topic" or "Product" builds nothing.
        if (!productType.Equals("Topic") && !productType.Equals("Product"))
        {
            return;
        }
        //product here could be a detail group or detail
        bool isTopic = productType.Equals("Topic");
        List<MMetricConfiguration>? configs;
        // A missing (group, topic flag) entry leaves configs null, and the grid is shown empty.
        _productToConfig.TryGetValue(Tuple.Create(_selectedGroup, isTopic), out configs);
        if (isTopic)
        {
            // A new ListView is created even when the grid ends up empty, so the previous one is
            // replaced in both cases.
            TopicListView = new ListView() { Style = App.Current.Resources["ProductRatingListViewStyle"] as Microsoft.UI.Xaml.Style };
        }
        else
        {
            ProductListView = new ListView() { Style = App.Current.Resources["ProductRatingListViewStyle"] as Microsoft.UI.Xaml.Style };
        }
        // Returning here leaves TopicBorder or ProductBorder with whatever header Child it already
        // had.
        if (configs == null)
        {
            if (isTopic)
            {
                TopicListView.ItemsSource = null;
            }
            else
            {
                ProductListView.ItemsSource = null;
            }
            return;
        }
        
        // The default XAML and x namespaces, plus using: mappings, let XamlReader resolve the
        // app's controls, converters and view models in the generated text.
        XNamespace presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        XNamespace local = "using:SeltaVo.View.Converter";
        XNamespace vm = "using:SeltaVo.ViewModel";
        XNamespace page = "using:SeltaVo.View.Controls";
        XNamespace controls = "using:SeltaVo.View.Controls.ProductRatings";

#region cell template
       
        // The template is a single Grid with one Auto row. One ColumnDefinition and one cell
        // element are appended for the name and for every metric column below.
        XElement thisTemplate = new XElement(presentation + "DataTemplate",
            new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
            new XAttribute(XNamespace.Xmlns + "local", local),
                new XAttribute(XNamespace.Xmlns + "vm", vm),
                new XAttribute(XNamespace.Xmlns + "ctrl", page),
                new XAttribute(XNamespace.Xmlns + "ctrl2", controls),
            new XElement(presentation + "Grid", new XAttribute("VerticalAlignment", "Center"),
            new XElement(presentation + "Grid.RowDefinitions", new XElement(presentation + "RowDefinition",new XAttribute("Height","Auto") )),
            new XElement(presentation + "Grid.ColumnDefinitions")));

        XElement grid = thisTemplate.Descendants(presentation + "Grid").First();
        XElement cols = grid.Element(presentation + "Grid.ColumnDefinitions");
        // A real Grid for the header is built in step with the XAML columns. Each column is added
        // to both with the same width and index, so headers line up over cells.
        Grid colHeader = new Grid();
        RowDefinition headerRow = new RowDefinition();
        colHeader.RowDefinitions.Add(headerRow);
        int index = 0;
        colHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
        FrameworkElement productTextBlock = makeButton(ProductName, "Name",isTopic);
        _columnHeaders.Add(productTextBlock);
        colHeader.Children.Add(productTextBlock);
        Grid.SetRow(productTextBlock, 0);
        Grid.SetColumn(productTextBlock, index);
        XElement aColDef = new XElement(presentation + "ColumnDefinition", new XAttribute("Width", "220"));
        cols.Add(aColDef);
        // The first cell shows the row's Name, in a font weight that BooleanToFontWeightConverter
        // derives from IsCompanyProduct.
        XElement labelBlock = new XElement(presentation + "TextBlock",
            new XAttribute("Text", "{Binding Name}"),
            new XAttribute("Margin", LISTVIEW_PRODUCT_NAME_MARGIN_ATTRIBUTE),
            new XAttribute("Grid.Column", index),
            new XAttribute("Style", "{ThemeResource BodyTextBlockStyle}"),
            new XAttribute("HorizontalAlignment", "Stretch"),
            new XAttribute("VerticalAlignment", "Stretch"),
            new XAttribute("FontWeight", "{Binding IsCompanyProduct, Converter={StaticResource BooleanToFontWeightConverter}}"),
            new XAttribute("TextTrimming", "WordEllipsis"));
        grid.Add(labelBlock);
        index++;
        double width = 220;
        // Only the first configuration per name makes a column; duplicates with product-specific
        // values are still used for picklist filtering.
        foreach (MMetricConfiguration config in FilterDuplicateMetricConfigurations(configs))
        {
            int colWidth = 220;
            int intWidth = 220;
            // Columns are matched by exact field name. Duplicates in _metricColumns are not
            // expected, since First() is used.
            IEnumerable<Field> metricFields = _metricColumns.Where(c => c.Name.Equals(config.name__v));
            // A configuration with no matching metric column gets no header or cell.
            if (metricFields.Count() != 0)
            {
                width += colWidth;
                FieldType Ftype = metricFields.First().Type;
                productTextBlock = makeButton(metricFields.First().Label, metricFields.First().Name,isTopic);
                _columnHeaders.Add(productTextBlock);
                colHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(intWidth)});
                colHeader.Children.Add(productTextBlock);
                Grid.SetRow(productTextBlock, 0);
                Grid.SetColumn(productTextBlock, index);
                aColDef = new XElement(presentation + "ColumnDefinition", new XAttribute("Width", intWidth));
                cols.Add(aColDef);
                // Both messages are formatted for every column, even when the cell turns out to be
                // valid.
                string errorMsg = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_RATINGS_FIELD_TYPE_MISMATCH, MessageCatalogConstants.MSG_CAT_RATINGS, config.metric_type__v, Ftype.ToString());
                string errorMsgTooManyEntries = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_RATINGS_TOO_MANY_VALUES, MessageCatalogConstants.MSG_CAT_RATINGS, config.name__v);
                // Each metric type requires a field type: arrows__v and number__v need Number,
                // checkbox__v needs Boolean, and box__v and text__v need Picklist.
                switch (config.metric_type__v)
                {
                    case "arrows__v":
                        // Arrows and numbers need a Number field; a mismatch shows an error cell
                        // instead of failing.
                        if (!_restTypes.Contains(Ftype))
                        {
                            labelBlock = error( presentation,errorMsg, index);
                            break;
                        }
                        // Custom fields bind through the CustomFields indexer, others bind to the
                        // property of the same name.
                        if (_customFields.Contains(config.name__v))
                        {
                            labelBlock = new XElement(controls + "TortenexArrowMetric",
                                new XAttribute("Value", "{Binding Path=Metric.CustomFields[" + config.name__v + "], Mode=TwoWay, Converter={StaticResource ObjectToDecimalConverter}}"),
                                new XAttribute("Style", "{StaticResource SunriseArrows}"),
                                new XAttribute("RedYellow", config.red_yellow__v),
                                new XAttribute("YellowGreen", config.yellow_green__v),
                                new XAttribute("MetricName", config.name__v),
                                new XAttribute("Height", _metricHeight),
                                new XAttribute("Width", "200"),
                                new XAttribute("Margin", "5"),
                                new XAttribute("Grid.Column", index),
                                new XAttribute("IsEnabled", !config.ReadOnly),
                                new XAttribute("HorizontalAlignment", "Left"),
                                new XAttribute("VerticalAlignment", "Center")
                              );
                        }
                        else
                        {
                            labelBlock = new XElement(controls + "TortenexArrowMetric",
                                new XAttribute("Value", "{Binding Metric." + config.name__v + ", Mode=TwoWay, Converter={StaticResource ObjectToDecimalConverter}}"),
                                new XAttribute("Style", "{StaticResource SunriseArrows}"),
                                new XAttribute("RedYellow", config.red_yellow__v),
                                new XAttribute("YellowGreen", config.yellow_green__v),
                                new XAttribute("MetricName", config.name__v),
                                new XAttribute("Height", _metricHeight),
                                new XAttribute("Width", "200"),
                                new XAttribute("Margin", "5"),
                                new XAttribute("Grid.Column", index),
                                new XAttribute("IsEnabled", !config.ReadOnly),
                                new XAttribute("HorizontalAlignment", "Left"),
                                new XAttribute("VerticalAlignment", "Center")
                            );
                        }
                          
                        break;

                    case "number__v":
                        
                        if (!_restTypes.Contains(Ftype))
                        {
                            labelBlock = error( presentation,errorMsg, index);
                            break;
                        }

                        //check if prodMetric has a field by that name.  if so bind the metric to it otherwise bind to the metric="MetricName"
                        
                        if (typeof(MProductMetrics).GetProperty(config.name__v) == null)
                        {
                            labelBlock = new XElement(controls + "ProductMetricNumberPicker",
                                new XAttribute("Value", "{Binding Path=Metric.CustomFields[" + config.name__v + "], Mode=TwoWay, Converter={StaticResource ObjectToDecimalConverter}}"),
                                new XAttribute("Style", "{StaticResource DefaultNumericControlStyle}"),
                                new XAttribute("Height", _metricHeight),
                                new XAttribute("MetricName", config.name__v),
                                new XAttribute("Width", "200"),
                                new XAttribute("Margin", "5"),
                                new XAttribute("Grid.Column", index),
                                new XAttribute("IsEnabled", !config.ReadOnly),
                                new XAttribute("HorizontalAlignment", "Left"),
                                new XAttribute("VerticalAlignment", "Center")
                            );
                            break;
                        }
                        else
                        {
                        labelBlock = new XElement(controls + "ProductMetricNumberPicker",
                            new XAttribute("Value", "{Binding Metric." + config.name__v + ", Mode=TwoWay, Converter={StaticResource ObjectToDecimalConverter}}"),
                            new XAttribute("Style", "{StaticResource DefaultNumericControlStyle}"),
                            new XAttribute("Height", _metricHeight),
                            new XAttribute("MetricName", config.name__v),
                            new XAttribute("Width", "200"),
                            new XAttribute("Margin", "5"),
                            new XAttribute("Grid.Column", index),
                            new XAttribute("IsEnabled", !config.ReadOnly),
                            new XAttribute("HorizontalAlignment", "Left"),
                            new XAttribute("VerticalAlignment", "Center")
                        );
                        }
                        break;

                    case "checkbox__v":
                        if (Ftype != FieldType.Boolean)
                        {
                            labelBlock = error( presentation,errorMsg, index);
                            break;
                        }
                        // The binding is built as text: the CustomFields indexer for custom
                        // fields, otherwise the property of the same name.
                        string ebinding = (_customFields.Contains(config.name__v) ? "{Binding Path=Metric.CustomFields[" + config.name__v + "], Mode = TwoWay}" : "{Binding Path=Metric." + config.name__v + ", Mode = TwoWay}");
                        labelBlock = new XElement(controls + "TortenexCheckboxMetric",
                           new XAttribute("IsChecked", ebinding),
                           new XAttribute("Style", "{StaticResource SunriseCheckBoxStyle}"),
                           new XAttribute("Margin", "5"),
                           new XAttribute("Grid.Column", index),
                           new XAttribute("IsEnabled", !config.ReadOnly),
                           new XAttribute("HorizontalAlignment", "Left"),
                           new XAttribute("VerticalAlignment", "Center"),
                           new XAttribute("Tag", config.name__v)
                        );
                        
                        break;
                    case "box__v":
                        if (Ftype != FieldType.Picklist)
                        {
                           labelBlock = error( presentation,errorMsg, index);
                           break;
                        }
                        // The wrapper Grid carries the column index, so the two overlapping
                        // children inside it need none.
                        XElement boxPicklist = new XElement(presentation + "Grid", new XAttribute("Grid.Column", index));
                        // Both the too-many-values message and the combo box are added; the
                        // HasMoreThan10BoxPicklistValues binding shows exactly one of them.
                        XElement tooManyValuesBlock = boxPicklistError(presentation, config, errorMsgTooManyEntries);
                        XElement boxPicklistCombo = BuildBoxPicklistElement(controls,config, presentation);
                        boxPicklist.Add(tooManyValuesBlock);
                        boxPicklist.Add(boxPicklistCombo);
                        labelBlock = boxPicklist;
                        break;
                    case "text__v":
                        if (Ftype != FieldType.Picklist)
                        {
                            labelBlock = error( presentation,errorMsg, index);
                            break;
                        }
                        //combobox
                        labelBlock = new XElement(controls + "TortenexComboBox",
                            new XAttribute("ItemsSource", "{Binding Path=PicklistSelectedLabels[" + config.name__v + "]}"),
                            new XAttribute("SelectedIndex", "{Binding Path=PicklistSelectedIndexValues[" + config.name__v + "], Mode=TwoWay, Converter={StaticResource MetricComboBoxSelectedIndexConverter}}"),
                            new XAttribute("Style", "{StaticResource SunriseStyleComboBox}"),
                            new XAttribute("ItemContainerStyle", "{StaticResource SunriseStyleComboBoxItem}"),
                            new XAttribute("Height", _metricHeight),
                            new XAttribute("Width", "200"),
                            new XAttribute("Margin", "5"),
                            new XAttribute("Grid.Column", index),
                            new XAttribute("IsEnabled", "{Binding Path=Enabled[" + config.name__v + "], Mode=TwoWay, Converter={StaticResource BooleanToEnabledParameterOverrideConverter}, ConverterParameter=" + config.ReadOnly + "}"),
                            new XAttribute("HorizontalAlignment", "Left"),
                            new XAttribute("VerticalAlignment", "Center"),
                            new XAttribute("Tag", config.name__v)
                            );
                        break;
                    
                    default:
                        // Unknown metric types skip the column without increasing the index, but
                        // the header column was already added above.
                        continue;
                }
                // Reached after every handled case, including error cells, so the next metric gets
                // the next column.
                index++;
                if(labelBlock != null) {grid.Add(labelBlock);} 
            }
        }
            
        // Parsing fails at run time if any generated attribute is not valid XAML, such as a metric
        // name that breaks a binding path.
        object dataTemplate = XamlReader.Load(thisTemplate.ToString());
#endregion
        
        ObservableCollection<Metrics> items = new ObservableCollection<Metrics>();
        // The selected group must be a key of the map, because the indexer is used rather than
        // TryGetValue.
        if(isTopic) {foreach (MProduct prodIdGet in _groupToTopic[_selectedGroup])
        {
            MProductMetrics? prodMetrix = null;
            _productToMetric.TryGetValue(Tuple.Create(_selectedGroup, prodIdGet.id), out prodMetrix);
            // Products with no stored row get an unsaved row prefilled with owner fields and
            // default custom values, so every product shows a line.
            if (prodMetrix == null)
            {
                prodMetrix = SObjectBuilder.CreateNewInstance("product_metrics__v", null) as MProductMetrics;
                prodMetrix.products__v = prodIdGet.id;
                if(IsChildAccountProductMetrics)
                {
                    prodMetrix.location_child__v = MChildAccount.child_account__v;
                    prodMetrix.location_parent__v = MChildAccount.parent_account__v;
                    prodMetrix.location__v = MChildAccount.id;
                }
                else
                {
                    prodMetrix.account__v = _dataContext.Model.id;
                }
                
                foreach(var customField in _customFields)
                {
                    Field? fieldDefn = _metadataProvider.GetFieldDefn("product_metrics__v", customField);
                    if (fieldDefn != null)
                    {
                        prodMetrix.CustomFields[customField] = fieldDefn.GetImplicitDefaultValue();
                    }
                }
            }
            //clear modified fields for new product metric or existing product metric
            prodMetrix.ModifiedFields.Clear();
            // Resetting the flag keeps a freshly built row from being saved unless the user edits
            // it.
            prodMetrix.IsChanged_vod = false;
            bool companyProduct = prodIdGet.company_product__v;
            // Allowed labels and names are computed separately for each product, so
            // product-specific configurations can narrow one row's choices.
            var possiblePicklistValuesLabels=GetAllowedPicklistEntries(configs, prodIdGet, true);
            var possiblePicklistValuesNames=GetAllowedPicklistEntries(configs, prodIdGet, false);
            // Each row receives the product name and display order, its metrics object, its
            // allowed labels and names, _metricFields, and the configurations grouped by name.
            items.Add(new Metrics(prodIdGet.name__v, prodMetrix, possiblePicklistValuesLabels,possiblePicklistValuesNames, prodIdGet.display_order__v, companyProduct, _metricFields, GroupMetricConfigsByName(configs))); 
        }
        TopicBorder.Child = colHeader;
        TopicListView.ItemTemplate = dataTemplate as DataTemplate;
        // Rows without a display order go last, ties by name.
        TopicListView.ItemsSource = items.OrderBy(z => z.DisplayOrder ?? int.MaxValue).ThenBy(z => z.Name);}
        else { foreach (MProduct prodIdGet in _groupToProduct[_selectedGroup])
        {
            MProductMetrics? prodMetrix = null;
            _productToMetric.TryGetValue(Tuple.Create(_selectedGroup, prodIdGet.id), out prodMetrix);
            if (prodMetrix == null)
            {
                prodMetrix = SObjectBuilder.CreateNewInstance("product_metrics__v", null) as MProductMetrics;
                prodMetrix.products__v = prodIdGet.id;
                if(IsChildAccountProductMetrics)
                {
                    prodMetrix.location_child__v = MChildAccount.child_account__v;
                    prodMetrix.location_parent__v = MChildAccount.parent_account__v;
                    prodMetrix.location__v = MChildAccount.id;
                }
                else
                {
                    prodMetrix.account__v = _dataContext.Model.id;
                }
                foreach(var customField in _customFields)
                {
                    Field? fieldDefn = _metadataProvider.GetFieldDefn("product_metrics__v", customField);
                    if (fieldDefn != null)
                    {
                        prodMetrix.CustomFields[customField] = fieldDefn.GetImplicitDefaultValue();
                    }
                }
            }
            prodMetrix.ModifiedFields.Clear();
            prodMetrix.IsChanged_vod = false;
            {
                bool companyProduct = false;
                companyProduct = prodIdGet.company_product__v;
                var possiblePicklistValuesLabels=GetAllowedPicklistEntries(configs, prodIdGet, true);
                var possiblePicklistValuesNames=GetAllowedPicklistEntries(configs, prodIdGet, false);
                items.Add(new Metrics(prodIdGet.name__v, prodMetrix, possiblePicklistValuesLabels,possiblePicklistValuesNames, prodIdGet.display_order__v, companyProduct, _metricFields, GroupMetricConfigsByName(configs)));
            }
        }
        // colHeader is a new Grid each build, so it can become the border's child without being
        // detached from an earlier parent.
        ProductBorder.Child = colHeader;
        ProductListView.ItemTemplate = dataTemplate as DataTemplate;
        ProductListView.ItemsSource = items.OrderBy(z => z.DisplayOrder ?? int.MaxValue).ThenBy(z => z.Name);}
    }

    /// <summary>
    /// Example: sorted configurations A(order 1), B(order 2), A(order 3, product-specific) give
    /// A(order 1), B(order 2).
    /// </summary>
    private List<MMetricConfiguration> FilterDuplicateMetricConfigurations(List<MMetricConfiguration> configs)
    {

        List<MMetricConfiguration> filteredConfigs = new List<MMetricConfiguration>();
        // Keeps the first of each name; input is already sorted by display order, so the earliest
        // one wins.
        foreach (var grp in configs.GroupBy(x => x.name__v))
        {
            filteredConfigs.Add(grp.First());
        }

        return filteredConfigs;
    }


    /// <summary>
    /// The combo box is hidden when HasMoreThan10BoxPicklistValues is true, the opposite of the
    /// error text added next to it. Its SelectedIndex binding has no converter, unlike the text__v
    /// combo box.
    /// </summary>
    private XElement BuildBoxPicklistElement(XNamespace ctrl2, MMetricConfiguration config, XNamespace xmlns)
    {
        return new XElement(ctrl2 + "TortenexMetricComboBox",
            new XAttribute("ItemsSource", "{Binding Path=PicklistSelectedLabels[" + config.name__v + "]}"),
            new XAttribute("SelectedIndex", "{Binding Path=PicklistSelectedIndexValues[" + config.name__v + "], Mode=TwoWay}"),
            new XAttribute("MetricName", config.name__v),
            new XAttribute("Style", "{StaticResource SunriseStyleComboBoxRatings}"),
            new XAttribute("ItemContainerStyle", "{StaticResource SunriseStyleComboBoxItemRatings}"),
            new XAttribute("Margin", "5"),
            new XAttribute("IsEnabled", "{Binding Path=Enabled[" + config.name__v + "], Mode=TwoWay, Converter={StaticResource BooleanToEnabledParameterOverrideConverter}, ConverterParameter=" + config.ReadOnly + "}"),
            new XAttribute("BorderThickness", "0"),
            new XAttribute("Visibility", "{Binding Path=HasMoreThan10BoxPicklistValues[" + config.name__v + "] , Mode=OneWay, Converter={StaticResource InvertedBooleanToVisibilityConverter}}")
            );
             
    }

    /// <summary>
    /// Returns a per-name list of allowed picklist labels or names for one product. In the fallback
    /// case both shared dictionaries are returned, so every row shares the same collections.
    /// </summary>
    private Dictionary<string, ObservableCollection<string>> GetAllowedPicklistEntries(List<MMetricConfiguration> metricConfigurations, MProduct product, bool getPicklistLabels)
    {
        // Without both fields, per-product filtering is impossible and the full shared picklists
        // are returned.
        if (!_metadataProvider.DoesFieldExist("metric_configuration__v", "available_values__v") || !_metadataProvider.DoesFieldExist("metric_configuration__v", "product__v"))
        {
            return getPicklistLabels ? _picklistDictionaryTranlated : _picklistDictionary;
        }

        //get all possible picklist values
        Dictionary<string, ObservableCollection<string>> metricConfigPicklistOptions = new Dictionary<string, ObservableCollection<string>>();
        //group configurations by name
        foreach (KeyValuePair<string, List<MMetricConfiguration>> metricConfigGroup in GroupMetricConfigsByName(metricConfigurations))
        {
            List<MMetricConfiguration>? metricConfigs = metricConfigGroup.Value;
            // Example: for field f with one configuration for product P1 and one with no product,
            // row P1 uses the P1 configuration, row P2 uses the one with no product, and with
            // neither present the full list is used.
            var productMetricConfig = metricConfigs.FirstOrDefault(x => !string.IsNullOrEmpty(x.product__v) && x.product__v == product.id);
            var masterMetricConfig = metricConfigs.FirstOrDefault(x => string.IsNullOrEmpty(x.product__v));
            // A product-specific configuration takes priority over the one with no product, which
            // in turn beats the full list.
            if (productMetricConfig != null && !string.IsNullOrEmpty(productMetricConfig.product__v) && productMetricConfig.product__v == product.id)
            {
                //use product specific configuration if available
                IEnumerable<string>? availableValuesInProductGroup = productMetricConfig.available_values__v?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Distinct();
                AddAllowedPicklistValuesOrLabels(productMetricConfig, availableValuesInProductGroup, ref metricConfigPicklistOptions, getPicklistLabels);
            }else if (masterMetricConfig != null)
            {
                IEnumerable<string>? availableValuesInMasterGroup = masterMetricConfig.available_values__v?.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Distinct();
                //product specific configuration is not available, try to use master metric configuration
                AddAllowedPicklistValuesOrLabels(masterMetricConfig, availableValuesInMasterGroup, ref metricConfigPicklistOptions, getPicklistLabels);
            }
            else
            {
                // Reached when no configuration of this name has product__v equal to the product
                // or empty.
                MMetricConfiguration config = metricConfigs.First();
                List<string>? options = new List<string>();
                if (_picklistDictionary.ContainsKey(config.name__v) && _picklistDictionary[config.name__v] != null)
                {
                    options = GetPicklistSource(config,  _picklistDictionary[config.name__v].ToList(), getPicklistLabels);
                }
                   
                //use all picklist values as fallback
                if (!metricConfigPicklistOptions.ContainsKey(config.name__v))
                {
                    metricConfigPicklistOptions.Add(config.name__v, new ObservableCollection<string>(options));
                }
            }
        }

        return metricConfigPicklistOptions;
    }

    /// <summary>
    /// Only fields in _metricFields whose type is Picklist produce an entry. Any other name adds
    /// nothing, so that name is missing from the result.
    /// </summary>
    private void AddAllowedPicklistValuesOrLabels(MMetricConfiguration metricConfig,IEnumerable<string>? availableValues, ref Dictionary<string, ObservableCollection<string>> ret, bool getPicklistLabels)
    {
        if (_metricFields.ContainsKey(metricConfig.name__v) && _metricFields[metricConfig.name__v].Type == FieldType.Picklist)
        {
            IEnumerable<PicklistEntry> picklistValues = _metricFields[metricConfig.name__v].ActivePicklistValues;
            IEnumerable<string>? filteredPicklist = null;
            // A null available_values__v on the configuration means no filter, and every active
            // entry is allowed.
            if (availableValues != null)
            {
                // An empty available list means all values for a master configuration but none for
                // a product-specific one.
                if (availableValues.Count() == 0)
                {
                    if (string.IsNullOrEmpty(metricConfig.product__v))
                    {
                        filteredPicklist = getPicklistLabels ? picklistValues.Select(x => x.Label) : picklistValues.Select(x => x.Name);
                    }
                    else
                    {
                        filteredPicklist = new List<string>();
                    }
                }
                else
                {
                    if (getPicklistLabels)
                    {
                        List<PicklistEntry> picklistResults = new List<PicklistEntry>();
                        foreach (string availableValue in availableValues)
                        {
                            // Labels are returned in the order given by available_values__v; names
                            // keep the picklist's order through Intersect.
                            PicklistEntry? matchedPicklistEntry = picklistValues.FirstOrDefault(x => x.Name == availableValue);
                            if (matchedPicklistEntry != null)
                            {
                                picklistResults.Add(matchedPicklistEntry);
                            }
                        }
                        filteredPicklist = picklistResults.Select(x => x.Label);
                    }
                    else
                    {
                        // Intersect also drops repeated names.
                        filteredPicklist = picklistValues.Select(x => x.Name).Intersect(availableValues);
                    }
                }
            }
            else
            {
                filteredPicklist = getPicklistLabels ? picklistValues.Select(x => x.Label) : picklistValues.Select(x => x.Name);
            }

            List<string> picklistSource = new List<string>();
            if (filteredPicklist != null)
            {
                picklistSource = GetPicklistSource(metricConfig, filteredPicklist.ToList(), getPicklistLabels);
            }
                    
            // The first configuration added for a name wins.
            if (!ret.ContainsKey(metricConfig.name__v))
            {
                ret.Add(metricConfig.name__v, new ObservableCollection<string>(picklistSource));
            }
        }
    }
        
    /// <summary>
    /// Returns a new list on each call and never changes the input list.
    /// </summary>
    private List<string> GetPicklistSource(MMetricConfiguration? metricConfig, List<string> availableValues, bool getPicklistLabels)
    {
        List<string> src = new List<string>();
        // Only text__v combo boxes get a leading "--select--" entry with an empty name, so index 0
        // means no selection.
        if (metricConfig != null && metricConfig.metric_type__v == "text__v")
        {
            var pickValue = new PicklistEntry()
            {
                Label = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECT, MessageCatalogConstants.MSG_CAT_TABLET, "--select--"),Name = string.Empty,Active = true
            };
            src.Add(getPicklistLabels? pickValue.Label : pickValue.Name);
        }
        
        // The given values follow the optional select entry, in their given order.
        src.AddRange(availableValues);
        return src;
    }
    
    /// <summary>
    /// Configurations keep their input order inside each name's list, so the earliest display order
    /// comes first.
    /// </summary>
    private Dictionary<string, List<MMetricConfiguration>> GroupMetricConfigsByName(List<MMetricConfiguration> metricConfigs)
    {
        Dictionary<string, List<MMetricConfiguration>> groupedMetricConfigs = new Dictionary<string, List<MMetricConfiguration>>();
        foreach (MMetricConfiguration metricConfig in metricConfigs)
        {
            if (groupedMetricConfigs.ContainsKey(metricConfig.name__v))
            {
                groupedMetricConfigs[metricConfig.name__v].Add(metricConfig);
            }
            else
            {
                groupedMetricConfigs.Add(metricConfig.name__v, new List<MMetricConfiguration>{metricConfig});
            }
        }

        return groupedMetricConfigs;
    }
    /// <summary>
    /// A header cell: the given text in a TextBlock, inside a border that draws only a right-hand
    /// divider line.
    /// </summary>
    private Microsoft.UI.Xaml.FrameworkElement makeButton(string name, string metricName, bool isTopic)
    {
        Border border = new Border
        {
            BorderThickness = new Thickness(0, 0, 1, 0),
            BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.SecondaryDisabledForegroundColor),
            Child = new TextBlock
            {
                Text = name,
                Style = Application.Current.Resources["SecondaryFillBodyTextBlockStyle"] as Style,
                Margin = new Thickness(11, 9, 11, 11)
            }
        };
        return border;
    }

    /// <summary>
    /// An error cell placed in the metric's column in place of a control, drawn in the critical
    /// foreground brush.
    /// </summary>
    private XElement error(XNamespace nameSpace, string msg, int index)
    {
        return new XElement(nameSpace + "TextBlock",
            new XAttribute("Text", msg),
            new XAttribute("Width", "200"),
            new XAttribute("Margin", "5" ),
            new XAttribute("Grid.Column", index),
            new XAttribute("MaxHeight", "75"),
            new XAttribute("Style", "{ThemeResource BodyTextBlockStyle}"),
            new XAttribute("Foreground", "{ThemeResource SystemFillColorCriticalBrush}"),
            new XAttribute("HorizontalAlignment", "Left"),
            new XAttribute("VerticalAlignment", "Center")
        );
    }
   
    /// <summary>
    /// Has no Grid.Column because the wrapper Grid in the box__v case carries the column. It is
    /// visible only when HasMoreThan10BoxPicklistValues is true.
    /// </summary>
    private XElement boxPicklistError(XNamespace nameSpace, MMetricConfiguration config, String msg)
    {
        return new XElement(nameSpace + "TextBlock",
            new XAttribute("Text", msg),
            new XAttribute("Width", "200"),
            new XAttribute("Margin", "5" ),
            new XAttribute("MaxHeight", "75"),
            new XAttribute("Foreground", "{ThemeResource SystemFillColorCriticalBrush}"),
            new XAttribute("HorizontalAlignment", "Left"),
            new XAttribute("VerticalAlignment", "Center"),
            new XAttribute("Style", "{ThemeResource BodyTextBlockStyle}"),
            new XAttribute("Visibility", "{Binding Path=HasMoreThan10BoxPicklistValues[" + config.name__v + "] , Mode=OneWay, Converter={StaticResource BooleanToVisibilityConverter}}")
        );
    }

    /// <summary>
    /// Header text for the first column, taken from the products__v field label; it is empty when
    /// no definition is found.
    /// </summary>
    public string ProductName => _metadataProvider.GetFieldDefn("product_metrics__v", "products__v")?.Label ?? string.Empty;
    
    /// <summary>
    /// The message catalog supplies the text, with "No metrics selected" as the default.
    /// </summary>
    public string NoMetricsString => MessageManager.getMessageCatalogWithDefault("NO_PRODUCT_METRICS", MessageCatalogConstants.MSG_CAT_RATINGS, "No metrics selected");

    /// <summary>
    /// Predicate for GroupNames.Any in SaveMetrics; true for the currently selected tab.
    /// </summary>
    private bool IsSelectedGroup(Group g)
    {
        return g.Id == _selectedGroup;
    }
}
#nullable disable
