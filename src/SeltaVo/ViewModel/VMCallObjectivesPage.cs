/*
 * Builds a call objectives list page: it loads call objectives from local data that are not
 * deleted, not completed and have an account, wraps each one in a lazily computed item, and lets
 * the user narrow the list with an Alerts, All Objectives or record type filter plus free-text
 * search. The constructor loads the data and builds the filter entries with their counts. Init
 * then picks the starting filter and search text from values cached in CallObjectiveUtils, so it
 * has to run after construction. Changing the filter or search text rebuilds the bound collection
 * through FilterData and writes the choice back to that cache. Item commands open the objective,
 * open its linked call, or start a new call report for the objective's account.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata;
using Microsoft.UI.Xaml.Media.Imaging;
using PInvoke;
using ReactiveUI;
using SQLite;
using Tortenex.CrmDesktop.SynoTor.Utils.VaultCrm;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
namespace SeltaVo.ViewModel;

/// <summary>
/// Keeps _allObjectives as the full unfiltered list and CallObjectivesData as the subset the page
/// shows; only FilterData writes to the visible collection.
/// </summary>
public class VMCallObjectivesPage : VMBase
{
    /// <summary>
    /// FilterKey values for the two built-in filters. Record type filters use the record type Id as
    /// their key, so these strings share one key space with those ids.
    /// </summary>
    private const string ALL_OBJECTIVES = "ALL_OBJECTIVES";
    private const string ALERTS = "ALERTS";

    /// <summary>
    /// Models in due-date then title order, set once by LoadData; _allObjectives holds one item per
    /// model in the same order, and FilterData reads it without changing it.
    /// </summary>
    private List<MCallObjective> _allData;
    private List<VMCallObjectivePageItem> _allObjectives = new();

    public ObservableCollection<CallObjectiveFilter> COTypes { get; } = new();
    public ObservableCollection<VMCallObjectivePageItem> CallObjectivesData { get; } = new();

    private bool _showBackButton;
    private CallObjectiveFilter _selectedCOType;
    private int _callObjectivesCount;
    private bool _isFilterFlyoutOpen;
    private string _searchText;

    /// <summary>
    /// LoadData must run before HandleCOTypes because the filter counts are taken from _allData and
    /// _allObjectives. No filter is selected yet, so CallObjectivesData stays empty until Init
    /// runs.
    /// </summary>
    public VMCallObjectivesPage(bool fromHomePageWidget = false)
    {
        LoadData();
        HandleCOTypes();
        if (fromHomePageWidget)
        {
            ShowBackButton = true;
        }
        else
        {
            ShowBackButton = false;
        }
    }

    /// <summary>
    /// A cached filter key is reused only if COTypes still has an entry with that key. A record
    /// type with no objectives gets no entry, so its cached key falls through to the default choice
    /// below.
    /// </summary>
    public void Init()
    {
        CallObjectiveFilter filter = null;
        // If they've set a value previously, try and set it again.
        if (CallObjectiveUtils.CachedCallObjectiveFilter != null)
        {
            filter = COTypes.FirstOrDefault(x => x.FilterKey == CallObjectiveUtils.CachedCallObjectiveFilter);
            if (filter != null)
            {
                SelectedCOType = filter;
            }
        }

        if (filter == null)
        {
            // Default to "Alerts" (if there are any) the first time they visit the Call Objectives page.
            var alertCount = COTypes.FirstOrDefault(x => x.FilterKey == ALERTS);
            // Alerts is chosen only when at least one item is an alert. Otherwise All Objectives
            // is used; HandleCOTypes always adds that entry, so the COTypes[0] fallback on the
            // next statement is not needed to find it.
            if (alertCount != null && alertCount.Count > 0)
            {
                SelectedCOType = alertCount;
            }
            else
            {
                // if there are no alerts, default to "All Objectives".
                SelectedCOType = COTypes.FirstOrDefault(x => x.FilterKey == ALL_OBJECTIVES, COTypes[0]);
            }
        }

        // Runs after the filter is set; assigning SearchText calls FilterData again, this time
        // with the search applied.
        if (CallObjectiveUtils.CachedSearchText != null)
        {
            SearchText = CallObjectiveUtils.CachedSearchText;
        }
    }

    #region Properties bounded to UI

    /// <summary>
    /// Resolves the navigation service on every read and asks it for the previous page's name,
    /// which is shown next to the back button.
    /// </summary>
    public String BackName
    {
        get
        {
            var navigationService = ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService;
            return navigationService.GetPreviousPageName();
        }
    }
    public bool ShowBackButton
    {
        get => _showBackButton;
        set => SetProperty(ref _showBackButton, value);
    }

    public string AllObjectivesText
    {
        get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_HOME_OBJECTIVE_ALL,
                    MessageCatalogConstants.MSG_CAT_COMMON, "All Objectives");
    }

    public string AlertsText
    {
        get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_HOME_OBJECTIVE_ALERTS,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Alerts");
    }

    /// <summary>
    /// Acts only when the new value is non-null and its FilterKey differs from the current one.
    /// Null, or a filter with the same key, is ignored, so selecting it again does not filter
    /// again. SetProperty runs before FilterData because FilterData reads _selectedCOType. The key
    /// is then cached for the next visit, and the flyout is closed so that picking an entry
    /// dismisses it.
    /// </summary>
    public CallObjectiveFilter SelectedCOType
    {
        get => _selectedCOType;
        set
        {
            if ((_selectedCOType == null && value != null) ||
                (value != null && _selectedCOType != null && value.FilterKey != _selectedCOType.FilterKey))
            {
                SetProperty(ref _selectedCOType, value);
                FilterData();
                CallObjectiveUtils.CachedCallObjectiveFilter = value.FilterKey;
                if (IsFilterFlyoutOpen)
                {
                    IsFilterFlyoutOpen = false;
                }
            }
        }
    }
    public int CallObjectivesCount
    {
        get => _callObjectivesCount;
        set => SetProperty(ref _callObjectivesCount, value);
    }

    public bool IsFilterFlyoutOpen
    {
        get => _isFilterFlyoutOpen;
        set
        {
            // Assigns only on a real change, so setting the same value raises no notification.
            if (_isFilterFlyoutOpen != value)
            {
                SetProperty(ref _isFilterFlyoutOpen, value);
            }
        }
    }

    public string SearchWaterMark
    {
        // Firstly try to get the message text from message catalog, if that fails, use the default value "Search"
        get => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH,
                    MessageCatalogConstants.MSG_CAT_COMMON, "Search");
    }

    /// <summary>
    /// SetProperty returns true only when the text changed. Only then is the text cached and the
    /// list filtered again; repeating the same text does nothing.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                CallObjectiveUtils.CachedSearchText = value;
                FilterData();
            }
        }
    }
    #endregion

    #region Commands
    private RelayCommand<VMCallObjectivePageItem> _coItemClickCommand;
    public RelayCommand<VMCallObjectivePageItem> COItemClickCommand
    {
        // Creates the command on first read and reuses it afterwards.
        get { return _coItemClickCommand ??= new RelayCommand<VMCallObjectivePageItem>(OnCOItemClick); }
    }

    /// <summary>
    /// Opens the objective's own record in the default state. A null item, for example a click with
    /// no bound item, does nothing.
    /// </summary>
    private void OnCOItemClick(VMCallObjectivePageItem coItem)
    {
        if (coItem != null)
        {
            var viewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                id: coItem.CallObjectiveModel.id,
                objectName: CallObjTypes.CALL_OBJ_RTS,
                objectTypeId: coItem.CallObjectiveModel.object_type__v,
                state: eObjectState.Default,
                initParams: null);
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate(CallObjTypes.CALL_OBJ_RTS,
                viewModel);
        }
    }

    private RelayCommand<VMCallObjectivePageItem> _callButtonCommand;
    public RelayCommand<VMCallObjectivePageItem> CallButtonCommand
    {
        get { return _callButtonCommand ??= new RelayCommand<VMCallObjectivePageItem>(OnCallButtonCommand); }
    }

    /// <summary>
    /// Takes one of two paths. If the objective already has a linked call, that call is loaded by
    /// its call2__v id, fetching only the type and id fields, and opened; if the lookup returns
    /// null, nothing happens. Otherwise a new call report is started, but only after the
    /// do-not-call, account, backdating and product checks below pass.
    /// </summary>
    private void OnCallButtonCommand(VMCallObjectivePageItem item)
    {
        if (item != null && item.CallObjectiveModel != null)
        {
            if (item.CallObjectiveModel.HasAssociation)
            {
                var call = DataServiceUtils.GetObjectFromId(CallTypes.CALL_RTS, item.CallObjectiveModel.call2__v, new string[]
                {
                    FieldNames.FIELD_OBJECT_TYPE,
                    FieldNames.FIELD_ID,
                });
                if (call != null)
                {
                    ServiceLocator.Current.GetInstance<INavigationService>().Navigate(call.SObjName,
                        ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                            id: call.id,
                            objectName: call.SObjName,
                            objectTypeId: call.object_type__v,
                            state: eObjectState.Default,
                            initParams: null));
                }
            }
            else
            {
                // don't record calls if the user hasn't completed the prerequisites
                if (item.ShowDoNotCall || string.IsNullOrWhiteSpace(item.CallObjectiveModel.account__v))
                {
                    return;
                }

                // The backdating check applies only when the objective has a to date. Without one
                // it is skipped, and the message catalog text is shown only when that date is past
                // the allowed threshold.
                if (item.CallObjectiveModel.to_date__v != null)
                {
                    // We need to check the backdating threshold 
                    if (!VMCallUtils.IsCallBackDatingValid((DateTime)item.CallObjectiveModel.to_date__v))
                    {
                        var backdateErrorMessage = MessageManager.getMessageCatalogWithDefault("CALL_OBJECTIVES_BACKDATE_ERROR",
                            MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "You cannot record a call for this call objective because it has passed the backdate threshold");
                        new TortenexMessageOK(backdateErrorMessage).Show();
                        return;
                    }
                }

                // Stops without navigating when CallObjectiveUtils reports the objective as
                // product restricted.
                if (CallObjectiveUtils.IsCOProductRestricted(item.CallObjectiveModel))
                {
                    return;
                }

                // The new call starts with the objective's account filled in. Its record type is
                // the default call type for that account, looked up from the account id.
                var initialValues = new Dictionary<string, object>();
                initialValues.Add(FieldNames.FIELD_ACCOUNT, item.CallObjectiveModel.account__v);

                string recordTypeId = CallObjectiveUtils.GetDefaultCallRecordTypeIdFromAccountId(item.CallObjectiveModel.account__v);
                var viewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                        id: null,
                        objectName: CallTypes.CALL_RTS,
                        objectTypeId: recordTypeId,
                        state: eObjectState.New,
                        initParams: initialValues) as VMCallReport;

                // Passes the objective id and a suggested date to the new call report so the call
                // opens tied to this objective.
                viewModel.PreSelectedCallObjectiveId = item.CallObjectiveModel.id;
                viewModel.PreSelectedCallObjectiveDateTime = AssignedObjectiveDateTime(item.CallObjectiveModel);
                ServiceLocator.Current.GetInstance<INavigationService>().Navigate("call2__v", viewModel);
            }
        }
    }

    /// <summary>
    /// Picks a date that keeps the call inside the objective's window. If the to date has already
    /// passed, for example two days ago, the to date is returned. If the from date is still ahead,
    /// for example three days from now, the from date is returned. If now falls inside the window,
    /// or neither date applies, the result is null.
    /// </summary>
    private DateTime? AssignedObjectiveDateTime(MCallObjective mco)
    {
        if (mco == null) { 
            return null;
        }

        DateTime now = DateTime.Now;
        if (mco.to_date__v != null && now > mco.to_date__v)
        {
            return mco.to_date__v;
        }
        else if (mco.from_date__v != null && mco.from_date__v > now) { 
        
            return mco.from_date__v;
        }

        return null;
    }

    /// <summary>
    /// Builds a new command on each read rather than caching one.
    /// </summary>
    public RelayCommand GoBackHomePage
    {
        get => new(GoBackAction);
    }

    /// <summary>
    /// Marks the home page as selected in the bottom bar before going back, so the bar matches the
    /// page that will be shown.
    /// </summary>
    private void GoBackAction()
    {
        VmTortenexSunriseBottomBar.GetInstance()?.UpdateSelectedItem(typeof(VHomePage));
        GoBack.Execute(null);
    }

    #endregion
    #region Helpers
    /// <summary>
    /// The filter drops deleted and completed objectives, those with an empty or null account, and
    /// those whose account row is not present locally. The recurring condition is added only when
    /// the recurring field exists. The parent condition is added only when both fields exist, which
    /// keeps only non-recurring, top-level objectives.
    /// </summary>
    private void LoadData()
    {
        string whereClause = "IsDeleted='false' AND completed_flag__v='false' AND account__v IS NOT NULL AND account__v != '' AND Exists (Select 1 from account__v where id = account__v)";
        if (CallObjectiveUtils.AllFields.Contains(FieldNames.FIELD_RECURRING))
        {
            whereClause += " AND recurring__v='false'";

            if (CallObjectiveUtils.AllFields.Contains(FieldNames.FIELD_PARENT_OBJECTIVE))
            {
                whereClause += " AND parent_objective__v = ''";
            }
        }

        // Adds a clause that excludes template records of the call objective object.
        whereClause += TemplateExclusionQuery.AndNotTemplateClause(CallObjTypes.CALL_OBJ_RTS);

        IDataService dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = CallObjTypes.CALL_OBJ_RTS;
        dataService.SelectFields = CallObjectiveUtils.AllFields;
        dataService.WhereClause = whereClause;

        // Joins the object type record (id, name, API name) so RecordTypeName can read the name
        // without a metadata lookup. This happens only if the object type field is defined for
        // call objectives.
        if (MetadataProvider.GetFieldDefn(CallObjTypes.CALL_OBJ_RTS, ObjectTypeName.Field.OBJECT_TYPE, true) != null)
        {
            var recordTypeDS = DataServiceFactory.GetInstance();
            recordTypeDS.ObjectName = ObjectTypeName.ObjectName;
            recordTypeDS.SelectFields = new HashSet<String>() { ObjectTypeName.Field.ID, ObjectTypeName.Field.NAME, ObjectTypeName.Field.API_NAME };
            dataService.AddParent(ObjectTypeName.Field.OBJECT_TYPE, recordTypeDS);
        }

        // Joins the account and, through it, the account's primary parent. ShowDoNotCall,
        // AccountIdentifier, AccountImageSource and the name helpers read these parents, so when
        // the account field is not defined those values fall back to their empty or blocking
        // results.
        if (MetadataProvider.GetFieldDefn(CallObjTypes.CALL_OBJ_RTS, AccountTypeNames.ACCOUNT_FIELD, true) != null)
        {
            var accountDS = DataServiceFactory.GetInstance();
            accountDS.ObjectName = AccountTypeNames.ACCOUNT_OBJECT;
            accountDS.SelectFields = new HashSet<String>()
            {
                ObjectTypeName.Field.ID,
                ObjectTypeName.Field.OBJECT_TYPE,
                MAccount.MAPPED_FIELDS.formatted_name__v,
                MAccount.MAPPED_FIELDS.do_not_call__v,
                MAccount.MAPPED_FIELDS.account_identifier__v,
                MAccount.MAPPED_FIELDS.ispersonaccount__v
            };

            var primaryAccountDS = DataServiceFactory.GetInstance();
            primaryAccountDS.ObjectName = AccountTypeNames.ACCOUNT_OBJECT;
            primaryAccountDS.SelectFields = new HashSet<String>()
            {
                ObjectTypeName.Field.ID,
                MAccount.MAPPED_FIELDS.formatted_name__v
            };
            accountDS.AddParent(AccountTypeNames.PRIMARY_PARENT_FIELD, primaryAccountDS);

            dataService.AddParent(CallObjectiveNames.ACCOUNT, accountDS);
        }


        dataService.Execute(true);
             
        // LINQ's default ordering for a nullable date puts objectives with no to date first; ties
        // are then ordered by title.
        _allData = dataService.GetSObjects().Cast<MCallObjective>().OrderBy(x=>x.to_date__v).ThenBy(x=>x.title__v).ToList();
        if (_allData != null)
        {
            foreach (var item in _allData)
            {
                _allObjectives.Add(new VMCallObjectivePageItem(item));
            }
        }

    }

    /// <summary>
    /// Adds Alerts first, then All Objectives, then record types sorted by label, keeping only
    /// those with at least one objective. For example, 5 objectives with 2 alerts, and types A with
    /// 3, B with 0 and C with 2, give Alerts (2), All Objectives (5), A (3), C (2). Counting alerts
    /// here also fills each item's cached IsAlert value.
    /// </summary>
    private void HandleCOTypes()
    {
        COTypes.Add(new CallObjectiveFilter() { FilterKey = ALERTS, FilterName = AlertsText, Count = _allObjectives.Count(x => x.IsAlert) });
        COTypes.Add(new CallObjectiveFilter() { FilterKey = ALL_OBJECTIVES, FilterName = AllObjectivesText, Count = _allObjectives.Count() });

        var recordTypeFilters = MetadataProvider.GetObjectTypes(CallObjTypes.CALL_OBJ_RTS, ObjectTypeFilter.RecordTypesOnly).ToList();
        if (recordTypeFilters != null)
        {
            foreach (var rt in recordTypeFilters.OrderBy(x => x.Label))
            {
                var rtCount = _allData.Count(x => x.object_type__v == rt.Id);
                if (rtCount > 0)
                {
                    COTypes.Add(new CallObjectiveFilter() { FilterKey = rt.Id, FilterName = rt.Label, Count = rtCount });
                }
            }
        }
    }

    /// <summary>
    /// Clears the list and sets the count to 0 first, so a null filter or an empty result leaves an
    /// empty list and a count of 0. With no search text, All Objectives uses _allObjectives as it
    /// is; the other branches build new lists.
    /// </summary>
    private void FilterData()
    {
        CallObjectivesData.Clear();
        CallObjectivesCount = CallObjectivesData.Count;
        if (_selectedCOType == null)
        {
            return;
        }

        List<VMCallObjectivePageItem> data = null;
        if (_selectedCOType.FilterKey == ALL_OBJECTIVES)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                data = _allObjectives;
            }
            else
            {
                data = _allObjectives.Where(x => IsMatchingSearchCriteria(x)).ToList();
            }
        }
        else if (_selectedCOType.FilterKey == ALERTS)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                data = _allObjectives.Where(x => x.IsAlert).ToList();
            }
            else
            {
                data = _allObjectives.Where(x => x.IsAlert && IsMatchingSearchCriteria(x)).ToList();
            }
        }
        else
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                data = _allObjectives.Where(x => _selectedCOType.FilterKey == x.CallObjectiveModel.object_type__v).ToList();
            }
            else
            {
                data = _allObjectives.Where(x => _selectedCOType.FilterKey == x.CallObjectiveModel.object_type__v && IsMatchingSearchCriteria(x)).ToList();
            }
        }

        // AddRange comes from DynamicData's extensions for observable collections, and the count
        // is set again to match the added items.
        if (data != null && data.Any())
        {
            CallObjectivesData.AddRange(data);
            CallObjectivesCount = CallObjectivesData.Count;
        }
    }

    /// <summary>
    /// Does a case-insensitive substring match against five item fields. A null field gives a null
    /// index, and the comparison with 0 is then false, so that field simply does not match. For
    /// example, "card" matches an item whose record type name is "Cardiology". Blank or
    /// whitespace-only text matches every item.
    /// </summary>
    private bool IsMatchingSearchCriteria(VMCallObjectivePageItem c)
    {
        var searchText = SearchText;
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            return c.COName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || c.RecordTypeName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || c.AccountName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || c.AccountIdentifier?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                    || c.PrimaryAccountName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        return true;
    }
    #endregion
}
/// <summary>
/// Two filters are equal when their FilterKey matches, whatever their names or counts. The hash
/// also comes from FilterKey, so it must be set before a filter is hashed.
/// </summary>
public class CallObjectiveFilter
{
    public string FilterKey { get; set; }
    public string FilterName { get; set; }
    public int Count { get; set; }
    public string CountText
    {
        // For a Count of 3 this gives " (3)", with a leading space, so it can follow the filter
        // name directly.
        get => " (" + Count.ToString() + ")";
    }
    public override string ToString()
    {
        return FilterName + " (" + Count.ToString() + ")";
    }

    public override bool Equals(object obj)
    {
        var other = obj as CallObjectiveFilter;
        if (other == null)
        {
            return false;
        }
        return other.FilterKey == FilterKey;
    }

    public override int GetHashCode()
    {
        return FilterKey.GetHashCode();
    }
}


/// <summary>
/// Each derived property is computed on its first read and stored in a backing field. Later reads
/// return the stored value even if the model or the current time has changed, so, for example, an
/// item that crosses the alert threshold during the session keeps its first result.
/// </summary>
public class VMCallObjectivePageItem : TortenexObservableObject
{
    private bool? _isAlert;
    private bool? _hasAssociatedCall;
    private bool? _doNotCall;
    private string _coName;
    private string _objectTypeLabel;
    private string _recordTypeName;
    private string _dueDateText;
    private string _accountName;
    private string _accountIdentifier;
    private string _primaryAccountName;
    /// <summary>
    /// Resolved once for each item when the item is created.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public VMCallObjectivePageItem(MCallObjective callObjective)
    {
        CallObjectiveModel = callObjective;
    }

    public MCallObjective CallObjectiveModel { get; set; }

    /// <summary>
    /// With a threshold of 3 days, a to date 2 days ahead gives now plus 3 days, which is on or
    /// after the to date, so the item is an alert; a to date 5 days ahead is not. A to date already
    /// past is always an alert. A null threshold, a null to date or a null model give false.
    /// </summary>
    public bool IsAlert
    {
        get
        {
            if (_isAlert != null)
            {
                return _isAlert.Value;
            }

            if (CallObjectiveModel == null)
            {
                _isAlert = false;
                return _isAlert.Value;
            }

            int? threshold = CallObjectiveUtils.GetCallObjectiveAlertThreshold();

            // Treat as "Not Alert" if "Alert Threshold" is disabled, or if "To Date" is null
            if (threshold != null)
            {
                if (CallObjectiveModel.to_date__v == null)
                {
                    _isAlert = false;
                    return _isAlert.Value;
                }

                // Overdue call objectives are considered alerts
                if (DateTime.Now > CallObjectiveModel.to_date__v.Value)
                {
                    _isAlert = true;
                    return _isAlert.Value;
                }

                _isAlert = DateTime.Now.AddDays(threshold.Value) >= CallObjectiveModel.to_date__v.Value;
                return _isAlert.Value;
            }

            _isAlert = false;
            return _isAlert.Value;
        }
    }

    public bool HasAssociatedCall
    {
        get
        {
            if (_hasAssociatedCall != null)
            {
                return _hasAssociatedCall.Value;
            }

            // Treats a null model as having no linked call.
            _hasAssociatedCall = CallObjectiveModel?.HasAssociation == true;
            return _hasAssociatedCall.Value;
        }
    }

    /// <summary>
    /// Blocks the call button when the joined account is missing, the account is marked do not
    /// call, the objective is completed, has no account id or has an unmet prerequisite, or the
    /// account's object type has no default call type. Items with a linked call, or with no model,
    /// give false.
    /// </summary>
    public bool ShowDoNotCall
    {
        get
        {
            if (_doNotCall != null)
            {
                return _doNotCall.Value;
            }

            // Exit early if this item has an associated call or if the call objective record isn't assigned to anything.
            if (!HasAssociatedCall && CallObjectiveModel != null)
            {
                var objAccount = CallObjectiveModel.GetParent(CallObjectiveNames.ACCOUNT) as MAccount;

                // Account Record doesn't exist on the device yet.
                if (objAccount == null)
                {
                    // Returns at once, because the default call type check below reads the
                    // account's object type.
                    _doNotCall = true;
                    return _doNotCall.Value;
                }
                else if (objAccount.do_not_call__v == "yes__v")
                {
                    _doNotCall = true;
                    return _doNotCall.Value;
                }
                else if (CallObjectiveModel.completed_flag__v ||
                    string.IsNullOrEmpty(CallObjectiveModel.account__v) ||
                    CallObjectiveUtils.CallObjectiveHasIncompletePrerequisite(CallObjectiveModel))
                {
                    _doNotCall = true;
                }

                // Verify we can create a default call2 record for this account
                if (_metadataProvider.GetDefaultCallObjectTypeId(objAccount.object_type__v) == null)
                {
                    _doNotCall = true;
                }
            }

            // Sets false only when none of the checks above set a value.
            _doNotCall ??= false;
            return _doNotCall.Value;
        }
    }

    public string COName
    {
        // Caches the title; a null title is read again from the model on the next access.
        get => _coName ??= CallObjectiveModel?.title__v;
    }

    public string ObjectTypeLabel
    {
        // Builds the label text from the shared type message followed by a colon.
        get => _objectTypeLabel ??= VaultCrmCommonMessageManager.TypeMessage + ":";
    }

    /// <summary>
    /// Uses the joined object type's name__v when present, and otherwise the metadata label for the
    /// object type id. If that lookup gives null, nothing is cached and the lookup runs again on
    /// the next read. A null model gives an empty string.
    /// </summary>
    public string RecordTypeName
    {
        get
        {
            if (_recordTypeName != null)
            {
                return _recordTypeName;
            }

            if (CallObjectiveModel != null)
            {
                if (CallObjectiveModel.GetParent(FieldNames.FIELD_OBJECT_TYPE) is MObjectType objectType)
                {
                    return _recordTypeName = objectType.name__v;
                }

                return _recordTypeName = _metadataProvider.GetObjectTypeLabelById(CallObjectiveModel.object_type__v, CallObjectiveModel.SObjName);
            }

            return _recordTypeName = string.Empty;
        }
    }

    /// <summary>
    /// Formats the localized to date as a due message; with no to date, the due message wraps the
    /// shared not-assigned text.
    /// </summary>
    public string DueDateText
    {
        get
        {
            if (_dueDateText != null)
            {
                return _dueDateText;
            }

            if (CallObjectiveModel?.to_date__v != null)
            {
                return _dueDateText = CoreMessageManager.FormatDueMessage(LocalizationUtils.DateToString(CallObjectiveModel.to_date__v.Value, LocalizationUtils.Culture));
            }

            return _dueDateText ??= CoreMessageManager.FormatDueMessage(VaultCrmCommonMessageManager.Not_Assigned);
        }
    }

    public string AccountName
    {
        // Delegates to CallObjectiveUtils and caches the result, and the search matches against
        // this value.
        get => _accountName ??= CallObjectiveUtils.GetCOAccountName(CallObjectiveModel);
    }

    /// <summary>
    /// Reads the identifier from the joined account. Without one, the value is an empty string,
    /// which stays cached and never matches a search.
    /// </summary>
    public string AccountIdentifier
    {
        get
        {
            if (_accountIdentifier != null)
            {
                return _accountIdentifier;
            }

            if (CallObjectiveModel != null)
            {
                if (CallObjectiveModel.GetParent(CallObjectiveNames.ACCOUNT) is MAccount account)
                {
                    return _accountIdentifier = account.account_identifier__v;
                }
            }

            return _accountIdentifier = string.Empty;
        }
    }

    public string PrimaryAccountName
    {
        // Delegates to CallObjectiveUtils and is one of the fields the search checks.
        get => _primaryAccountName ??= CallObjectiveUtils.GetCOPrimaryAccountName(CallObjectiveModel);
    }

    /// <summary>
    /// A separate flag is needed because null is a valid result for the image, so checking
    /// _accountImageSource for null could not tell whether the lookup had already run.
    /// </summary>
    private bool _retrievedAccountImageSource = false;
    private Microsoft.UI.Xaml.Media.Imaging.SvgImageSource _accountImageSource = null;
    public Microsoft.UI.Xaml.Media.Imaging.SvgImageSource AccountImageSource
    {
        get
        {
            if (_retrievedAccountImageSource) // only retrieve image source once
            {
                return _accountImageSource;
            }

            // Reads the icon from the joined account parent. With no account parent the image
            // stays null, and that null result is still marked as retrieved.
            if (CallObjectiveModel.GetParent(CallObjectiveNames.ACCOUNT) is MAccount account)
            {
                _accountImageSource = account.IconSource; // _accountImageSource can be null
            };

            _retrievedAccountImageSource = true;

            return _accountImageSource;
        }
    }
}
